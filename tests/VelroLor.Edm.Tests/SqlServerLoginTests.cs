/*
 * Tests the SQL Server logins page. ToSqlPage starts the app, passes the cloud login with a
 * default organisation unless one is given, and puts the chosen login in the list's first slot.
 * The tests check the Validate success and failure messages, and that Next saves the app config
 * with the password encrypted, restoring the plain value when the file is loaded again.
 */
using System.IO;
using System.Threading.Tasks;
using VelroLor.Edm.Model.Config;
using VelroLor.Edm.Properties;
using VelroLor.Edm.Service.Real;
using VelroLor.Edm.Tests.Support;
using Xunit;

namespace VelroLor.Edm.Tests
{
    /// <summary>
    /// Job 3: the SQL Server logins page against the SQL Server stand-in.
    /// </summary>
    public class SqlServerLoginTests
    {
        /// <summary>
        /// Through the wizard to the SQL Server logins page, with the given login selected.
        /// </summary>
        internal static async Task ToSqlPage(TestApp app, SqlServerAuthModel login, VelroLorOrgModel organization = null)
        {
            await app.Start();
            await app.PassCloudLogin(organization ?? new VelroLorOrgModel { IsBridgeEnabled = true, MaxColumns = 500, MaxRows = 1000 });
            // Replacing Items[0] instead of adding keeps the list to the one given login, and
            // SelectFirst then selects it.
            app.Locator.SqlServerAuthList.Model.Items[0] = login;
            app.Locator.SqlServerAuthList.Model.SelectFirst();
        }

        [Fact]
        public void ValidateSucceedsAgainstTheServer()
        {
            using (var sql = new SqlStandIn())
            using (var app = new TestApp())
            {
                UiThread.Run(async () =>
                {
                    var login = sql.Login();
                    await ToSqlPage(app, login);

                    app.Locator.SqlServerAuthList.ValidateSelectedCommand.Execute(null);
                    var shown = await app.WaitForMessage();

                    Assert.Equal(string.Format(Resources.SuccessSqlLogin, login.ServerName), shown.Message);
                });
            }
        }

        [Fact]
        public void AWrongPasswordShowsTheLoginError()
        {
            using (var sql = new SqlStandIn())
            using (var app = new TestApp())
            {
                UiThread.Run(async () =>
                {
                    // Login("wrong") builds the same login with a different password.
                    var login = sql.Login("wrong");
                    await ToSqlPage(app, login);

                    app.Locator.SqlServerAuthList.ValidateSelectedCommand.Execute(null);
                    var shown = await app.WaitForMessage();

                    Assert.Equal(Resources.TitleSqlLoginError, shown.Title);
                    // Formatting with an empty detail gives the fixed start of the message; the
                    // server's own "Login failed" text follows it.
                    Assert.StartsWith(string.Format(Resources.ErrorSqlLogin, login.ServerName, ""), shown.Message);
                    Assert.Contains("Login failed", shown.Message);
                });
            }
        }

        [Fact]
        public void NextSavesTheAppConfigWithThePasswordEncrypted()
        {
            using (var sql = new SqlStandIn())
            using (var app = new TestApp())
            {
                UiThread.Run(async () =>
                {
                    var login = sql.Login();
                    await ToSqlPage(app, login);

                    // a save that fails leaves the wizard on the page with Back and Next enabled
                    var file = app.AppData.AppConfigFilename;
                    // A folder cannot be written as a file, so the save fails.
                    app.AppData.AppConfigFilename = app.Folder;
                    app.Locator.Main.NextPageCommand.Execute(null);
                    Assert.Equal(Resources.TitleErrorSavingFile, (await app.WaitForMessage()).Title);
                    // The buttons come back only after the failed save is handled, so the test
                    // waits before checking the page.
                    await UiThread.WaitFor(() => app.Locator.Main.IsEnableBackNext);
                    Assert.Same(app.Locator.SqlServerAuthList, app.Locator.Main.CurrentPage);
                    app.AppData.AppConfigFilename = file;

                    await app.Next(app.Locator.AvailableEdms);

                    // The export config holds the very object from the list, not a copy.
                    Assert.Same(login, app.AppData.ExportConfig.SqlServerAuthItem);
                    var saved = File.ReadAllText(app.AppData.AppConfigFilename);
                    // The saved XML has a SecurePassword element and not the plain password.
                    // Loading it with FileService gives back the plain password and the same
                    // connection string.
                    Assert.Contains("SecurePassword", saved);
                    Assert.DoesNotContain(SqlStandIn.Password, saved);
                    var loaded = await new FileService().LoadAppConfig(app.AppData.AppConfigFilename);
                    Assert.Equal(SqlStandIn.Password, loaded.SqlServerAuthItems.Items[0].Password);
                    Assert.Equal(login.SqlServerConnectionString, loaded.SqlServerAuthItems.Items[0].SqlServerConnectionString);
                });
            }
        }
    }
}
