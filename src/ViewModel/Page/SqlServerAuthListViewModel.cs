/*
 * List page for SQL Server logins. It wires its list model to the details page from
 * ViewModelLocator. Next and the manual test are enabled only when the selected entry has the
 * fields its authentication type needs. A login is tested through the SQL Server service behind a
 * cancellable progress dialog.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommonServiceLocator;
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
using VelroLor.Edm.Constants;

namespace VelroLor.Edm.ViewModel.Page
{
    public class SqlServerAuthListViewModel : BaseAuthListViewModel<SqlServerAuthListModel, SqlServerAuthModel>
    {
        public SqlServerAuthListViewModel()
        {
            PageTitle = Resources.PageTitleSqlAuth;
            ListLabel = Resources.ListLabelSqlAuth;
            // Set in the constructor, before any Model assignment, because the base class rebinds
            // this page whenever Model changes.
            SelectedItemModel = new ViewModelLocator().SqlServerAuthDetails;
        }

        public override bool CanNext()
        {
            if (Model == null || Model.SelectedItem == null) return false;
            // Required fields by type: SQL and Windows need the server, user name and password;
            // trusted needs only the server; connection string needs the string itself. Example:
            // trusted with a ServerName of only spaces returns false.
            if (Model.SelectedItem.AuthType == SqlServerAuthModel.AUTH_SQL)
            {
                if (string.IsNullOrWhiteSpace(Model.SelectedItem.ServerName) ||
                    string.IsNullOrWhiteSpace(Model.SelectedItem.Username) ||
                    string.IsNullOrWhiteSpace(Model.SelectedItem.Password)) return false;
            }
            else if (Model.SelectedItem.AuthType == SqlServerAuthModel.AUTH_WINDOWS)
            {
                if (string.IsNullOrWhiteSpace(Model.SelectedItem.ServerName) ||
                    string.IsNullOrWhiteSpace(Model.SelectedItem.Username) ||
                    string.IsNullOrWhiteSpace(Model.SelectedItem.Password)) return false;
            }
            else if (Model.SelectedItem.AuthType == SqlServerAuthModel.AUTH_TRUSTED)
            {
                if (string.IsNullOrWhiteSpace(Model.SelectedItem.ServerName)) return false;
            }
            else if (Model.SelectedItem.AuthType == SqlServerAuthModel.AUTH_CONNECTION_STRING)
            {
                if (string.IsNullOrWhiteSpace(Model.SelectedItem.ConnectionString)) return (false);
            }
            // An unrecognised AuthType passes the field checks and falls through to the base
            // result.
            return (base.CanNext());
        }

        protected override async Task<bool> ValidateSelected(bool showSuccess)
        {
            // The same source goes to the progress dialog and supplies LoginTest's token, so any
            // cancellation of it reaches the test.
            var canceller = new CancellationTokenSource();
            var notification = ServiceLocator.Current.GetInstance<IUiNotificationService>();
            var service = ServiceLocator.Current.GetInstance<ISqlServerService>();
            await notification.ShowProgress(Resources.ProgressValidateSqlAuth, canceller);
            Exception error = (null);
            bool success = (false);
            try
            {
                success = (await service.LoginTest(Model.SelectedItem, canceller.Token));
            }
            catch (Exception ex)
            {
                error = (ex);
            }
            await notification.HideProgress();
            // A cancelled or aborted test returns false quietly, with no error dialog; when called
            // from OnNext, the wizard simply stays on this page.
            if (error is ThreadAbortException || canceller.IsCancellationRequested)
                return(false);
            if (!success || error != null)
            {
                // Example: if LoginTest returns false without an exception, the reason shown is
                // the ErrorSqlNotConnected text; if it throws, the reason is the exception's
                // message.
                await notification.ShowMessage(SkMessageDialogStyle.Information, string.Format(Resources.ErrorSqlLogin, Model.SelectedItem.ServerName, error == null ? Resources.ErrorSqlNotConnected : error.Message), Resources.TitleSqlLoginError);
                return (false);
            }
            if (showSuccess)
                await notification.ShowMessage(SkMessageDialogStyle.Information, string.Format(Resources.SuccessSqlLogin, Model.SelectedItem.ServerName), Resources.TitleSqlLoginSuccess);
            return (true);
        }
    }
}
