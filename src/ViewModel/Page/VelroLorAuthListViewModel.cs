/*
 * Wizard page that lists saved connection entries and validates the selected one. Next stays
 * disabled until the entry has a URL and all three keys. ValidateSelected fetches the organization
 * online and rejects entries that fail the bridge or minimum-column checks. A disabled PEL only
 * produces a warning.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using CommonServiceLocator;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Model.Config;
using VelroLor.Edm.Properties;
using VelroLor.Edm.Service;
using VelroLor.Edm.ViewModel.Common;
using VelroLor.Edm.ViewModel.Dialogs;
using Resources = VelroLor.Edm.Properties.Resources;

namespace VelroLor.Edm.ViewModel.Page {
	public class VelroLorAuthListViewModel 
		: BaseAuthListViewModel<VelroLorAuthListModel, VelroLorAuthModel>{

		public VelroLorAuthListViewModel() : base() {
			 PageTitle = Resources.PageTitleVelroLorAuth;
			 ListLabel = Resources.ListLabelVelroLorAuth;
			ShowSkHelp = true;
			 SelectedItemModel = new ViewModelLocator().VelroLorAuthDetails;
		}

		public override bool CanNext() {
			// A null model, no selection, or any blank or whitespace-only field disables Next
			// before the base class is asked.
			if (Model == null || Model.SelectedItem == null ||
				string.IsNullOrWhiteSpace(Model.SelectedItem.OrganizationUrl) ||
				string.IsNullOrWhiteSpace(Model.SelectedItem.OrganizationApiKey) ||
				string.IsNullOrWhiteSpace(Model.SelectedItem.OrganizationSecretKey) ||
				string.IsNullOrWhiteSpace(Model.SelectedItem.UserApiKey)) {
				return false;
			}
			return base.CanNext();
		}

		/// <summary>
		/// Returns true only when organization info was fetched and the bridge and column checks
		/// pass; PEL disabled still returns true after its warning. showSuccess adds a confirmation
		/// only when PEL is enabled.
		/// </summary>
		protected override async Task<bool> ValidateSelected(bool showSuccess) {
			var canceller = new CancellationTokenSource();
			var notification = ServiceLocator.Current.GetInstance<IUiNotificationService>();
			var service = ServiceLocator.Current.GetInstance<IVelroLorService>();
			// The source goes to the progress panel and its token to the service call. A cancelled
			// validation returns false with no message.
			await notification.ShowProgress(Resources.ProgressValidateSkAuth, canceller);

			Exception error = null;
			try {
				// If the call throws, the assignment is skipped and the item's previous
				// Organization value stays in place.
				Model.SelectedItem.Organization = await service.GetOrganizationInformation(Model.SelectedItem, canceller.Token);
			}
			catch (Exception e) { error = e; }
			await notification.HideProgress();

			if (error is ThreadAbortException || canceller.IsCancellationRequested) {
				return false;
			}
			// A null result without an exception is still a failure and is reported with
			// Resources.ErrorNoSkOrgInfo.
			if (error != null || Model.SelectedItem.Organization == null) {
				await notification.ShowMessage(SkMessageDialogStyle.Information,
					string.Format(Resources.ErrorSkLoginFailed,
					Model.SelectedItem.OrganizationUrl,
					error == null ? Resources.ErrorNoSkOrgInfo : error.Message), 
					Resources.TitleSkAuthError);
				return false;
			}
			if (!Model.SelectedItem.Organization.IsBridgeEnabled) {
				await notification.ShowMessage(SkMessageDialogStyle.Information, Resources.ErrorSkBridgeNotEnabled, 
					Resources.TitleSkAuthError);
				return false;
			}
			if (Model.SelectedItem.Organization.MaxColumns < AppConstants.MinimumColumns) {
				// The message shows both the required minimum and the organization's MaxColumns.
				await notification.ShowMessage(SkMessageDialogStyle.Information,
					string.Format(Resources.ErrorSkNotEnoughColumns, AppConstants.MinimumColumns, Model.SelectedItem.Organization.MaxColumns),
					Resources.TitleSkAuthError);
				return false;
			}
			if (!Model.SelectedItem.Organization.IsPelEnabled) {
				await notification.ShowMessage(SkMessageDialogStyle.Information, Resources.WarningSkPelNotEnabled,
					Resources.TitleSkAuthWarning);
			} else if (showSuccess) {
				await notification.ShowMessage(SkMessageDialogStyle.Information,
					string.Format(Resources.SuccessSkAuth, Model.SelectedItem.OrganizationUrl),
					Resources.TitleSkAuthSuccess);
			}
			return true;
		}

	}
}
