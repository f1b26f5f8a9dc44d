/*
 * Records UI notification requests instead of displaying anything. The public lists and counters
 * show afterwards what was asked for: messages with their style and title, progress texts, window
 * close and About calls. Every method completes synchronously and returns an already-finished
 * task. Showing a message also clears the progress flag. The lists only grow.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using VelroLor.Edm.ViewModel.Dialogs;
namespace VelroLor.Edm.Service.Mock
{
    /// <summary>
    /// Keeps what it was asked to show instead of showing it; ShowMessage answers with Result.
    /// </summary>
    public partial class MockUiNotificationService : IUiNotificationService
    {
        public class ShownMessage
        {
            public SkMessageDialogStyle Style;
            public string Message;
            public string Title;
        }

        public readonly List<ShownMessage> Messages = new List<ShownMessage>();
        public readonly List<string> Progress = new List<string>();
        /// <summary>
        /// Every ShowMessage call answers with this value, Affirmative by default, until it is
        /// reassigned; set it before the code under test asks.
        /// </summary>
        public SkMessageDialogResult Result = SkMessageDialogResult.Affirmative;
        public bool IsShowingProgress { get; private set; }
        public bool IsClosed { get; private set; }
        public int AboutCount { get; private set; }

        public void CloseWindow()
        {
            IsClosed = true;
        }

        public Task<SkMessageDialogResult> ShowMessage(SkMessageDialogStyle style, string message, string title = null)
        {
            // A message clears IsShowingProgress just as HideProgress does, so showing progress
            // and then a message leaves the flag false.
            IsShowingProgress = false;
            Messages.Add(new ShownMessage { Style = style, Message = message, Title = title });
            return Task.FromResult(Result);
        }

        public Task ShowProgress(string message, CancellationTokenSource canceller = null)
        {
            // The canceller is ignored; texts pile up in call order and nothing here removes them.
            Progress.Add(message);
            IsShowingProgress = true;
            return Task.FromResult(true);
        }

        public Task HideProgress()
        {
            IsShowingProgress = false;
            return Task.FromResult(true);
        }

        public Task ShowAbout()
        {
            // Only counts calls; for example, two About requests leave AboutCount at 2.
            AboutCount++;
            return Task.FromResult(true);
        }
    }
}
