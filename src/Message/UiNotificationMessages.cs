using VelroLor.Edm.ViewModel.Dialogs;

namespace VelroLor.Edm.Message
{
    /// <summary>
    /// A request to the main window: close, or show a message or progress through the notification
    /// service.
    /// </summary>
    public class UiNotificationMessages
    {
        public enum Actions
        {
            Close,
            ShowMessage,
            ShowProgress,
            HideProgress
        }

        public UiNotificationMessages(Actions action, string message = "", string title = null,
            SkMessageDialogStyle style = SkMessageDialogStyle.Information)
        {
            Action = action;
            Message = message;
            Title = title;
            Style = style;
        }

        public Actions Action { get; private set; }
        public SkMessageDialogStyle Style { get; set; }
        public string Message { get; set; }
        public string Title { get; set; }
    }
}
