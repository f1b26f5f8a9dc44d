/*
 * Final wizard page for an export configuration. When the page is shown going forward, it looks up
 * the version configuration for the chosen database version and model name and stores it on the
 * model. Next stays disabled while that lookup finds nothing. Pressing Next saves the export
 * configuration file behind a progress dialog and advances only if the save succeeded.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using CommonServiceLocator;
using VelroLor.DataManager.Lib;
using VelroLor.DataManager.Lib.Message;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Message;
using VelroLor.Edm.Model.Config;
using VelroLor.Edm.Properties;
using VelroLor.Edm.Service;
using VelroLor.Edm.ViewModel.Common;
using VelroLor.Edm.ViewModel.Control;
using VelroLor.Edm.ViewModel.Dialogs;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;


namespace VelroLor.Edm.ViewModel.Page
{
    public class ExportSummaryViewModel : BaseWizardPage<ExportConfigModel>
    {
        public ExportSummaryViewModel()
            : base()
        {
            PageTitle = Resources.PageTitleSummary;
        }

        #region business methods

        /// <summary>
        /// async void because the wizard calls OnNext as a plain handler; the page advances only if
        /// the save succeeds, and otherwise stays with Back and Next enabled again.
        /// </summary>
        public override async void OnNext()
        {
            if (await SaveExportConfig()) base.OnNext();
            else Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.EnableBackNext));
        }

        public async Task<bool> SaveExportConfig()
        {
            var notification = ServiceLocator.Current.GetInstance<IUiNotificationService>();
            var service = ServiceLocator.Current.GetInstance<IFileService>();
            ApplicationDataModel AppData = ServiceLocator.Current.GetInstance<ApplicationDataModel>();
            // Exceptions from the save are captured, so the progress dialog is hidden before any
            // error dialog appears.
            await notification.ShowProgress(Resources.ProgressSavingExportConfig);
            Exception error = (null);
            try
            {
                await service.SaveExportConfig(AppData.ExportConfigFilename, AppData.ExportConfig);
            }
            catch (Exception ex)
            {
                error = (ex);
            }
            // Holds the progress dialog for one more second after the save, whether it succeeded
            // or not.
            await Task.Delay(1000);
            await notification.HideProgress();
            if (error != null)
            {
                // Reports the export configuration file name and the exception message; false
                // leaves the wizard on this page.
                await notification.ShowMessage(SkMessageDialogStyle.Information, string.Format(Resources.ErrorSavingExportConfig, AppData.ExportConfigFilename, error.Message), Resources.TitleErrorSavingFile);
                return (false);
            }
            return (true);
        }

        #endregion

        #region business logic

        public override void OnShowNext()
        {
            var AppData = ServiceLocator.Current.GetInstance<ApplicationDataModel>();
			// Recomputed on each forward visit, so a version or model name changed on earlier
			// pages is picked up; null means no configuration matches.
			this.Model.EdmExport.EdmDatabase.EdmVersionConfig = 
                AppData.EdmConfig.FindConfigForVersion(
                        this.Model.EdmExport.EdmDatabase.EdmVersion,
                        this.Model.EdmExport.EdmDatabase.ModelName);
            if (this.Model.EdmExport.EdmDatabase.EdmVersionConfig != null)
            {
                // Sent only on a match, asking for a refresh so CanNext can enable Next;
                // base.OnShowNext then sends EnableBackNext.
                Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.UpdateBackNext));
            }
			base.OnShowNext();
        }

        public override bool CanNext()
        {
            return (this.Model.EdmExport.EdmDatabase.EdmVersionConfig != null);
        }

        #endregion
    }
}
