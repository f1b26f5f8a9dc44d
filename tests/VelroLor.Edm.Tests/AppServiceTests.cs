/*
 * Runs the app through TestApp on the UI thread with UiThread.Run, and checks first-page
 * navigation, the About dialog, the update check and the error report. The update and report
 * checks use a LocalHttp server that serves fixed bytes for each path and records every request it
 * gets. The tests that point AppConstants.UpdateUrl or ReportUrl at that server call
 * TestSetup.Init in a finally block, so it runs even when an assertion throws.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Properties;
using VelroLor.Edm.Service.Real;
using VelroLor.Edm.Tests.Support;
using VelroLor.Edm.ViewModel.Dialogs;
using Xunit;

namespace VelroLor.Edm.Tests
{
    /// <summary>
    /// Jobs 9 to 12: the wizard's first-page navigation, the About dialog, the update check and the
    /// error report.
    /// </summary>
    public class AppServiceTests
    {
        [Fact]
        public void FirstPageOffersExitAndAbout()
        {
            using (var app = new TestApp())
            {
                UiThread.Run(async () =>
                {
                    await app.Start();
                    var main = app.Locator.Main;
                    // On the first page the back button carries the exit text, and executing
                    // BackPageCommand at the end is expected to close the app.
                    Assert.Equal(Resources.NavButtonExit, main.BackText);
                    Assert.Equal(Resources.NavButtonNext, main.NextText);
                    Assert.Equal(Resources.PageTitleVelroLorAuth, main.PageTitle);

                    main.AboutCommand.Execute(null);
                    Assert.Equal(1, app.Ui.AboutCount);
                    // The dialog's version must equal the assembly version of the assembly holding
                    // MainViewModel, so a version bump needs no change here.
                    Assert.Equal(typeof(ViewModel.MainViewModel).Assembly.GetName().Version.ToString(), app.Locator.AboutDialog.Version);

                    main.BackPageCommand.Execute(null);
                    // Closing can finish after Execute returns, so the test polls IsClosed with
                    // WaitFor instead of asserting at once.
                    await UiThread.WaitFor(() => app.Ui.IsClosed);
                });
            }
        }


        [Fact]
        public void UpdateIsAskedForDownloadedAndChecked()
        {
            using (var http = new LocalHttp())
            {
                var setup = Encoding.ASCII.GetBytes("not the published installer");
                http.Responses["/setup.exe"] = setup;
                try
                {
                    // declined: the start goes on loading
                    http.Responses["/manifest.txt"] = Encoding.ASCII.GetBytes($"99.0.0.0\n{http.Url}setup.exe\n{Md5(setup)}\n");
                    using (var app = new TestApp())
                    {
                        // UpdateUrl is set after the TestApp is built and before Start runs the
                        // update check.
                        AppConstants.UpdateUrl = http.Url + "manifest.txt";
                        // A Negative answer declines the update, so exactly one message is
                        // expected, the update prompt, and no request for the installer may be
                        // recorded.
                        app.Ui.Result = SkMessageDialogResult.Negative;
                        UiThread.Run(async () =>
                        {
                            await app.Start();
                            Assert.Equal(Resources.TitleUpdateAvailable, app.Ui.Messages.Single().Title);
                            Assert.DoesNotContain(http.Requests, r => r.Key == "/setup.exe");
                        });
                    }

                    // accepted, with a checksum that doesn't match: downloaded, not launched, not loaded
                    http.Responses["/manifest.txt"] = Encoding.ASCII.GetBytes($"99.0.0.0\n{http.Url}setup.exe\n{Md5(new byte[1])}\n");
                    // Here the manifest carries the MD5 of one zero byte, which differs from the
                    // hash of the served installer bytes, so the downloaded file fails its check.
                    using (var app = new TestApp())
                    {
                        AppConstants.UpdateUrl = http.Url + "manifest.txt";
                        UiThread.Run(async () =>
                        {
                            // LoadedCommand is fired, not awaited. The test waits for the
                            // installer request and then a fixed 1.5 seconds for the checksum
                            // handling.
                            app.Locator.Main.LoadedCommand.Execute(null);
                            await UiThread.WaitFor(() => http.Requests.Any(r => r.Key == "/setup.exe"));
                            await System.Threading.Tasks.Task.Delay(1500);
                            // The progress text stays on the updating message, AppConfig stays
                            // null and the app stays open, so a bad checksum stops both the launch
                            // and the normal loading.
                            Assert.Equal(Resources.ProgressUpdating, app.Ui.Progress.Last());
                            Assert.Null(app.AppData.AppConfig);
                            Assert.False(app.Ui.IsClosed);
                        });
                    }
                }
                finally
                {
                    TestSetup.Init();
                }
            }
        }

        /// <summary>
        /// Lowercase hex, two characters per byte, which gives the 32-character form used in the
        /// manifest lines.
        /// </summary>
        private static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create()) return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
        }

        [Fact]
        public void ErrorReportSendsTheSummaryAndTheExportLog()
        {
            // The TestApp is created and disposed around the test but never referenced; the
            // service is built directly.
            using (new TestApp())
            using (var http = new LocalHttp())
            {
                AppConstants.ReportUrl = http.Url + "report";
                try
                {
                    Directory.CreateDirectory(FileConstants.FolderLastExport);
                    File.WriteAllText(FileConstants.FileExportLog, "[ERROR] the import failed\n");

                    // Wait blocks until the send completes, so the single recorded request is
                    // there before the form is parsed.
                    new ReportErrorService().ReportExportLog("two portfolios failed", "https://org.example", "user@org.example").Wait();

                    var form = http.Requests.Single().Value;
                    // Takes the form field starting with "summary=", drops those 8 characters and
                    // URL-decodes the rest. The summary holds the given text followed by <br/>,
                    // then the export log contents.
                    var summary = WebUtility.UrlDecode(form.Split('&').Single(p => p.StartsWith("summary=")).Substring(8));
                    Assert.Contains("two portfolios failed<br/>", summary);
                    Assert.Contains("[ERROR] the import failed", summary);
                    // The raw form is checked here, so the @ appears percent-encoded as %40.
                    Assert.Contains("contactEmail=user%40org.example", form);
                    // FolderApp must lie under the temp folder's VelroLorEdmTests\config, where
                    // the export log above was written.
                    Assert.Contains(Path.Combine(Path.GetTempPath(), "VelroLorEdmTests", "config"), FileConstants.FolderApp);
                }
                finally
                {
                    TestSetup.Init();
                }
            }
        }
    }
}
