/*
 * Runs the start-up chain from LoadedCommand. It reads the app and export config files written
 * beforehand, restores the selected cloud and SQL Server logins on their pages, shares one
 * ExportConfig with the pages and loads the EDM versions. A config file that cannot be read shows
 * a load error and closes the window.
 */
using System.IO;
using System.Linq;
using VelroLor.Edm.Helpers;
using VelroLor.Edm.Model.Config;
using VelroLor.Edm.Properties;
using VelroLor.Edm.Tests.Support;
using Xunit;

namespace VelroLor.Edm.Tests
{
    /// <summary>
    /// Job 1: the start-up chain from the window's Loaded command.
    /// </summary>
    public class StartupTests
    {
        [Fact]
        public void LoadedHandsTheSavedLoginsToThePages()
        {
            using (var app = new TestApp())
            {
                var appConfig = new AppConfigModel();
                appConfig.VelroLorAuthItems.Items.Add(new VelroLorAuthModel { OrganizationUrl = "https://first.example" });
                appConfig.VelroLorAuthItems.Items.Add(new VelroLorAuthModel { OrganizationUrl = "https://second.example", UserApiKey = "user-key" });
                appConfig.SqlServerAuthItems.Items.Add(new SqlServerAuthModel { ServerName = "one" });
                appConfig.SqlServerAuthItems.Items.Add(new SqlServerAuthModel { ServerName = "two", Password = "secret" });
                var exportConfig = new ExportConfigModel
                {
                    VelroLorAuthItem = appConfig.VelroLorAuthItems.Items[1],
                    SqlServerAuthItem = appConfig.SqlServerAuthItems.Items[1]
                };
                // Both files are written before Loaded runs, so the chain reads them exactly as a
                // saved session would leave them.
                FileXmlSerializer.Serialize(app.AppData.AppConfigFilename, appConfig);
                FileXmlSerializer.Serialize(app.AppData.ExportConfigFilename, exportConfig);
                // The API key is not in the app config text, yet the selected item has it after
                // loading, so it does not come from this file's plain text.
                Assert.DoesNotContain("user-key", File.ReadAllText(app.AppData.AppConfigFilename));

                UiThread.Run(async () =>
                {
                    app.Locator.Main.LoadedCommand.Execute(null);
                    // The processing page's Model is set at the end of the chain, so the test
                    // waits for it.
                    await UiThread.WaitFor(() => app.Locator.ExportProcessing.Model != null);

                    // The selection follows the export config's items at index 1, not the first
                    // entry in the list.
                    Assert.Equal("https://second.example", app.Locator.VelroLorAuthList.Model.SelectedItem.OrganizationUrl);
                    Assert.Equal("user-key", app.Locator.VelroLorAuthList.Model.SelectedItem.UserApiKey);
                    Assert.Equal("secret", app.Locator.SqlServerAuthList.Model.SelectedItem.Password);
                    // The currency page works on the same ExportConfig instance that AppData
                    // holds.
                    Assert.Same(app.AppData.ExportConfig, app.Locator.ChooseCurrency.Model);
                    Assert.NotEmpty(app.AppData.EdmConfig.EdmVersions);
                    Assert.Empty(app.Ui.Messages);
                    Assert.False(app.Ui.IsShowingProgress);
                });
            }
        }

        [Fact]
        public void CorruptConfigShowsTheLoadErrorAndCloses()
        {
            using (var app = new TestApp())
            {
                // The XML is cut off, so loading it fails.
                File.WriteAllText(app.AppData.AppConfigFilename, "<AppConfigModel><broken");

                UiThread.Run(async () =>
                {
                    app.Locator.Main.LoadedCommand.Execute(null);
                    await UiThread.WaitFor(() => app.Ui.IsClosed);

                    var shown = app.Ui.Messages.Single();
                    Assert.Equal(Resources.TitleApplicationDataLoadError, shown.Title);
                    // Removing {0} leaves the fixed part of the message; the error details follow
                    // it.
                    Assert.StartsWith(Resources.ErrorApplicationDataLoad.Replace("{0}", ""), shown.Message);
                    // A failed load leaves the logins page without a model.
                    Assert.Null(app.Locator.VelroLorAuthList.Model);
                });
            }
        }
    }
}
