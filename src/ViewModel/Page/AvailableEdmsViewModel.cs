namespace VelroLor.Edm.ViewModel.Page
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using CommonServiceLocator;
    using VelroLor.Edm.Message;
    using VelroLor.Edm.Model.Config;
    using VelroLor.Edm.Service;
    using VelroLor.Edm.ViewModel.Common;
    using VelroLor.Edm.ViewModel.Dialogs;

    /// <summary>
    ///     Displays a list of databases on the SQL Server that are EDM Databases and allows one to be selected.
    /// </summary>
    public class AvailableEdmsViewModel : BaseWizardPage<ExportConfigModel>
    {
        // view indexes for which view is visible
        private const int IndexLoading = 0;
        /// <summary>
        /// These values select the visible child view through ShowViewIndex: 0 is the loading view,
        /// 1 the database list, 2 the text shown when no list is available.
        /// </summary>
        private const int IndexList = 1;
        private const int IndexText = 2;

        // listed EDM databases from which one may be selected
        private ObservableCollection<EdmDatabaseModel> _edmList = new ObservableCollection<EdmDatabaseModel>();

        // selected EDM database
        private EdmDatabaseModel _selectedEdm;

        // the view to show (for refreshing of the list on entry)
        private int _showViewIndex;

        /// <summary>
        ///     Initializes a new instance of the <see cref="AvailableEdmsViewModel" /> class.
        /// </summary>
        public AvailableEdmsViewModel()
        {
            // initialize command objects
            ValidateSelectedCommand = new RelayCommand(async () => await ValidateSelected(true), CanNext);
            // A change to the name typed into the box affects CanNext, so the validate command and
            // the wizard's Back/Next buttons must both re-query their state.
            NameChangedEventCommand = new RelayCommand(() =>
            {
                ValidateSelectedCommand.RaiseCanExecuteChanged();
                Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.UpdateBackNext));
            }, () => true);

            PageTitle = Properties.Resources.PageTitleAvailableEdms;
        }

        /// <summary>
        /// Gets the validate selected command.
        /// </summary>
        public RelayCommand ValidateSelectedCommand { get; private set; }

        /// <summary>
        /// Gets the name changed event command.
        /// </summary>
        public RelayCommand NameChangedEventCommand { get; private set; }

        /// <summary>
        ///     Gets or sets the list of EDM databases from which one must be selected.
        /// </summary>
        public ObservableCollection<EdmDatabaseModel> EdmList
        {
            get
            {
                return _edmList;
            }

            set
            {
                Set(() => EdmList, ref _edmList, value);
            }
        }

        /// <summary>
        ///     Gets or sets the selected EDM database.
        /// </summary>
        public EdmDatabaseModel SelectedEdm
        {
            get
            {
                return _selectedEdm;
            }

            set
            {
                // deselect other databases
                foreach (EdmDatabaseModel db in EdmList ?? Enumerable.Empty<EdmDatabaseModel>())
                {
                    // IsSelected is kept on every item, with at most one true, so the list's check
                    // marks match SelectedEdm.
                    db.IsSelected = (db == value);
                }

                // Set raises a change only when the value differs, but the model copy and the
                // Back/Next refresh below run on every assignment.
                Set(() => SelectedEdm, ref _selectedEdm, value);

                // save selection in global view model
                Model.EdmExport.EdmDatabase = _selectedEdm;

                Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.UpdateBackNext));
            }
        }

        /// <summary>
        ///     Gets or sets the view index to show (updating this on entry to refresh the list externally).
        /// </summary>
        public int ShowViewIndex
        {
            get
            {
                return _showViewIndex;
            }

            set
            {
                Set(() => ShowViewIndex, ref _showViewIndex, value);
            }
        }

        /// <inheritdoc />
        public override void OnShowNext()
        {
            // The list reloads each time the page is entered from the previous page, so a
            // different server chosen earlier is picked up.
            LoadList();

            base.OnShowNext();
        }

        /// <inheritdoc />
        public override bool CanNext()
        {
            // cannot go next if no database is selected
            if (Model == null || Model.EdmExport == null || Model.EdmExport.EdmDatabase == null
                || string.IsNullOrWhiteSpace(Model.EdmExport.EdmDatabase.EdmName))
            {
                // A whitespace-only name counts as no selection.
                return false;
            }

            return base.CanNext();
        }

        /// <inheritdoc />
        public override async void OnNext()
        {
            // validate but don't show success messages
            if (await ValidateSelected(false))
            {
                // continue to next screen
                base.OnNext();
            }
            else
            {
                // Back/Next are re-enabled here because the page stays open after a failed
                // validation.
                Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.EnableBackNext));

                // don't continue to next page - validation will show errors itself
            }
        }

        /// <summary>
        /// Performs model validation.
        /// </summary>
        /// <param name="showSuccess">if set to <c>true</c> [show success].</param>
        /// <returns>A Task resulting in true/false whether validation succeeded.</returns>
        protected async Task<bool> ValidateSelected(bool showSuccess)
        {
            // Services are resolved on each call rather than held in fields.
            IUiNotificationService notification = ServiceLocator.Current.GetInstance<IUiNotificationService>();
            ISqlServerService service = ServiceLocator.Current.GetInstance<ISqlServerService>();
            ApplicationDataModel AppData = ServiceLocator.Current.GetInstance<ApplicationDataModel>();

            // show progress indicator
            await notification.ShowProgress(Properties.Resources.ProgressValidateEdm, null);

            System.Exception error = null;
            try
            {
                // check the EDM database is valid
                Model.EdmExport.EdmDatabase.ModelName = service.GetModel(Model.SqlServerAuthItem, Model.EdmExport.EdmDatabase.EdmName);
                // The version lookup needs the model name, so GetModel must run first; the config
                // lookup then needs both values.
                Model.EdmExport.EdmDatabase.EdmVersion = await service.GetEdmVersion(Model.SqlServerAuthItem, Model.EdmExport.EdmDatabase.EdmName, Model.EdmExport.EdmDatabase.ModelName);
                Model.EdmExport.EdmDatabase.EdmVersionConfig = AppData.EdmConfig.FindConfigForVersion(
                    Model.EdmExport.EdmDatabase.EdmVersion, 
                    Model.EdmExport.EdmDatabase.ModelName);
            }
            catch (System.Exception ex)
            {
                // The error is only recorded here, so the progress overlay is always hidden before
                // any message is shown.
                error = ex;
            }

            // hide progress indicator
            await notification.HideProgress();

            // A thrown exception is reported as "not an EDM database"; otherwise an invalid
            // version is reported together with the version number that was read.
            if (!Model.EdmExport.EdmDatabase.IsEdmVersionValid || error != null)
            {
                await
                    notification.ShowMessage(
                        SkMessageDialogStyle.Information,
                        string.Format(
                            Properties.Resources.ErrorEdmUnusable,
                            Model.EdmExport.EdmDatabase.EdmName,
                            error == null ? string.Format(Properties.Resources.ErrorInvalidEdmVersion, Model.EdmExport.EdmDatabase.EdmVersion) : Properties.Resources.ErrorNotEdmDatabase),
                        Properties.Resources.TitleErrorEdmDatabase);
                return false;
            }

            // OnNext passes false, so moving forward shows only failures, while the explicit
            // validate command also confirms success.
            if (showSuccess)
            {
                await
                    notification.ShowMessage(
                        SkMessageDialogStyle.Information, 
                        string.Format(Properties.Resources.SuccessEdmValid, Model.EdmExport.EdmDatabase.EdmName, Model.EdmExport.EdmDatabase.EdmVersion),
                        Properties.Resources.TitleSuccessEdmValid);
            }

            return true;
        }

        /// <summary>
        /// async void: the page is shown before the list has loaded, and exceptions are handled
        /// inside the method.
        /// </summary>
        private async void LoadList()
        {
            ShowViewIndex = IndexLoading;

            IUiNotificationService notification = ServiceLocator.Current.GetInstance<IUiNotificationService>();
            ISqlServerService service = ServiceLocator.Current.GetInstance<ISqlServerService>();

            // show progress overlay while loading
            await notification.ShowProgress(Properties.Resources.ProgressLoadingEdm, null);

            System.Exception error = null;
            ObservableCollection<EdmDatabaseModel> list = null;
            try
            {
                // get the list of databases
                list = await service.ListEdmDatabases(Model.SqlServerAuthItem, ServiceLocator.Current.GetInstance<ApplicationDataModel>().EdmConfig);
            }
            catch (System.Exception e)
            {
                error = e;
            }

            // update selection from the new list
            UpdateSelectionFromList(list);

            // UpdateSelectionFromList sets EdmList to null when the result is empty, so an empty
            // server and a failed load both switch to the text view.
            ShowViewIndex = EdmList != null ? IndexList : IndexText;

            await notification.HideProgress();

            // A load error takes priority over the "no databases" warning; only one message is
            // shown.
            if (error != null)
            {
                await
                    notification.ShowMessage(
                        SkMessageDialogStyle.Information,
                        string.Format(Properties.Resources.ErrorEdmListFail, error.Message),
                        Properties.Resources.TitleErrorEdmList);
            }
            else if (EdmList == null)
            {
                await
                    notification.ShowMessage(
                        SkMessageDialogStyle.Information,
                        Properties.Resources.WarningNoEdmDatabases,
                        Properties.Resources.TitleErrorEdmList);
            }
        }

        /// <summary>
        ///     Updates the selected item after the list was changed.
        /// </summary>
        /// <param name="list">The list of potential items for which to update the selection.</param>
        private void UpdateSelectionFromList(ObservableCollection<EdmDatabaseModel> list)
        {
            // null stands for an empty result, and the checks above rely on it instead of on
            // Count.
            if (list == null || list.Count < 1)
            {
                EdmList = null;
                return;
            }

            EdmDatabaseModel selected = null;

            // keep previously selected database if still available
            if (Model != null && Model.EdmExport != null && Model.EdmExport.EdmDatabase != null)
            {
                // The first database whose name matches the earlier choice is kept, and every
                // other item is cleared; when nothing was chosen before, the flags are left as the
                // service returned them.
                foreach (EdmDatabaseModel db in list)
                {
                    if (selected == null && db.EdmName == Model.EdmExport.EdmDatabase.EdmName)
                    {
                        selected = db;
                        selected.IsSelected = true;
                    }
                    else
                    {
                        db.IsSelected = false;
                    }
                }
            }

            // sort the list
            EdmList = new ObservableCollection<EdmDatabaseModel>(list.OrderByDescending(i => i.IsSelected).ThenBy(i => i.EdmName).ToList());

            // This goes through the property setter, so the model and the Back/Next buttons are
            // updated, and the selection becomes null if the previous database is gone.
            SelectedEdm = selected;
        }
    }
}
