using System;
using System.IO;
using System.Reflection;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using VelroLor.Edm.Model.Config;
using VelroLor.Edm.Service;
using VelroLor.Edm.Service.Mock;
using VelroLor.Edm.ViewModel;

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

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
