/*
 * Covers the portfolios and currency pages. ToPortfolioPage and ChoosePortfolios drive the wizard
 * and are reused by ExportTests. SqlStandIn serves each script in its folder as a database named
 * after the file; EDM currencies come from RMS_USERCONFIG's currfx and CEDE currencies from rate
 * set 1 in AIRUserSetting. The tests check the portfolio lists, what a currency choice writes into
 * ExportConfig.EdmExport, and the messages shown for an empty database, a missing currency table
 * and invalid rows.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VelroLor.Edm.Model.Config;
using VelroLor.Edm.Properties;
using VelroLor.Edm.Service.Real;
using VelroLor.Edm.Tests.Support;
using Xunit;

namespace VelroLor.Edm.Tests
{
    /// <summary>
    /// Jobs 5 and 6: the portfolios and currency pages as the wizard joins them, against the SQL
    /// Server stand-in.
    /// </summary>
    public class PortfolioCurrencyTests
    {
        /// <summary>
        /// Through the wizard to the portfolios page of the named database.
        /// </summary>
        internal static async Task ToPortfolioPage(TestApp app, SqlStandIn sql, string database, VelroLorOrgModel organization = null)
        {
            await EdmDatabaseTests.ToEdmPage(app, sql, organization);
            // Single fails straight away if the database name is not in the list.
            app.Locator.AvailableEdms.SelectedEdm = app.Locator.AvailableEdms.EdmList.Single(db => db.EdmName == database);
            await app.Next(app.Locator.AvailablePortfolios);
        }

        /// <summary>
        /// Chooses the named portfolios and goes on to the currency page.
        /// </summary>
        internal static async Task ChoosePortfolios(TestApp app, params string[] names)
        {
            // Every portfolio's IsSelected is set, so a portfolio chosen earlier but not named
            // here is cleared.
            foreach (var portfolio in app.Locator.AvailablePortfolios.PortfolioList)
                portfolio.IsSelected = names.Contains(portfolio.PortfolioName);
            await app.Next(app.Locator.ChooseCurrency);
        }

        [Fact]
        public void EdmPortfoliosAndCurrenciesReachTheExportConfig()
        {
            using (var sql = new SqlStandIn())
            using (var app = new TestApp())
            {
                UiThread.Run(async () =>
                {
                    await ToPortfolioPage(app, sql, "SampleEDM");
                    var portfolios = app.Locator.AvailablePortfolios;
                    Assert.Equal(new[] { "Europe Commercial", "Florida Homeowners", "Marine Cargo" }, portfolios.PortfolioList.Select(p => p.PortfolioName));
                    // Next stays disabled until at least one portfolio is chosen.
                    Assert.False(app.Locator.Main.NextPageCommand.CanExecute(null));

                    await ChoosePortfolios(app, "Florida Homeowners", "Marine Cargo");
                    var export = app.AppData.ExportConfig.EdmExport;
                    // Florida Homeowners and Marine Cargo have ids 1 and 3. The ids are strings
                    // and are sorted before comparing.
                    Assert.Equal(new[] { "1", "3" }, export.Portfolios.Select(p => p.PortfolioId).OrderBy(id => id));

                    var currency = app.Locator.ChooseCurrency;
                    Assert.Equal(new[] { "CAD", "EUR", "GBP", "JPY", "USD" }, currency.CurrencyList.Select(c => c.CountryCurrencyName));
                    Assert.Equal(Resources.CurrencyAvailableMessage, currency.CurrencyMessage);
                    // Next stays disabled until a currency is chosen.
                    Assert.False(app.Locator.Main.NextPageCommand.CanExecute(null));
                    currency.SelectedCurrency = currency.CurrencyList.Single(c => c.CountryCurrencyName == "EUR");
                    Assert.Equal("EUR", export.Currency);
                    // Choosing EUR sets the currency, switches IsEdmConversion on and copies the
                    // table's conversion date.
                    Assert.True(export.IsEdmConversion);
                    Assert.Equal("2024-06-30", export.CurrencyModel.ConversionDate);
                    Assert.Empty(app.Ui.Messages);

                    // back and forth: the choices come back selected
                    app.Locator.Main.BackPageCommand.Execute(null);
                    // Waiting for IsEnableBackNext as well as the page ensures the back navigation
                    // has finished before Next is pressed.
                    await UiThread.WaitFor(() => app.Locator.Main.CurrentPage == portfolios && app.Locator.Main.IsEnableBackNext);
                    await app.Next(currency);
                    // After going back and forward again, the currency page still holds EUR.
                    Assert.Equal("EUR", currency.SelectedCurrency.CountryCurrencyName);
                });
            }
        }

        [Fact]
        public void CedeExposureSetsAndRateSetOne()
        {
            using (var sql = new SqlStandIn())
            using (var app = new TestApp())
            {
                UiThread.Run(async () =>
                {
                    await ToPortfolioPage(app, sql, "SampleCEDE");
                    // For CEDE the portfolio list holds exposure-set names.
                    Assert.Equal(new[] { "Japan Property", "US Commercial" }, app.Locator.AvailablePortfolios.PortfolioList.Select(p => p.PortfolioName));

                    await ChoosePortfolios(app, "US Commercial");
                    var currency = app.Locator.ChooseCurrency;
                    // The CEDE rate set has no CAD, so its currency list is shorter than the EDM
                    // one.
                    Assert.Equal(new[] { "EUR", "GBP", "JPY", "USD" }, currency.CurrencyList.Select(c => c.CountryCurrencyName));
                    currency.SelectedCurrency = currency.CurrencyList.Single(c => c.CountryCurrencyName == "GBP");
                    // The factor for GBP is compared as an exact float.
                    Assert.Equal(0.8f, app.AppData.ExportConfig.EdmExport.CurrencyModel.ConversionFactor);
                    Assert.True(app.Locator.Main.NextPageCommand.CanExecute(null));
                });
            }
        }

        [Fact]
        public void CedeServerWithoutAirUserSettingGetsTheShippedCurrencyTable()
        {
            using (var app = new TestApp())
            {
                // The folder holds only LoneCEDE and no AIRUserSetting script. The currency page
                // still lists USD and shows the normal message, with no error.
                var folder = Path.Combine(app.Folder, "scripts");
                Directory.CreateDirectory(folder);
                // The tDBVersion row and the tExposureSet row make a CEDE database with one
                // exposure set, which appears as portfolio "Set".
                File.WriteAllText(Path.Combine(folder, "LoneCEDE.sql"),
                    "CREATE TABLE tDBVersion (version TEXT); INSERT INTO tDBVersion VALUES ('10.0');\n" +
                    "CREATE TABLE tExposureSet (ExposureSetSID INTEGER PRIMARY KEY, ExposureSetName TEXT); INSERT INTO tExposureSet VALUES (1, 'Set');");
                using (var sql = new SqlStandIn(folder))
                {
                    UiThread.Run(async () =>
                    {
                        await ToPortfolioPage(app, sql, "LoneCEDE");
                        await ChoosePortfolios(app, "Set");
                        var currency = app.Locator.ChooseCurrency;
                        Assert.Equal(new[] { "USD" }, currency.CurrencyList.Select(c => c.CountryCurrencyName));
                        Assert.Equal(Resources.CurrencyAvailableMessage, currency.CurrencyMessage);
                        Assert.Empty(app.Ui.Messages);
                    });
                }
            }
        }

        /// <summary>
        /// A server unlike the sample: an EDM without portfolios, an EDM on a server without the
        /// currency table, and a CEDE whose rate set repeats a code.
        /// </summary>
        private static string OddServerScripts(TestApp app)
        {
            // There is no RMS_USERCONFIG script, so the EDM databases have no currency table. Rate
            // set 1 lists EUR twice and also holds XBAD with a factor of 0, yet the test expects
            // only the duplicate message.
            var folder = Path.Combine(app.Folder, "scripts");
            Directory.CreateDirectory(folder);
            const string edm = "CREATE TABLE DBAttribute (Attribute TEXT, Value TEXT); INSERT INTO DBAttribute VALUES ('DBSCHEMA', '18.0');\n" +
                               "CREATE TABLE portinfo (PORTINFOID INTEGER PRIMARY KEY, PORTNAME TEXT);\n";
            File.WriteAllText(Path.Combine(folder, "EmptyEDM.sql"), edm);
            File.WriteAllText(Path.Combine(folder, "OtherEDM.sql"), edm + "INSERT INTO portinfo VALUES (7, 'Only');");
            File.WriteAllText(Path.Combine(folder, "OtherCEDE.sql"),
                "CREATE TABLE tDBVersion (version TEXT); INSERT INTO tDBVersion VALUES ('10.0');\n" +
                "CREATE TABLE tExposureSet (ExposureSetSID INTEGER PRIMARY KEY, ExposureSetName TEXT); INSERT INTO tExposureSet VALUES (4, 'Set');");
            File.WriteAllText(Path.Combine(folder, "AIRUserSetting.sql"),
                "CREATE TABLE tCurrencyExchangeRateSetConversion (CurrencyExchangeRateSetSID INTEGER, CurrencyCode TEXT, ExchangeRate REAL);\n" +
                "INSERT INTO tCurrencyExchangeRateSetConversion VALUES (1, 'USD', 1.0), (1, 'EUR', 0.9), (1, 'EUR', 0.95), (1, 'XBAD', 0.0);");
            return folder;
        }

        [Fact]
        public void NoPortfoliosNoCurrencyTableAndADuplicateCodeAreReported()
        {
            using (var app = new TestApp())
            using (var sql = new SqlStandIn(OddServerScripts(app)))
            {
                UiThread.Run(async () =>
                {
                    // EmptyEDM has an empty portinfo. One error is shown, PortfolioList stays null
                    // and Next stays disabled.
                    await ToPortfolioPage(app, sql, "EmptyEDM");
                    var shown = app.Ui.Messages.Single();
                    Assert.Equal(Resources.ErrorNoPortfolios, shown.Message);
                    Assert.Equal(Resources.TitlePortfolioListError, shown.Title);
                    Assert.Null(app.Locator.AvailablePortfolios.PortfolioList);
                    Assert.False(app.Locator.Main.NextPageCommand.CanExecute(null));

                    foreach (var database in new[] { "OtherEDM", "OtherCEDE" })
                    {
                        // Steps back one page at a time to the database list, waiting each time
                        // for the page to change and the buttons to come back. On the first pass
                        // it starts from the portfolios page, on the second from the currency
                        // page.
                        while (app.Locator.Main.CurrentPage != app.Locator.AvailableEdms)
                        {
                            var page = app.Locator.Main.CurrentPage;
                            app.Locator.Main.BackPageCommand.Execute(null);
                            await UiThread.WaitFor(() => app.Locator.Main.CurrentPage != page && app.Locator.Main.IsEnableBackNext);
                        }
                        app.Locator.AvailableEdms.SelectedEdm = app.Locator.AvailableEdms.EdmList.Single(db => db.EdmName == database);
                        await app.Next(app.Locator.AvailablePortfolios);
                        await ChoosePortfolios(app, app.Locator.AvailablePortfolios.PortfolioList[0].PortfolioName);
                        // Neither database gets a usable currency table, so conversion is off, yet
                        // Next stays enabled.
                        Assert.False(app.AppData.ExportConfig.EdmExport.IsEdmConversion);
                        Assert.True(app.Locator.Main.NextPageCommand.CanExecute(null));
                    }

                    // Message 0 is EmptyEDM's, 1 is OtherEDM's missing table and 2 is OtherCEDE's
                    // duplicate. The duplicate text is nested inside the validation-failure text.
                    var noTable = app.Ui.Messages[1];
                    Assert.Equal(Resources.ErrorNoCurrFxTable, noTable.Message);
                    Assert.Equal(Resources.TitleErrorCurrencyListError, noTable.Title);
                    var duplicate = app.Ui.Messages[2];
                    Assert.Equal(string.Format(Resources.ErrorCurrencyFailValidation, string.Format(Resources.ErrorDupCurrCode, "EUR")), duplicate.Message);
                    Assert.Equal(Resources.CurrencyTableInvalidMessage, app.Locator.ChooseCurrency.CurrencyMessage);
                });
            }
        }

        [Fact]
        public void CurrencyTableRulesRefuseDuplicatesAndFactorsAtOrBelowZero()
        {
            using (var app = new TestApp())
            {
                var folder = Path.Combine(app.Folder, "scripts");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "RMS_USERCONFIG.sql"),
                    "CREATE TABLE currfx (CODE TEXT, XFACTOR REAL, XDATE TEXT);\n" +
                    "INSERT INTO currfx VALUES ('USD', 1.0, '2024-06-30'), ('ZER', 0.0, '2024-06-30'), ('NEG', -1.0, '2024-06-30');");
                File.WriteAllText(Path.Combine(folder, "AIRUserSetting.sql"),
                    "CREATE TABLE tCurrencyExchangeRateSetConversion (CurrencyExchangeRateSetSID INTEGER, CurrencyCode TEXT, ExchangeRate REAL);\n" +
                    "INSERT INTO tCurrencyExchangeRateSetConversion VALUES (1, 'USD', 1.0), (1, 'USD', -1.0), (2, 'EUR', 0.9), (2, 'EUR', 0.9);");
                using (var sql = new SqlStandIn(folder))
                {
                    // The service is called directly. GetAwaiter().GetResult rethrows the
                    // InvalidOperationException itself, where Result would wrap it in an
                    // AggregateException.
                    var service = new SqlServerService();
                    var factors = Assert.Throws<System.InvalidOperationException>(() => service.ListEdmCurrencyConversion(sql.Login(), null, "EDM").GetAwaiter().GetResult());
                    // Both currfx rows with a factor at or below zero are named, in table order
                    // and joined by a comma.
                    Assert.Equal(string.Format(Resources.ErrorInvalidXxFactor, "ZER,NEG"), factors.Message);

                    // duplicates are found before factors, and only rate set 1 counts
                    var duplicates = Assert.Throws<System.InvalidOperationException>(() => service.ListEdmCurrencyConversion(sql.Login(), null, "CEDE").GetAwaiter().GetResult());
                    // Set 1's USD pair produces the message. The -1.0 factor on one of those rows
                    // is never reported, and set 2's EUR pair is ignored.
                    Assert.Equal(string.Format(Resources.ErrorDupCurrCode, "USD"), duplicates.Message);

                    // A model type that is neither EDM nor CEDE gives an empty list and no error.
                    Assert.Empty(service.ListEdmCurrencyConversion(sql.Login(), null, "OTHER").Result);
                }
            }
        }
    }
}
