/*
 * Drives the wizard from the portfolios page to the export summary, presses Start and checks what
 * the export left behind: the datasets recorded in the folder named by the organisation URL, the
 * CSV files inside each portfolio's upload.zip, the progress counters and the page titles.
 * ToSummary builds on the PortfolioCurrencyTests helpers, so it follows their page order, and
 * Export must only be called while the summary is the current page. Each test runs inside
 * UiThread.Run with its own SqlStandIn and TestApp, both disposed at the end. The report test
 * changes the static AppConstants.ReportUrl and restores it through TestSetup.Init in a finally
 * block.
 */
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using GalaSoft.MvvmLight.Messaging;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Message;
using VelroLor.Edm.Model.Config;
using VelroLor.Edm.Properties;
using VelroLor.Edm.Tests.Support;
using VelroLor.Edm.ViewModel.Dialogs;
using Xunit;

namespace VelroLor.Edm.Tests
{
    /// <summary>
    /// Jobs 7 and 8: the summary and the export, through the pages and the real export service,
    /// against the SQL Server stand-in and the cloud stand-in. Policy and reinsurance lie behind the
    /// licence check: these tests begin behind it with an organisation model of their own.
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// The one pel flag sets both IsPelEnabled and IsReinsuranceEnabled. A test therefore gets
        /// either location, policy and reinsurance datasets, or locations only.
        /// </summary>
        private static VelroLorOrgModel Organization(bool pel) =>
            new VelroLorOrgModel { IsBridgeEnabled = true, IsPelEnabled = pel, IsReinsuranceEnabled = pel, MaxColumns = 500, MaxRows = 1000, UserEmail = "user@org.example" };

        /// <summary>
        /// Through the wizard to the summary with the chosen portfolios and currency.
        /// </summary>
        private static async Task ToSummary(TestApp app, SqlStandIn sql, string database, bool pel, string currency, params string[] portfolios)
        {
            await PortfolioCurrencyTests.ToPortfolioPage(app, sql, database, Organization(pel));
            await PortfolioCurrencyTests.ChoosePortfolios(app, portfolios);
            var page = app.Locator.ChooseCurrency;
            // Single throws when no currency, or more than one, has that name, so a missing
            // currency fails here rather than on a later page.
            page.SelectedCurrency = page.CurrencyList.Single(c => c.CountryCurrencyName == currency);
            await app.Next(app.Locator.ExportSummary);
            // On the summary the Next button reads Start. Checking it confirms the summary is
            // current before Export presses it.
            Assert.Equal(Resources.NavButtonStart, app.Locator.Main.NextText);
        }

        /// <summary>
        /// Presses Start and waits for the export to end, on the complete view or back on the summary.
        /// </summary>
        private static async Task Export(TestApp app)
        {
            // Execute returns before the export ends, so the two waits poll instead. The first
            // waits for the processing page. The second waits for either the complete view
            // (ShowViewIndex 1) or a return to the summary, which is where a failed export ends,
            // as in the report test.
            app.Locator.Main.NextPageCommand.Execute(null);
            await UiThread.WaitFor(() => app.Locator.Main.CurrentPage == app.Locator.ExportProcessing);
            await UiThread.WaitFor(() => app.Locator.ExportProcessing.ShowViewIndex == 1 || app.Locator.Main.CurrentPage == app.Locator.ExportSummary);
        }

        /// <summary>
        /// The datasets the cloud stand-in recorded: kind, name and row count.
        /// </summary>
        private static string[] Datasets(TestApp app)
        {
            // The organisation URL is used as a folder path: each dataset is one XML file in its
            // datasets subfolder, read for its kind, name and rows elements. The lines are sorted
            // so the asserts do not depend on file order.
            var folder = Path.Combine(app.AppData.ExportConfig.VelroLorAuthItem.OrganizationUrl, "datasets");
            // A missing folder means nothing was uploaded. The empty array it returns is what the
            // cancel test expects.
            if (!Directory.Exists(folder)) return new string[0];
            return Directory.GetFiles(folder).Select(XDocument.Load)
                .Select(d => $"{d.Root.Element("kind").Value} {d.Root.Element("name").Value}: {d.Root.Element("rows").Value}")
                .OrderBy(s => s).ToArray();
        }

        /// <summary>
        /// Opens upload.zip under FolderLastExport and the portfolio's folder and reads one entry.
        /// Splitting on CRLF or LF with empty entries removed means a trailing newline adds no
        /// element, and index 0 is the first line of the file.
        /// </summary>
        private static string[] CsvLines(string portfolio, string csv)
        {
            using (var zip = ZipFile.OpenRead(Path.Combine(FileConstants.FolderLastExport, portfolio, "upload.zip")))
            using (var reader = new StreamReader(zip.GetEntry(csv).Open()))
                return reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// A full PEL export of two portfolios: first a save that fails, then the real export, then
        /// counts, the saved config, the CSV contents and the Another button.
        /// </summary>
        [Fact]
        public void EdmExportWithPelImportsEveryDataset()
        {
            using (var sql = new SqlStandIn())
            using (var app = new TestApp())
            {
                UiThread.Run(async () =>
                {
                    await ToSummary(app, sql, "SampleEDM", true, "USD", "Florida Homeowners", "Europe Commercial");
                    // With IsSaveExport on, Start saves the export config before exporting; the
                    // failed save below shows that this step comes first.
                    app.AppData.AppConfig.IsSaveExport = true;

                    // a save that fails stays on the summary
                    var exportConfigFile = app.AppData.ExportConfigFilename;
                    // AppConfigFilename is a file, so a path beneath it cannot be written and the
                    // save fails.
                    app.AppData.ExportConfigFilename = Path.Combine(app.AppData.AppConfigFilename, "not-a-folder.xml");
                    app.Locator.Main.NextPageCommand.Execute(null);
                    var shown = await app.WaitForMessage();
                    Assert.Equal(Resources.TitleErrorSavingFile, shown.Title);
                    Assert.Same(app.Locator.ExportSummary, app.Locator.Main.CurrentPage);
                    // Clearing here lets the later Assert.Empty see only messages raised by the
                    // export.
                    app.Ui.Messages.Clear();
                    // Restoring the file name lets the next Start save succeed, and the currency
                    // check after the export reads this file.
                    app.AppData.ExportConfigFilename = exportConfigFile;

                    await Export(app);

                    Assert.Empty(app.Ui.Messages);
                    // Policy and reinsurance datasets are named with a "Policy: " or "Reinsurance:
                    // " prefix. The list is in the sorted order Datasets returns, so kind comes
                    // first.
                    Assert.Equal(new[]
                    {
                        "location Europe Commercial: 4", "location Florida Homeowners: 6",
                        "policy Policy: Europe Commercial: 2", "policy Policy: Florida Homeowners: 3",
                        "reinsurance Reinsurance: Europe Commercial: 1", "reinsurance Reinsurance: Florida Homeowners: 2"
                    }, Datasets(app));
                    var processing = app.Locator.ExportProcessing;
                    Assert.Equal(string.Format(Resources.TextXofY, 2, 2), processing.PortfolioXOfY);
                    // The count of 6 matches Florida Homeowners alone, not the 10 rows of both
                    // portfolios together.
                    Assert.Equal(6, processing.LocationRowsCount);
                    Assert.True(processing.IsImportComplete);
                    Assert.Equal(Resources.DisplayNameTransferComplete, app.Locator.Main.PageTitle);
                    Assert.Equal(Resources.NavButtonAnother, app.Locator.Main.BackText);
                    // The saved export config records the currency chosen on the currency page.
                    Assert.Contains("<Currency>USD</Currency>", File.ReadAllText(exportConfigFile));

                    // translated, converted, escaped, with the special conditions as JSON
                    var europe = CsvLines("Europe Commercial", "Locations.csv");
                    Assert.Contains(",Reinforced Concrete,", europe[1]);
                    Assert.Contains(",USD,4888888.89,", europe[1]);
                    var florida = CsvLines("Florida Homeowners", "Locations.csv");
                    // florida[6] is the seventh line, the last of the six location rows after the
                    // first line. A field containing quotes is wrapped in quotes with each inner
                    // quote doubled.
                    Assert.Contains("\"Key West \"\"Conch\"\" Villa\"", florida[6]);
                    Assert.Contains(",Unknown,", florida[6]);
                    // The Replace cuts out a Miami Wind entry and the opening of the entry after
                    // it. The Contains therefore passes only if the array starts with Coastal
                    // Sublimit, either directly or straight after that Miami Wind entry on the
                    // same policy number.
                    Assert.Contains("\"[{\"\"name\"\":\"\"Coastal Sublimit\"\",\"\"policynum\"\":\"\"POL-FL-001\"\"}", florida[1].Replace("\"\"Miami Wind\"\",\"\"policynum\"\":\"\"POL-FL-001\"\"},{\"\"name\"\":", ""));
                    Assert.EndsWith(",2", florida[1]);
                    Assert.EndsWith(",,0", europe[1]);
                    var policies = CsvLines("Florida Homeowners", "Policy.csv");
                    // Policy row 1 carries the limit, deductible and parentname of a condition as
                    // doubled-quote JSON. Row 3 shows that a field containing a comma is quoted.
                    Assert.Contains("\"\"type\"\":2,\"\"limit\"\":500000,\"\"deductible\"\":5000,\"\"parentname\"\":\"\"Coastal Sublimit\"\"", policies[1]);
                    Assert.Contains("\"Gulf Coast Realty, LLC\"", policies[3]);

                    // Another starts over
                    app.Locator.Main.BackPageCommand.Execute(null);
                    // On the complete view the Back button reads Another, and navigation is
                    // asynchronous, so the test polls for the logins page.
                    await UiThread.WaitFor(() => app.Locator.Main.CurrentPage == app.Locator.VelroLorAuthList);
                });
            }
        }

        /// <summary>
        /// Without PEL, only the location dataset reaches the cloud, and the policy counter stays
        /// at zero.
        /// </summary>
        [Fact]
        public void WithoutPelOnlyLocationsAreImported()
        {
            using (var sql = new SqlStandIn())
            using (var app = new TestApp())
            {
                UiThread.Run(async () =>
                {
                    await ToSummary(app, sql, "SampleEDM", false, "EUR", "Florida Homeowners");
                    await Export(app);

                    Assert.Empty(app.Ui.Messages);
                    Assert.Equal(new[] { "location Florida Homeowners: 6" }, Datasets(app));
                    Assert.Equal(0, app.Locator.ExportProcessing.PolicyRowsCount);
                });
            }
        }

        /// <summary>
        /// A CEDE database takes the same three dataset kinds through the same export.
        /// </summary>
        [Fact]
        public void CedeExportImportsEveryDataset()
        {
            using (var sql = new SqlStandIn())
            using (var app = new TestApp())
            {
                UiThread.Run(async () =>
                {
                    await ToSummary(app, sql, "SampleCEDE", true, "USD", "Japan Property");
                    await Export(app);

                    Assert.Empty(app.Ui.Messages);
                    Assert.Equal(new[] { "location Japan Property: 2", "policy Policy: Japan Property: 1", "reinsurance Reinsurance: Japan Property: 1" }, Datasets(app));
                });
            }
        }

        /// <summary>
        /// Marine Cargo has no locations. The test expects one Report-style message naming that
        /// portfolio and the Locations file, no dataset for it, Florida still imported, one report
        /// posted to LocalHttp, and a return to the summary.
        /// </summary>
        [Fact]
        public void APortfolioWithoutLocationsIsReportedAndTheOthersImport()
        {
            using (var http = new LocalHttp())
            using (var sql = new SqlStandIn())
            using (var app = new TestApp())
            {
                // ReportUrl is static. The finally block resets it so that no other test posts to
                // this LocalHttp.
                AppConstants.ReportUrl = http.Url + "report";
                try
                {
                    UiThread.Run(async () =>
                    {
                        await ToSummary(app, sql, "SampleEDM", true, "USD", "Marine Cargo", "Florida Homeowners");
                        // The answer is set before the dialog appears, so the Report-style message
                        // is answered with Report, which leads to the HTTP request checked below.
                        app.Ui.Result = SkMessageDialogResult.Report;
                        await Export(app);

                        var shown = app.Ui.Messages.Single();
                        Assert.Equal(SkMessageDialogStyle.Report, shown.Style);
                        Assert.Contains(string.Format(Resources.EdmExWarnCsvZeroRecords, "Marine Cargo", "Locations"), shown.Message);
                        Assert.Contains("location Florida Homeowners: 6", Datasets(app));
                        Assert.DoesNotContain(Datasets(app), d => d.Contains("Marine Cargo"));
                        Assert.Contains(Resources.ProgressReportError, app.Ui.Progress);
                        // The report arrives after the dialog closes, so the test polls for it.
                        // The body carries the organisation's user email form-encoded, with @ sent
                        // as %40.
                        await UiThread.WaitFor(() => !http.Requests.IsEmpty);
                        Assert.Contains("contactEmail=user%40org.example", http.Requests.Single().Value);
                        // Ending on the summary rather than the complete view is what ends the
                        // second wait in Export.
                        Assert.Same(app.Locator.ExportSummary, app.Locator.Main.CurrentPage);
                    });
                }
                finally
                {
                    TestSetup.Init();
                }
            }
        }

        /// <summary>
        /// Closing the window while an export runs must ask first, mark the close cancelled, start
        /// cancelling, log the cancellation and upload nothing.
        /// </summary>
        [Fact]
        public void CloseWhileExportingAsksAndCancels()
        {
            using (var sql = new SqlStandIn())
            using (var app = new TestApp())
            {
                UiThread.Run(async () =>
                {
                    await ToSummary(app, sql, "SampleEDM", true, "USD", "Europe Commercial", "Florida Homeowners");
                    var processing = app.Locator.ExportProcessing;
                    var closing = new CancelEventArgs();
                    bool isComplete = false, couldCancel = false;
                    // The handler closes the window at a PortfolioStart and first records whether
                    // Cancel was enabled. Closing sets closing.Cancel, so the guard stops any
                    // later PortfolioStart from closing again. ExportComplete still arrives after
                    // the cancel, and that is what ends the wait.
                    Messenger.Default.Register<ExportProgressMessages>(this, m =>
                    {
                        if (m.Action == ExportProgressMessages.Actions.PortfolioStart && !closing.Cancel)
                        {
                            couldCancel = processing.CancelCommand.CanExecute(null);
                            app.Locator.Main.ClosingCommand.Execute(closing);
                        }
                        isComplete |= m.Action == ExportProgressMessages.Actions.ExportComplete;
                    });
                    // Export cannot be used here: it would wait for the complete view or the
                    // summary, while this test waits for ExportComplete.
                    app.Locator.Main.NextPageCommand.Execute(null);
                    await UiThread.WaitFor(() => isComplete);

                    Assert.True(couldCancel);
                    Assert.True(closing.Cancel);
                    Assert.Equal(Resources.QuestionExportingAskClose, app.Ui.Messages.Single().Message);
                    Assert.Contains(Resources.ProgressCancelling, app.Ui.Progress);
                    // Once cancelling has begun, the Cancel command is disabled.
                    Assert.False(processing.CancelCommand.CanExecute(null));
                    // The export log's last line is the cancelled status.
                    Assert.EndsWith(Resources.EdmExStatusExportCancelled, File.ReadAllText(FileConstants.FileExportLog).Trim());
                    Assert.Empty(Datasets(app));
                    // Under Mono a task whose thread was aborted never completes, so the window's
                    // close that follows the cancel on Windows is not reached here.
                });
            }
        }
    }
}
