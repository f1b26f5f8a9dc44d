/*
 * Reaches the EDM databases page through the SQL login page with SqlStandIn's login, then
 * validates its sample databases by name and reads the message each validation shows. Validation
 * stores the chosen database in AppData.ExportConfig.EdmExport, which the tests inspect after each
 * run. ToEdmPage and Validate are shared helpers.
 */
using System.Linq;
using System.Threading.Tasks;
using VelroLor.Edm.Model.Config;
using VelroLor.Edm.Properties;
using VelroLor.Edm.Tests.Support;
using Xunit;

namespace VelroLor.Edm.Tests
{
    /// <summary>
    /// Job 4: the EDM databases page against the SQL Server stand-in's sample databases.
    /// </summary>
    public class EdmDatabaseTests
    {
        /// <summary>
        /// Through the wizard to the EDM databases page, with the stand-in's login.
        /// </summary>
        internal static async Task ToEdmPage(TestApp app, SqlStandIn sql, VelroLorOrgModel organization = null)
        {
            await SqlServerLoginTests.ToSqlPage(app, sql.Login(), organization);
            await app.Next(app.Locator.AvailableEdms);
        }

        /// <summary>
        /// Selects the database by name and runs the page's Validate; returns the message shown.
        /// </summary>
        internal static async Task<string> Validate(TestApp app, string name)
        {
            var page = app.Locator.AvailableEdms;
            // Single throws if the name is missing or listed twice, so a sample database that is
            // gone from the server fails here and not at the message check.
            page.SelectedEdm = page.EdmList.Single(db => db.EdmName == name);
            // The message count is taken before validating, and WaitForMessage(count + 1) waits
            // for a new message, so one left by an earlier validation is not taken for this one.
            int count = app.Ui.Messages.Count;
            page.ValidateSelectedCommand.Execute(null);
            return (await app.WaitForMessage(count + 1)).Message;
        }

        [Fact]
        public void ListsTheDatabasesAndValidatesEdmAndCede()
        {
            using (var sql = new SqlStandIn())
            using (var app = new TestApp())
            {
                UiThread.Run(async () =>
                {
                    await ToEdmPage(app, sql);
                    var page = app.Locator.AvailableEdms;
                    // Subset is used because the server may list databases besides the four
                    // samples.
                    Assert.Subset(page.EdmList.Select(db => db.EdmName).ToHashSet(),
                        new[] { "SampleEDM", "SampleCEDE", "OldEDM", "PlainDatabase" }.ToHashSet());
                    var database = app.AppData.ExportConfig.EdmExport;

                    // SampleEDM reports version 18.0 and SampleCEDE 10.0. Validating both in turn
                    // replaces the stored database, as ModelName and ModelType switch from EDM to
                    // CEDE.
                    Assert.Equal(string.Format(Resources.SuccessEdmValid, "SampleEDM", "18.0"), await Validate(app, "SampleEDM"));
                    Assert.Equal("EDM", database.EdmDatabase.ModelName);
                    Assert.Equal("EDM", database.EdmDatabase.EdmVersionConfig.ModelType);

                    Assert.Equal(string.Format(Resources.SuccessEdmValid, "SampleCEDE", "10.0"), await Validate(app, "SampleCEDE"));
                    Assert.Equal("CEDE", database.EdmDatabase.ModelName);
                    Assert.Equal("CEDE", database.EdmDatabase.EdmVersionConfig.ModelType);
                    // After a successful validation Next is enabled.
                    Assert.True(app.Locator.Main.NextPageCommand.CanExecute(null));
                });
            }
        }

        [Fact]
        public void RefusesAPlainDatabaseAndAnUnknownVersion()
        {
            using (var sql = new SqlStandIn())
            using (var app = new TestApp())
            {
                UiThread.Run(async () =>
                {
                    await ToEdmPage(app, sql);

                    Assert.Equal(string.Format(Resources.ErrorEdmUnusable, "PlainDatabase", Resources.ErrorNotEdmDatabase),
                        await Validate(app, "PlainDatabase"));
                    // OldEDM reports version 9.9, which is refused, so the invalid-version text is
                    // nested inside the unusable-database text. IsEdmVersionValid is false for the
                    // last database validated.
                    Assert.Equal(string.Format(Resources.ErrorEdmUnusable, "OldEDM", string.Format(Resources.ErrorInvalidEdmVersion, "9.9")),
                        await Validate(app, "OldEDM"));
                    Assert.False(app.AppData.ExportConfig.EdmExport.EdmDatabase.IsEdmVersionValid);
                });
            }
        }

        [Fact]
        public void AFailedReloadShowsTheErrorAndTakesAnEmptySelection()
        {
            using (var sql = new SqlStandIn())
            using (var app = new TestApp())
            {
                UiThread.Run(async () =>
                {
                    await ToEdmPage(app, sql);
                    var page = app.Locator.AvailableEdms;

                    // the server is gone when the page is entered again
                    sql.Dispose();
                    // With the server disposed, OnShowNext reloads the list as when the page is
                    // entered again, shows the list failure and leaves EdmList null.
                    page.OnShowNext();
                    // Removing the {0} placeholder leaves the fixed part of the text, because the
                    // failure detail varies.
                    Assert.StartsWith(Resources.ErrorEdmListFail.Replace("{0}", ""), (await app.WaitForMessage()).Message);
                    Assert.Null(page.EdmList);

                    // the list view hands back its empty selection
                    page.SelectedEdm = null;
                    // A null selection keeps Next disabled, so the wizard cannot move on without a
                    // database.
                    Assert.False(app.Locator.Main.NextPageCommand.CanExecute(null));
                });
            }
        }
    }
}
