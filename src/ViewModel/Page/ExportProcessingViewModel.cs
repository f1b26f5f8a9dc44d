/*
 * Runs the export wizard's processing page. When the page is shown, RunExport starts the export
 * service with a shared CancellationTokenSource. While it runs, ExportProgressMessages from the
 * MVVM Light messenger become bindable per-portfolio row counts and completion flags. When the
 * export ends, RunExport sorts the outcome into abort, error, warning or success, and FinishExport
 * closes the window, sends the wizard to its summary, or switches to the completion view. A close
 * attempt during an export is rerouted through the messenger as AskClose, so the user must confirm
 * before the export is cancelled.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using CommonServiceLocator;
using VelroLor.DataManager.Lib.Message;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Message;
using VelroLor.Edm.Model.Config;
using VelroLor.Edm.Properties;
using VelroLor.Edm.Service;
using VelroLor.Edm.ViewModel.Common;
using VelroLor.Edm.ViewModel.Dialogs;
using Resources = VelroLor.Edm.Properties.Resources;

namespace VelroLor.Edm.ViewModel.Page {
	public class ExportProcessingViewModel
		: BaseWizardPage<ExportConfigModel> {
		/// <summary>
		/// Values for ShowViewIndex: IndexProcessing shows the progress view and IndexComplete
		/// shows the completion view.
		/// </summary>
		private const int IndexProcessing = 0;
		private const int IndexComplete = 1;
		private CancellationTokenSource _canceller;
		private bool _isImportComplete;
		private bool _isImportConfigComplete;
		private bool _isLocationComplete;
		private bool _isPolicyComplete;
		private bool _isReinsuranceComplete;
		private bool _isShowWarning;
		private bool _isUploadComplete;
		private long _locationRowsCount;
		private long _policyRowsCount;
		private long _reinsuranceRowsCount;
		private string _portfolioName;
		/// <summary>
		/// Counts portfolios started in the current export; it feeds the "X of Y" text.
		/// </summary>
		private int _portfolioNumber;
		private string _portfolioXofY;
		private int _showViewIndex;
		private bool _isEnableCancel;

		public ExportProcessingViewModel()
			: base(){
			PageTitle = Resources.PageTitleProcessing;
			// The messenger calls this handler on whichever thread sends the message, which is why
			// the handler hands its work to the UI dispatcher.
			Messenger.Default.Register<ExportProgressMessages>(this, ProgressMessagesHandler);
			// CanCancel reads Canceller and IsEnableCancel, and both setters raise
			// CanExecuteChanged so the bound button refreshes.
			CancelCommand = new RelayCommand(()=> Cancel(), CanCancel);
		}

		public int ShowViewIndex {
			get { return _showViewIndex; }
			set { Set(()=> ShowViewIndex, ref _showViewIndex, value); }
		}

		public string PortfolioName {
			get { return _portfolioName; }
			set { Set(()=> PortfolioName, ref _portfolioName, value); }
		}

		public string PortfolioXOfY {
			get { return _portfolioXofY; }
			set { Set(()=> PortfolioXOfY, ref _portfolioXofY, value); }
		}

		public long PolicyRowsCount {
			get { return _policyRowsCount; }
			set { Set(()=> PolicyRowsCount, ref _policyRowsCount, value); }
		}

		public long LocationRowsCount {
			get { return _locationRowsCount; }
			set { Set(()=> LocationRowsCount, ref _locationRowsCount, value); }
		}

		public long ReinsuranceRowsCount {
			get { return _reinsuranceRowsCount; }
			set { Set(()=> ReinsuranceRowsCount, ref _reinsuranceRowsCount, value); }
		}

		public bool IsPolicyComplete {
			get { return _isPolicyComplete; }
			set { Set(()=> IsPolicyComplete, ref _isPolicyComplete, value); }
		}

		public bool IsLocationComplete {
			get { return _isLocationComplete; }
			set { Set(()=> IsLocationComplete, ref _isLocationComplete, value); }
		}

		public bool IsReinsuranceComplete {
			get { return _isReinsuranceComplete; }
			set { Set(()=> IsReinsuranceComplete, ref _isReinsuranceComplete, value); }
		}

		public bool IsUploadComplete {
			get { return _isUploadComplete; }
			set { Set(()=> IsUploadComplete, ref _isUploadComplete, value); }
		}

		public bool IsImportConfigComplete {
			get { return _isImportConfigComplete; }
			set { Set(()=> IsImportConfigComplete, ref _isImportConfigComplete, value); }
		}

		public bool IsImportComplete {
			get { return _isImportComplete; }
			set { Set(()=> IsImportComplete, ref _isImportComplete, value); }
		}

		public bool IsShowWarning {
			get { return _isShowWarning; }
			set { Set(()=> IsShowWarning, ref _isShowWarning, value); }
		}

		public RelayCommand CancelCommand { get; private set; }

		private CancellationTokenSource Canceller {
			get { return _canceller; }
			set {
				_canceller = value;
				CancelCommand.RaiseCanExecuteChanged();
			}
		}

		private bool IsEnableCancel {
			get { return _isEnableCancel; }
			set {
				_isEnableCancel = value;
				CancelCommand.RaiseCanExecuteChanged();
			}
		}

		/// <summary>
		/// IsCloseAfterCancel is set only by a confirmed AskClose, and FinishExport reads it on
		/// abort to close the window instead of going to the summary. IsExporting is true from the
		/// start of RunExport until the export service returns or throws.
		/// </summary>
		bool IsCloseAfterCancel;
		bool IsExporting;

		private void ProgressMessagesHandler(ExportProgressMessages message) {
			// Progress can arrive from export worker threads, so every property change is
			// marshalled onto the UI dispatcher.
			DispatcherHelper.CheckBeginInvokeOnUI(() => {
				switch (message.Action) {
					case ExportProgressMessages.Actions.ExportStart:
						// StartPortfolioExport increments the counter before it is reset here. The
						// first PortfolioStart then sets it to 1, which gives "1 of N" when N
						// portfolios are configured.
						StartPortfolioExport("");
						_portfolioNumber = 0;
						break;
					case ExportProgressMessages.Actions.PortfolioStart:
						StartPortfolioExport(message.PortfolioName);
						break;
					case ExportProgressMessages.Actions.ImportConfigStart:
						IsImportConfigComplete = false;
						break;
					case ExportProgressMessages.Actions.ImportConfigComplete:
						IsImportConfigComplete = true;
						break;
					case ExportProgressMessages.Actions.PolicyStart:
						PolicyRowsCount = 0;
						IsPolicyComplete = false;
						break;
					case ExportProgressMessages.Actions.PolicyExportRowCount:
						// Each row-count message replaces the count rather than adding to it.
						PolicyRowsCount = message.CountRows;
						break;
					case ExportProgressMessages.Actions.PolicyComplete:
						IsPolicyComplete = true;
						break;
					case ExportProgressMessages.Actions.ReinsuranceStart:
						ReinsuranceRowsCount = 0;
						IsReinsuranceComplete = false;
						break;
					case ExportProgressMessages.Actions.ReinsuranceExportRowCount:
						ReinsuranceRowsCount = message.CountRows;
						break;
					case ExportProgressMessages.Actions.ReinsuranceComplete:
						IsReinsuranceComplete = true;
						break;
					case ExportProgressMessages.Actions.LocationStart:
						LocationRowsCount = 0;
						IsLocationComplete = false;
						break;
					case ExportProgressMessages.Actions.LocationsExportRowCount:
						LocationRowsCount = message.CountRows;
						break;
					case ExportProgressMessages.Actions.LocationsComplete:
						IsLocationComplete = true;
						break;
					case ExportProgressMessages.Actions.UploadingStart:
						IsUploadComplete = false;
						break;
					case ExportProgressMessages.Actions.UploadingComplete:
						IsUploadComplete = true;
						break;
					case ExportProgressMessages.Actions.ImportStart:
						IsImportComplete = false;
						break;
					case ExportProgressMessages.Actions.ImportComplete:
						IsImportComplete = true;
						break;
					case ExportProgressMessages.Actions.AskClose:
						// IsCancelClose sends this message when a close is attempted mid-export.
						AskClose();
						break;
					case ExportProgressMessages.Actions.PortfolioComplete:
					case ExportProgressMessages.Actions.ExportComplete:
					default:
						break;
				}
			});
		}

		/// <summary>
		/// Clears every step flag and row count for the new portfolio, advances the counter and
		/// formats Resources.TextXofY with the counter and the total in Model.EdmExport.Portfolios.
		/// </summary>
		private void StartPortfolioExport(string portfolioName) {
			PortfolioName = portfolioName;
			IsImportConfigComplete = false;
			IsPolicyComplete = false;
			PolicyRowsCount = 0;
			IsReinsuranceComplete = false;
			ReinsuranceRowsCount = 0;
			IsLocationComplete = false;
			LocationRowsCount = 0;
			IsUploadComplete = false;
			IsImportComplete = false;
			IsShowWarning = false;
			_portfolioNumber++;
			PortfolioXOfY = string.Format(Resources.TextXofY, _portfolioNumber, Model.EdmExport.Portfolios.Count);
		}

		/// <summary>
		/// Wizard navigation is blocked while the progress view is showing.
		/// </summary>
		public override bool CanBack() {
			return ShowViewIndex != IndexProcessing && base.CanBack();
		}
		public override bool CanNext() {
			return ShowViewIndex != IndexProcessing && base.CanBack();
		}

		/// <summary>
		/// Returning true vetoes the close. The confirmation request goes out from a background
		/// task through the messenger, so the dialog appears after this veto has returned.
		/// </summary>
		public override bool IsCancelClose() {
			if (IsExporting) {
				Task.Run(() => {
					Task.Delay(500);
					Messenger.Default.Send(new ExportProgressMessages(ExportProgressMessages.Actions.AskClose, "", 0));
				});
				return true;
			}
			return base.IsCancelClose();
		}

		/// <summary>
		/// RunExport is async void, so base.OnShowNext runs as soon as RunExport reaches its first
		/// await, not after the export finishes.
		/// </summary>
		public override void OnShowNext() {
			RunExport();
			base.OnShowNext();
		}

		private async void RunExport() {
			// Each run gets a fresh source. Setting it together with IsEnableCancel makes the
			// Cancel command executable.
			Canceller = new CancellationTokenSource();
			IsEnableCancel = true;
			ShowViewIndex = IndexProcessing;
			IsExporting = true;
			// The wizard re-queries Back/Next, which CanBack and CanNext now refuse because the
			// processing view is active.
			Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.UpdateBackNext));
			var notification = ServiceLocator.Current.GetInstance<IUiNotificationService>();
			var exportService = ServiceLocator.Current.GetInstance<IExportService>();
			Exception error = null;
			ExportMessages messages = null;
			// Exceptions are captured instead of propagated, because an async void method has no
			// caller to catch them; the outcome is decided below.
			try {messages = await exportService.Export(Model, Canceller.Token);}
			catch (Exception e) { error = e; }
			IsExporting = false;

			// clear the progress panel
			await notification.HideProgress();
			// determine what action to take
			if (error is ThreadAbortException|| Canceller.IsCancellationRequested) {
				FinishExport(MessageLevel.Abort);
			} else if (error != null || (messages != null && messages.Messages.Count > 0)) {
				string title;
				// Exceptions keep the Information style; only Error-level messages get the Report
				// style.
				var mdStyle = SkMessageDialogStyle.Information;
				string msg;
				if (error != null) {
					title = Resources.TitleErrorExport;
					msg = string.Format(Resources.ErrorExportFailed, error.Message);
				} else {
					if (messages.WorstLevel == MessageLevel.Error) {
						title = Resources.TitleErrorExport;
						mdStyle = SkMessageDialogStyle.Report;
					} else {
						title = Resources.TitleWarningExport;
					}
					msg = messages.ToString();
				}
				// ask what to do
				var dlgResult = await notification.ShowMessage(mdStyle, msg, title);
				// If the user picks Report, the message text, organization URL and user email go
				// to the error-report service while a progress panel is shown.
				if (dlgResult == SkMessageDialogResult.Report) {
					await notification.ShowProgress(Resources.ProgressReportError);
					await ServiceLocator.Current.GetInstance<IReportErrorService>()
						.ReportExportLog(msg, Model.VelroLorAuthItem.OrganizationUrl,
							Model.VelroLorAuthItem.Organization.UserEmail);
					await notification.HideProgress();
				}
				// Error leads through FinishExport's default branch to the summary page; Warning
				// leads to the completion view with the warning shown.
				FinishExport(error != null || messages.WorstLevel == MessageLevel.Error ? MessageLevel.Error : MessageLevel.Warning);
			} else {
				// WE'RE DONE!!
				FinishExport(MessageLevel.Ok);
			}
		}

		/// <summary>
		/// Ok and Warning fall through to the completion view. Abort and every other level,
		/// including Error, send a navigation message and return early.
		/// </summary>
		private void FinishExport(MessageLevel level) {
			switch (level) {
				case MessageLevel.Ok:
					IsShowWarning = false;
					break;
				case MessageLevel.Warning:
					IsShowWarning = true;
					break;
				case MessageLevel.Abort:
					if (IsCloseAfterCancel) {
						Messenger.Default.Send(new UiNotificationMessages(UiNotificationMessages.Actions.Close));
					} else {
						Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.GotoSummary));
					}
					return;
				default:
					Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.GotoSummary));
					return;
			}
			// only does this if we haven't bailed due to error or cancel
			ShowViewIndex = IndexComplete;
			Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.ChangeTitle) {
				Title = Resources.DisplayNameTransferComplete
			});
			Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.UpdateBackNext));
		}

		/// <summary>
		/// Asks the user to confirm closing. On Affirmative it marks IsCloseAfterCancel and
		/// cancels, so RunExport's abort path closes the window.
		/// </summary>
		protected async void AskClose() {
			// closing requires cancelling the export
			var dlgResult = await
				ServiceLocator.Current.GetInstance<IUiNotificationService>()
					.ShowMessage(SkMessageDialogStyle.Question, Resources.QuestionExportingAskClose,
						Resources.TitleExportingAskClose);
			if (SkMessageDialogResult.Affirmative.Equals(dlgResult)) {
				IsCloseAfterCancel = true;
				Cancel();
			}
		}

		protected async void Cancel() {
			// Returns without effect until the first export has created a source.
			if (Canceller == null) {
				return;
			}
			await ServiceLocator.Current.GetInstance<IUiNotificationService>().ShowProgress(Resources.ProgressCancelling);
			// Disabling the command stops repeated cancels. RunExport hides the progress panel
			// once the export returns.
			IsEnableCancel = false;
			// CancellationTokenSource.Cancel runs registered callbacks on the calling thread, so
			// here they run on the new thread instead of the UI thread.
			new Thread(() => { Canceller.Cancel(); }).Start();
		}

		protected bool CanCancel() {
			return IsEnableCancel && Canceller != null;
		}
	}
}
