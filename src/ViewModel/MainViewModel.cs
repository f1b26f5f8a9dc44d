/*
 * Runs the application's startup chain and a seven-page export wizard from one window view model.
 * Startup is a chain of messenger steps: the window's Loaded command sends CheckIfAlreadyRunning,
 * and each step sends the next one (CheckForUpdates, LoadAllData, InitializePages) or shows an
 * error and sends Close. Navigation goes through the Next and Back commands. They clear
 * IsEnableBackNext and pass control to the current page's OnNext or OnBack. WizardMessages then
 * drive DoNextPage, DoBackPage or ShowPage. All message handlers run their work on the UI thread.
 * CurrentPage, IsEnableBackNext and the shared AppData are the state every step reads and changes.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Threading;
using VelroLor.Edm.Service;
using VelroLor.Edm.Model.Config;
using VelroLor.Edm.Message;
using VelroLor.Edm.Constants;
using VelroLor.Edm.ViewModel.Common;
using VelroLor.Edm.ViewModel.Dialogs;
using System.ComponentModel;

namespace VelroLor.Edm.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        private readonly IFileService _fileService;
        private readonly IUiNotificationService _notificationService;
        /// <summary>
        /// Pages in display order; a page's index here decides where Next and Back lead and which
        /// button labels ShowPage sets.
        /// </summary>
        readonly ObservableCollection<IWizardPage> _wizardPages = new ObservableCollection<IWizardPage>();
        ApplicationDataModel _AppData;
        IWizardPage _currentPage;
        private string _backText;
        private string _nextText;
        private string _pageTitle;
        /// <summary>
        /// Gates both navigation commands; it starts false, is cleared on every Next or Back click,
        /// and is set again only by an EnableBackNext wizard message.
        /// </summary>
        private bool _isEnableBackNext;

        private string _modelName = string.Empty;

        public MainViewModel()
        {
            BackText = Properties.Resources.NavButtonBack;
            NextText = Properties.Resources.NavButtonNext;

            // Services and AppData are resolved before the handlers are registered, because the
            // handlers use them.
            _fileService = ServiceLocator.Current.GetInstance<IFileService>();
            _notificationService = ServiceLocator.Current.GetInstance<IUiNotificationService>();
            AppData = ServiceLocator.Current.GetInstance<ApplicationDataModel>();

            // MVVM Light stores the registrations on the default messenger, so any sender of these
            // message types reaches the matching handlers below.
            Messenger.Default.Register<WizardMessages>(this, WizardMessageHandler);
            Messenger.Default.Register<AppInitMessages>(this, AppInitMessageHandler);
            Messenger.Default.Register<UiNotificationMessages>(this, UiNotificationMessageHandler);

            // Must run before AddPages: AddPages calls ShowPage, which ends in UpdateBackNext and
            // would dereference the still-null command properties.
            InitializeCommands();

            AddPages();
        }

        #region Startup Methods

        private void InitializeCommands()
        {
            NextPageCommand = new RelayCommand(NextPage, CanNextPage);
            BackPageCommand = new RelayCommand(BackPage, CanBackPage);
            LoadedCommand = new RelayCommand(OnLoaded);
            ClosingCommand = new RelayCommand<CancelEventArgs>(OnClosing);
            HelpCommand = new RelayCommand(OnHelp);
            AboutCommand = new RelayCommand(OnAbout);
        }

        private void AddPages()
        {
            // Each page is fetched through a fresh locator. The GotoSummary case later looks up
            // ExportSummary with another new locator, and IndexOf only finds it if the locator
            // hands back the same object added here; otherwise IndexOf gives -1 and ShowPage sends
            // Close.
            ViewModelLocator locator = new ViewModelLocator();

            _wizardPages.Add(locator.VelroLorAuthList);
            _wizardPages.Add(locator.SqlServerAuthList);
            _wizardPages.Add(locator.AvailableEdms);
            _wizardPages.Add(locator.AvailablePortfolios);
            _wizardPages.Add(locator.ChooseCurrency);
            _wizardPages.Add(locator.ExportSummary);
            _wizardPages.Add(locator.ExportProcessing);

            // Shows the first page with isNext true so its OnShowNext runs; both buttons stay
            // disabled because IsEnableBackNext is still false.
            ShowPage(0, true);
        }
        #endregion

        #region Message Handlers

        void WizardMessageHandler(WizardMessages message)
        {
            // CheckBeginInvokeOnUI runs the action at once when already on the UI thread and
            // otherwise queues it on the dispatcher, so the handler can be called from any thread.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                switch (message.Action)
                {
                    case WizardMessages.Actions.Back:
                        DoBackPage();
                        break;
                    case WizardMessages.Actions.Next:
                        DoNextPage();
                        break;
                    case WizardMessages.Actions.UpdateBackNext:
                        UpdateBackNext();
                        break;
                    case WizardMessages.Actions.EnableBackNext:
                        // The setter also re-queries both commands' CanExecute, so the buttons
                        // update right away.
                        IsEnableBackNext = true;
                        break;
                    case WizardMessages.Actions.GotoSummary:
                        // The jump to the summary counts as backward navigation, so the summary's
                        // OnShowBack runs instead of OnShowNext.
                        ShowPage(_wizardPages.IndexOf(new ViewModelLocator().ExportSummary), false);
                        break;
                    case WizardMessages.Actions.ChangeTitle:
                        PageTitle = message.Title;
                        break;
                    default:
                        break;
                }
            });
        }

        void AppInitMessageHandler(AppInitMessages message)
        {
            // Each startup action below sends the next action itself when it succeeds, so the
            // steps run strictly in sequence.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                switch (message.Action)
                {
                    case AppInitMessages.Actions.CheckIfAlreadyRunning:
                        CheckIfAlreadyRunning();
                        break;
                    case AppInitMessages.Actions.CheckForUpdates:
                        CheckUpdates();
                        break;
                    case AppInitMessages.Actions.LoadAllData:
                        LoadAllFiles();
                        break;
                    case AppInitMessages.Actions.InitializePages:
                        InitializePages();
                        break;
                    default:
                        break;
                }
            });
        }

        private void UiNotificationMessageHandler(UiNotificationMessages message)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                switch (message.Action)
                {
                    case UiNotificationMessages.Actions.Close:
                        _notificationService.CloseWindow();
                        break;

                    case UiNotificationMessages.Actions.ShowMessage:
                        _notificationService.ShowMessage(message.Style, message.Message, message.Title);
                        break;

                    case UiNotificationMessages.Actions.ShowProgress:
                        _notificationService.ShowProgress(message.Message);
                        break;

                    case UiNotificationMessages.Actions.HideProgress:
                        _notificationService.HideProgress();
                        break;

                    default:
                        break;
                }
            });
        }
        #endregion

        #region Updated Properties

        public string BackText
        {
            get { return _backText; }
            set { Set(() => BackText, ref _backText, value); }
        }

        public string NextText
        {
            get { return _nextText; }
            set { Set(() => NextText, ref _nextText, value); }
        }

        public string PageTitle
        {
            get { return _pageTitle; }
            set { Set(() => PageTitle, ref _pageTitle, value); }
        }

        public bool IsEnableBackNext
        {
            get { return _isEnableBackNext; }
            set
            {
                Set(() => IsEnableBackNext, ref _isEnableBackNext, value);
                // Raised on every assignment, even when the value does not change, so the buttons
                // always re-check the current page's CanNext and CanBack.
                UpdateBackNext();
            }
        }

        private ApplicationDataModel AppData
        {
            get { return _AppData; }
            set { Set(() => AppData, ref _AppData, value); }
        }

        public IWizardPage CurrentPage
        {
            get { return _currentPage; }
            set { Set(() => CurrentPage, ref _currentPage, value); }
        }

        public string ModelName
        {
            get => _modelName;
            set { Set(() => ModelName, ref _modelName, value); }
        }

        #endregion

        #region Commands

        public RelayCommand NextPageCommand { get; private set; }
        public RelayCommand BackPageCommand { get; private set; }
        public RelayCommand LoadedCommand { get; private set; }
        public RelayCommand<CancelEventArgs> ClosingCommand { get; private set; }
        public RelayCommand HelpCommand { get; private set; }
        public RelayCommand AboutCommand { get; private set; }
        #endregion

        #region Startup Methods

        private void InitializePages()
        {
            ViewModelLocator locator = new ViewModelLocator();

            // Re-selects the previously saved connection items by Guid; the null-conditional
            // passes null when no item was saved.
            AppData.AppConfig.VelroLorAuthItems.SelectGuid(AppData.ExportConfig.VelroLorAuthItem?.Guid);
            AppData.AppConfig.SqlServerAuthItems.SelectGuid(AppData.ExportConfig.SqlServerAuthItem?.Guid);

            // The two list pages get the config item lists, and the other five pages all get
            // AppData.ExportConfig as their model.
            locator.VelroLorAuthList.Model = AppData.AppConfig.VelroLorAuthItems;
            locator.SqlServerAuthList.Model = AppData.AppConfig.SqlServerAuthItems;
            locator.AvailableEdms.Model = AppData.ExportConfig;
            locator.AvailablePortfolios.Model = AppData.ExportConfig;
            locator.ChooseCurrency.Model = AppData.ExportConfig;
            locator.ExportSummary.Model = AppData.ExportConfig;
            locator.ExportProcessing.Model = AppData.ExportConfig;
        }

        /// <summary>
        /// Shows progress, loads the application data into AppData, then hides progress. After that
        /// it either reports the failure and closes the window, or moves on to InitializePages.
        /// </summary>
        private async void LoadAllFiles()
        {
            IUiNotificationService notification = ServiceLocator.Current.GetInstance<IUiNotificationService>();
            IFileService service = ServiceLocator.Current.GetInstance<IFileService>();

            await notification.ShowProgress(Properties.Resources.ProgressApplicationDataLoad);

            Exception error = null;

            try
            {
                // Any load exception is caught and kept so progress can still be hidden before the
                // error is shown.
                await service.LoadApplicationData(AppData);
            }
            catch (Exception e)
            {
                error = e;
            }

            // Keeps the progress indicator on screen one more second after the load finishes,
            // however fast the load was.
            await Task.Delay(1000);


            await notification.HideProgress();

            // Also treats a load that returned normally but left any config section null as a
            // failure; the message then shows ErrorUnknown in place of an exception message.
            if (error != null || AppData == null || AppData.AppConfig == null || AppData.EdmConfig == null || AppData.ExportConfig == null)
            {
                await notification.ShowMessage(SkMessageDialogStyle.Information,
                    string.Format(Properties.Resources.ErrorApplicationDataLoad, error == null ? Properties.Resources.ErrorUnknown : error.Message),
                    Properties.Resources.TitleApplicationDataLoadError);

                Messenger.Default.Send(new UiNotificationMessages(UiNotificationMessages.Actions.Close));
                return;
            }

            Messenger.Default.Send(new AppInitMessages(AppInitMessages.Actions.InitializePages));
        }

        private async void CheckIfAlreadyRunning()
        {
            // The process list includes this process, so a count above one means another process
            // with the same name is running.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                await ServiceLocator.Current.GetInstance<IUiNotificationService>().ShowMessage(SkMessageDialogStyle.Information,
                    Properties.Resources.ErrorAlreadyRunning, 
                    Properties.Resources.TitleAlreadyRunning);

                Messenger.Default.Send(new UiNotificationMessages(UiNotificationMessages.Actions.Close));
            }
            else
            {
                Messenger.Default.Send(new AppInitMessages(AppInitMessages.Actions.CheckForUpdates));
            }
        }

        /// <summary>
        /// Asks whether an update exists and, if the user accepts, performs it. When the update
        /// completes without error, isUpdating stays true, LoadAllData is never sent, and startup
        /// stops with the updating progress still shown.
        /// </summary>
        private async void CheckUpdates()
        {
            IUpdateService updateService = ServiceLocator.Current.GetInstance<IUpdateService>();
            IUiNotificationService notification = ServiceLocator.Current.GetInstance<IUiNotificationService>();

            await notification.ShowProgress(Properties.Resources.ProgressCheckingForUpdates);

            bool isUpdating = false;
            Exception error = null;

            try
            {
                bool available = await updateService.UpdateAvailable();
                // Hiding progress inside the try means a throw from UpdateAvailable skips it; the
                // error branch below hides progress instead.
                await notification.HideProgress();

                if (available)
                {
                    SkMessageDialogResult result = await notification.ShowMessage(SkMessageDialogStyle.Question, Properties.Resources.QuestionUpdateAvailable, Properties.Resources.TitleUpdateAvailable);

                    // Any answer other than Affirmative skips the update, and startup continues to
                    // data loading.
                    if (result.Equals(SkMessageDialogResult.Affirmative))
                    {

                        await notification.ShowProgress(Properties.Resources.ProgressUpdating);
                        isUpdating = true;

                        await updateService.PerformUpdate();
                    }
                }
            }
            catch (Exception e)
            {
                error = e;
            }

            if (error != null)
            {
                await notification.HideProgress();
                // A failed update is treated like no update, so startup still goes on to load data
                // after the error message.
                isUpdating = false;
                await notification.ShowMessage(SkMessageDialogStyle.Information,
                    string.Format(Properties.Resources.ErrorUpdate, error.Message),
                    Properties.Resources.TitleUpdateError);
            }

            if (!isUpdating)
            {
                Messenger.Default.Send(new AppInitMessages(AppInitMessages.Actions.LoadAllData));
            }
        }
        #endregion

        #region Window Command Methods

        private void OnLoaded()
        {
            Messenger.Default.Send(new AppInitMessages(AppInitMessages.Actions.CheckIfAlreadyRunning));
        }

        public void OnClosing(CancelEventArgs c)
        {
            // Without a current page, closing goes ahead; otherwise the page's IsCancelClose
            // result decides whether the close is cancelled.
            if (CurrentPage != null)
            {
                c.Cancel = CurrentPage.IsCancelClose();
            }
        }

        public void OnHelp()
        {
            // Opens AppConstants.HelpUrl through the shell.
            Process.Start(AppConstants.HelpUrl);
        }

        public async void OnAbout()
        {
            IUiNotificationService notification = ServiceLocator.Current.GetInstance<IUiNotificationService>();
            await notification.ShowAbout();
        }
        #endregion

        #region Interface Methods

        void UpdateBackNext() //just updates the appropriate commands' canexecute
        {
            BackPageCommand.RaiseCanExecuteChanged();
            NextPageCommand.RaiseCanExecuteChanged();
        }

        void NextPage() //the buttons stay disabled until the page enables them again
        {
            IsEnableBackNext = false;
            // The page decides what happens next. Nothing here changes the page; that waits for a
            // wizard message such as Next.
            CurrentPage.OnNext();
        }

        bool CanNextPage()
        {
            // Both the global gate and the page's own check must pass for Next to be enabled.
            return IsEnableBackNext && CurrentPage.CanNext();
        }

        void BackPage() //see NextPage()
        {
            IsEnableBackNext = false;
            CurrentPage.OnBack();
        }

        bool CanBackPage() //see NextPage()
        {
            return IsEnableBackNext && CurrentPage.CanBack();
        }

        /// <summary>
        /// Switches to page idx, sets the title and button labels, runs the page's show handler,
        /// and refreshes the buttons. An index outside the list closes the window: with seven
        /// pages, Next on the last page (index 6) asks for index 7 and closes, and Back on index 0
        /// asks for -1 and closes, which is why those buttons read Exit.
        /// </summary>
        void ShowPage(int idx, bool isNext)
        {
            //if idx isn't in the list, then close
            if (idx < 0 || idx > _wizardPages.Count - 1)
            {
                Messenger.Default.Send(new UiNotificationMessages(UiNotificationMessages.Actions.Close));
                return;
            }

            //simple page selection
            CurrentPage = _wizardPages[idx];

            PageTitle = CurrentPage.PageTitle;

            // Example: on index 6 of 7 pages, 6 < 6 is false, so Next reads Exit; on index 0 of 7
            // pages, Back reads Exit.
            NextText = idx < _wizardPages.Count - 1 
                ? Properties.Resources.NavButtonNext 
                : Properties.Resources.NavButtonExit;

            BackText = idx > 0 
                ? Properties.Resources.NavButtonBack
                : Properties.Resources.NavButtonExit;

            // Page-specific labels replace the index-based ones: the summary's Next reads Start,
            // and the processing page's Back reads Another.
            if (CurrentPage is Page.ExportSummaryViewModel)
            {
                NextText = Properties.Resources.NavButtonStart;
            }
            else if (CurrentPage is Page.ExportProcessingViewModel)
            {
                BackText = Properties.Resources.NavButtonAnother;
            }

            //on show handler
            if (isNext)
            {
                CurrentPage.OnShowNext();
            }
            else
            {
                CurrentPage.OnShowBack();
            }

            // Runs last so CanExecute is re-checked against the new page after its show handler
            // has run.
            UpdateBackNext();
        }

        void DoNextPage()
        {
            //on leave handler
            if (CurrentPage is Page.VelroLorAuthListViewModel)
            {
                AppData.ExportConfig.VelroLorAuthItem = (CurrentPage as Page.VelroLorAuthListViewModel).Model.SelectedItem;
            }
            else
            if (CurrentPage is Page.SqlServerAuthListViewModel)
            {
                AppData.ExportConfig.SqlServerAuthItem = (CurrentPage as Page.SqlServerAuthListViewModel).Model.SelectedItem;
            }

            // Moves one page forward; going past the last page lets ShowPage close the window.
            ShowPage(_wizardPages.IndexOf(CurrentPage) + 1, true);
        }

        void DoBackPage()
        {
            // Back from the processing page restarts the wizard at index 0 instead of going to the
            // summary, matching the Another label. From any other page it moves one index back,
            // and from index 0 that gives -1, which closes the window.
            int next = CurrentPage is Page.ExportProcessingViewModel ? 0 : _wizardPages.IndexOf(CurrentPage) - 1;
            ShowPage(next, false);
        }
        #endregion
    }
}
