using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Message;
using VelroLor.Edm.Model.Config;
using VelroLor.Edm.Service;
using VelroLor.Edm.Service.Mock;
using VelroLor.Edm.ViewModel;
using VelroLor.Edm.ViewModel.Common;

namespace VelroLor.Edm.Tests.Support
{
    /// <summary>
    /// A fresh program for each test: the locator's own registrations, with the notification
    /// service replaced by the mock (WPF doesn't run here) and the config files in a folder of the
    /// test's own.
    /// </summary>
    public class TestApp : IDisposable
    {
        public readonly ViewModelLocator Locator;
        public readonly MockUiNotificationService Ui = new MockUiNotificationService();
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "VelroLorEdmTests", Guid.NewGuid().ToString("N"));

        public TestApp()
        {
            Directory.CreateDirectory(Folder);
            Locator = new ViewModelLocator();
            Messenger.OverrideDefault(new UiThread.Messenger());
            SimpleIoc.Default.Reset();
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            foreach (var name in new[] { "RegisterServices", "RegisterViewModels" })
                typeof(ViewModelLocator).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            SimpleIoc.Default.Unregister<IUiNotificationService>();
            SimpleIoc.Default.Register<IUiNotificationService>(() => Ui);

            AppData.AppConfigFilename = Path.Combine(Folder, "AppConfig.xml");
            AppData.ExportConfigFilename = Path.Combine(Folder, "ExportConfig.xml");
        }

        public ApplicationDataModel AppData => ServiceLocator.Current.GetInstance<ApplicationDataModel>();

        /// <summary>
        /// The checkout's root folder, found upwards from the test's output folder.
        /// </summary>
        public static readonly string RepoRoot = FindRepoRoot();

        private static string FindRepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "VelroLor.Edm.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>
        /// Runs the start-up chain as the window's Loaded event does, until the pages have their models.
        /// </summary>
        public async Task Start()
        {
            Locator.Main.LoadedCommand.Execute(null);
            await UiThread.WaitFor(() => Locator.ExportProcessing.Model != null);
        }

        /// <summary>
        /// A copy of the cloud stand-in's sample organisation in the test's folder, and a login to it.
        /// </summary>
        public VelroLorAuthModel CloudLogin(VelroLorOrgModel organization = null)
        {
            var folder = Path.Combine(Folder, "org");
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(RepoRoot, "stubs", "CloudOrganization", "SampleOrg", "organization.xml"), Path.Combine(folder, "organization.xml"), true);
            return new VelroLorAuthModel
            {
                OrganizationUrl = folder,
                OrganizationApiKey = "sample-org-api-key",
                OrganizationSecretKey = "sample-org-secret-key",
                UserApiKey = "sample-user-api-key",
                Organization = organization
            };
        }

        /// <summary>
        /// Begins behind the licence check: the login carries an organisation model of the test's own,
        /// as a passed validation would leave it, and the wizard moves on as the page's Next would.
        /// </summary>
        public async Task PassCloudLogin(VelroLorOrgModel organization)
        {
            Locator.VelroLorAuthList.Model.Items[0] = CloudLogin(organization);
            Locator.VelroLorAuthList.Model.SelectFirst();
            Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.Next));
            await UiThread.WaitFor(() => Locator.Main.CurrentPage == Locator.SqlServerAuthList);
        }

        /// <summary>
        /// Presses the wizard's Next and waits for the given page to be shown and done loading.
        /// </summary>
        public async Task Next(IWizardPage expected)
        {
            await UiThread.WaitFor(() => Locator.Main.NextPageCommand.CanExecute(null));
            Locator.Main.NextPageCommand.Execute(null);
            await UiThread.WaitFor(() => Locator.Main.CurrentPage == expected && !Ui.IsShowingProgress && Locator.Main.IsEnableBackNext);
        }

        /// <summary>
        /// Waits until the mock has been asked to show the given number of messages.
        /// </summary>
        public async Task<MockUiNotificationService.ShownMessage> WaitForMessage(int count = 1)
        {
            await UiThread.WaitFor(() => Ui.Messages.Count >= count);
            return Ui.Messages[count - 1];
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
