// Stand-in for MahApps.Metro: the window whose dialogs are shown over its content.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls.Dialogs")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        private Grid _dialogLayer;

        /// <summary>
        /// A layer over the window's content, made on first use, that holds the shown dialogs.
        /// </summary>
        internal Grid DialogLayer
        {
            get
            {
                if (_dialogLayer == null)
                {
                    var content = Content as UIElement;
                    Content = null;
                    var root = new Grid();
                    if (content != null) root.Children.Add(content);
                    _dialogLayer = new Grid();
                    root.Children.Add(_dialogLayer);
                    Content = root;
                }
                return _dialogLayer;
            }
        }
    }
}
