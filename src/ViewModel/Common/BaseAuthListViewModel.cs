/*
 * Base for wizard pages that edit a list of login entries, pairing the list model with a child
 * page that shows the selected entry. Whenever the model or its SelectedItem changes, the child
 * page is pointed at the new selection and this page listens to that item's changes. Every edit
 * then re-queries the Add and Validate commands and sends UpdateBackNext. Subclasses supply the
 * test in ValidateSelected; OnNext runs it and then saves the application configuration before
 * moving on.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using CommonServiceLocator;
using VelroLor.Edm.Message;
using VelroLor.Edm.Model.Common;
using VelroLor.Edm.Model.Config;
using VelroLor.Edm.Properties;
using VelroLor.Edm.Service;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using VelroLor.Edm.ViewModel.Dialogs;

namespace VelroLor.Edm.ViewModel.Common
{
    public abstract class BaseAuthListViewModel<TModel, TItem> : BaseWizardPage<TModel>
        where TModel : BaseListModel<TItem>, new() 
        where TItem : BaseGuidItem, new()
    {
        #region model properties

        private string _listLabel;
        public string ListLabel { get { return (_listLabel); } set { Set(() => ListLabel, ref _listLabel, value); } }

        public RelayCommand AddItemCommand { get; private set; }
        public RelayCommand DeleteItemCommand { get; private set; }
        public RelayCommand ValidateSelectedCommand { get; private set; }

        private BaseWizardPage<TItem> _selectedItemModel;
        /// <summary>
        /// Must be assigned before Model, as SqlServerAuthListViewModel does in its constructor,
        /// because UpdateSelectedItemModel dereferences it without a null check.
        /// </summary>
        public BaseWizardPage<TItem> SelectedItemModel { get { return (_selectedItemModel); } set { Set(() => SelectedItemModel, ref _selectedItemModel, value); } }

        protected BaseAuthListViewModel()
        {
            AddItemCommand = new RelayCommand(() => AddItem(), CanAddItem);
            DeleteItemCommand = new RelayCommand(() => DeleteItem(), CanDeleteItem);
            // Validate uses CanNext as its enabling test, so the manual check is available exactly
            // when Next would be.
            ValidateSelectedCommand = new RelayCommand(() => ValidateSelected(true), CanNext);
        }

        private bool _showSkHelp;
        public bool ShowSkHelp
        {
            get { return (_showSkHelp); }
            set { Set(() => ShowSkHelp, ref _showSkHelp, value); }
        }


        #endregion

        #region model base overrides

        protected override void OnModelUpdated()
        {
            base.OnModelUpdated();
            UpdateSelectedItemModel();
        }

        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);
            if (e.PropertyName == "SelectedItem")
            {
                UpdateSelectedItemModel();
            }
        }

        protected void UpdateSelectedItemModel()
        {
            // Detaches from the previously selected item first, so edits to an item that is no
            // longer selected stop refreshing the buttons and the handler is never attached twice.
            if (SelectedItemModel.Model != null) 
                (SelectedItemModel.Model as INotifyPropertyChanged).PropertyChanged -= OnSelectedItemModelPropertyChanged;
            // Also requires Model to be non-null; assigning the child page's Model rewires that
            // page's own change handler to the new item.
            SelectedItemModel.Model = Model.SelectedItem;
            if (SelectedItemModel.Model != null) 
                (SelectedItemModel.Model as INotifyPropertyChanged).PropertyChanged += OnSelectedItemModelPropertyChanged;
            UpdateButtons();
        }
        private void UpdateButtons()
        {
            ValidateSelectedCommand.RaiseCanExecuteChanged();
            AddItemCommand.RaiseCanExecuteChanged();
            Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.UpdateBackNext));
        }
        protected virtual void OnSelectedItemModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateButtons();
        }

        #endregion

        #region wizard page methods

        /// <summary>
        /// Tests the login quietly; only a valid login is saved, and a failed test or save re-enables
        /// Back and Next, because the wizard is left on this page.
        /// </summary>
        public override async void OnNext()
        {
            if (await ValidateSelected(false) && await SaveAppConfig()) base.OnNext();
            else Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.EnableBackNext));
        }

        #endregion
        #region business actions

        protected void AddItem()
        {
            Model.AddItem();
        }

        protected bool CanAddItem()
        {
            // Example: if the selected entry's Label is blank or only whitespace, Add stays
            // disabled, so a new entry can be added only once the current one is named.
            if (Model == null || Model.SelectedItem == null) return (false);
            return (!string.IsNullOrWhiteSpace(Model.SelectedItem.Label));
        }
        protected void DeleteItem()
        {
            Model.DeleteSelected();
        }
        protected bool CanDeleteItem()
        {
            return (true);
        }
        private async Task<bool> SaveAppConfig()
        {
            var notification = ServiceLocator.Current.GetInstance<IUiNotificationService>();
            var service = ServiceLocator.Current.GetInstance<IFileService>();
            await notification.ShowProgress(Resources.ProgressSavingApplicationConfig);
            ApplicationDataModel AppData = ServiceLocator.Current.GetInstance<ApplicationDataModel>();
            Exception error = (null);
            // Exceptions from the save are captured rather than thrown, so the progress dialog is
            // always hidden before any error is shown.
            try
            {
                await service.SaveAppConfig(AppData.AppConfigFilename, AppData.AppConfig);
            }
            catch (Exception ex)
            {
                error = (ex);
            }
            // Keeps the progress dialog up for one more second after the save finishes, whether or
            // not it failed.
            await Task.Delay(1000);
            await notification.HideProgress();
            if (error != null)
            {
                // The message includes the configuration file name and the exception text;
                // returning false keeps the wizard on this page.
                await notification.ShowMessage(SkMessageDialogStyle.Information, string.Format(Resources.ErrorSavingApplicationConfig, AppData.AppConfigFilename, error.Message), Resources.TitleErrorSavingFile);
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// showSuccess is true from the Validate command and false from OnNext, which treats a true
        /// result as permission to save and advance.
        /// </summary>
        protected abstract Task<bool> ValidateSelected(bool showSuccess);

        #endregion
    }
}
