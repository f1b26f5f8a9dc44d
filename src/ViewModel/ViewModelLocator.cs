namespace VelroLor.Edm.ViewModel
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Ioc;
    using CommonServiceLocator;
    using VelroLor.Edm.Model.Config;
    using VelroLor.Edm.Service;
    using VelroLor.Edm.Service.Mock;
    using VelroLor.Edm.Service.Real;
    using VelroLor.Edm.ViewModel.Control;
    using VelroLor.Edm.ViewModel.Dialogs;
    using VelroLor.Edm.ViewModel.Page;

    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        static ViewModelLocator()
        {
            // The provider must be set before anything registers or resolves; every property below
            // goes through ServiceLocator.Current, which reads from SimpleIoc.Default.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // Services are registered before view models, so the container can supply them when a
            // view model or the data model is first requested.
            RegisterServices();
            RegisterViewModels();
        }

        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public MainViewModel Main => ServiceLocator.Current.GetInstance<MainViewModel>();

        /// <summary>
        /// Gets the VelroLorAuthList property.
        /// </summary>
        public VelroLorAuthListViewModel VelroLorAuthList => ServiceLocator.Current.GetInstance<VelroLorAuthListViewModel>();

        /// <summary>
        /// Gets the SqlServerAuthList property.
        /// </summary>
        public SqlServerAuthListViewModel SqlServerAuthList => ServiceLocator.Current.GetInstance<SqlServerAuthListViewModel>();

        /// <summary>
        /// Gets the AvailableEdms property.
        /// </summary>
        public AvailableEdmsViewModel AvailableEdms => ServiceLocator.Current.GetInstance<AvailableEdmsViewModel>();

        /// <summary>
        /// Gets the AvailablePortfolios property.
        /// </summary>
        public AvailablePortfoliosViewModel AvailablePortfolios => ServiceLocator.Current.GetInstance<AvailablePortfoliosViewModel>();

        /// <summary>
        /// Gets the ChooseCurrency property.
        /// </summary>
        public ChooseCurrencyViewModel ChooseCurrency => ServiceLocator.Current.GetInstance<ChooseCurrencyViewModel>();

        /// <summary>
        /// Gets the ExportSummary property.
        /// </summary>
        public ExportSummaryViewModel ExportSummary => ServiceLocator.Current.GetInstance<ExportSummaryViewModel>();

        /// <summary>
        /// Gets the ExportProcessing property.
        /// </summary>
        public ExportProcessingViewModel ExportProcessing => ServiceLocator.Current.GetInstance<ExportProcessingViewModel>();

        /// <summary>
        /// Gets the VelroLorAuthDetails property.
        /// </summary>
        public VelroLorAuthDetailsViewModel VelroLorAuthDetails => ServiceLocator.Current.GetInstance<VelroLorAuthDetailsViewModel>();

        /// <summary>
        /// Gets the SqlServerAuthDetails property.
        /// </summary>
        public SqlServerAuthDetailsViewModel SqlServerAuthDetails => ServiceLocator.Current.GetInstance<SqlServerAuthDetailsViewModel>();

        /// <summary>
        /// Gets the AboutDialog property.
        /// </summary>
        public AboutDialogViewModel AboutDialog => ServiceLocator.Current.GetInstance<AboutDialogViewModel>();

        /// <summary>
        /// Gets the MessageDialog property.
        /// </summary>
        public MessageDialogViewModel MessageDialog => ServiceLocator.Current.GetInstance<MessageDialogViewModel>();

        /// <summary>
        /// Gets the ProgressDialog property.
        /// </summary>
        public ProgressDialogViewModel ProgressDialog => ServiceLocator.Current.GetInstance<ProgressDialogViewModel>();

        /// <summary>
        ///     Registers services for dependency injection with SimpleIoc.
        /// </summary>
        private static void RegisterServices()
        {
            // In the designer the mock services stand in for the real ones, so that the views can
            // render without reaching the database server or the cloud service.
            if (ViewModelBase.IsInDesignModeStatic)
            {
                SimpleIoc.Default.Register<IFileService, MockFileService>();
                SimpleIoc.Default.Register<IVelroLorService, MockVelroLorService>();
                SimpleIoc.Default.Register<ISqlServerService, MockSqlServerService>();
                SimpleIoc.Default.Register<IExportService, MockExportService>();
                SimpleIoc.Default.Register<IUpdateService, MockUpdateService>();
                SimpleIoc.Default.Register<IReportErrorService, MockReportErrorService>();
            }
            else
            {
                SimpleIoc.Default.Register<IFileService, FileService>();
                SimpleIoc.Default.Register<IVelroLorService, VelroLorService>();
                SimpleIoc.Default.Register<ISqlServerService, SqlServerService>();
                SimpleIoc.Default.Register<IExportService, ExportService>();
                SimpleIoc.Default.Register<IUpdateService, UpdateService>();
                SimpleIoc.Default.Register<IReportErrorService, ReportErrorService>();
            }

            // Always register a real notification service to be able to use the progress dialog.
            SimpleIoc.Default.Register<IUiNotificationService, UiNotificationService>();
        }

        /// <summary>
        ///     Registers view models whose properties are exposed through public view model properties.
        /// </summary>
        private static void RegisterViewModels()
        {
            // SimpleIoc returns the same registered instance on each request, so every page reads
            // and writes one shared ApplicationDataModel.
            SimpleIoc.Default.Register<ApplicationDataModel>();

            // Each view model is created on its first request and then reused, so the locator
            // properties return the same instance on every binding.
            SimpleIoc.Default.Register<MainViewModel>();
            // pages
            SimpleIoc.Default.Register<VelroLorAuthListViewModel>();
            SimpleIoc.Default.Register<SqlServerAuthListViewModel>();
            SimpleIoc.Default.Register<AvailableEdmsViewModel>();
            SimpleIoc.Default.Register<AvailablePortfoliosViewModel>();
            SimpleIoc.Default.Register<ChooseCurrencyViewModel>();
            SimpleIoc.Default.Register<ExportSummaryViewModel>();
            SimpleIoc.Default.Register<ExportProcessingViewModel>();
            // controls
            SimpleIoc.Default.Register<VelroLorAuthDetailsViewModel>();
            SimpleIoc.Default.Register<SqlServerAuthDetailsViewModel>();
            // dialogs
            SimpleIoc.Default.Register<AboutDialogViewModel>();
            SimpleIoc.Default.Register<MessageDialogViewModel>();
            SimpleIoc.Default.Register<ProgressDialogViewModel>();
        }

        /// <summary>
        /// Cleans this instance.
        /// </summary>
        public static void Cleanup()
        {
        }
    }
}
