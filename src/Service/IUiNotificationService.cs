using System.Threading;
using System.Threading.Tasks;
using VelroLor.Edm.ViewModel.Dialogs;

namespace VelroLor.Edm.Service
{
    /// <summary>
    /// Dialogs shown over the main window: messages, progress and the About box.
    /// </summary>
    public interface IUiNotificationService
    {
        void CloseWindow();
        Task<SkMessageDialogResult> ShowMessage(SkMessageDialogStyle style, string message, string title = null);
        Task ShowProgress(string message, CancellationTokenSource canceller = null);
        Task HideProgress();
        Task ShowAbout();
    }
}
