// Stand-in for MahApps.Metro: dialogs shown in front of a MetroWindow's content.
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MetroDialogColorScheme
    {
        Theme,
        Accented,
        Inverted
    }

    public enum MessageDialogResult
    {
        Negative,
        Affirmative
    }

    public class MetroDialogSettings
    {
        public MetroDialogColorScheme ColorScheme { get; set; }
        public bool AnimateShow { get; set; }
        public bool AnimateHide { get; set; }
    }

    public class BaseMetroDialog : ContentControl
    {
        public BaseMetroDialog()
        {
            Background = Brushes.White;
        }
    }

    public static class DialogManager
    {
        /// <summary>
        /// This stub ignores settings and completes at once, whereas MahApps applies its colour
        /// scheme and show/hide animations.
        /// </summary>
        public static Task ShowMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            if (!window.DialogLayer.Children.Contains(dialog)) window.DialogLayer.Children.Add(dialog);
            return Task.FromResult(true);
        }

        public static Task HideMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            window.DialogLayer.Children.Remove(dialog);
            return Task.FromResult(true);
        }
    }
}
