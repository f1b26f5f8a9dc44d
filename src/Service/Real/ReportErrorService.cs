/*
 * Sends an export error report to a remote endpoint as a form post, in the background.
 * ReportExportLog runs CreateError, which builds the form fields and a summary from the user
 * agent, the caller's summary and the export log file's contents. It then hands them to SendError,
 * which uploads them through the system proxy using default credentials. Errors at each stage are
 * only traced or discarded, so the returned task does not fault because of reporting.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using VelroLor.Edm.Constants;

namespace VelroLor.Edm.Service.Real
{
    internal class ReportErrorService : IReportErrorService
    {
        public Task ReportExportLog(string summary, string hostname, string email)
        {
            return Task.Run(() =>
            {
                try
                {
                    // Any exception escaping CreateError or SendError is discarded here, so the
                    // task still completes.
                    SendError(CreateError(summary, hostname, email));
                }
                catch
                {
                    // ignored
                }
            });
        }

        private static void SendError(NameValueCollection variables)
        {
            try
            {
                string destUrl = AppConstants.ReportUrl;
                using (var client = new WebClient())
                {
                    client.Proxy = WebRequest.GetSystemWebProxy();
                    client.Proxy.Credentials = CredentialCache.DefaultCredentials;
                    // UploadValues posts the collection as form-encoded fields. The response body
                    // is decoded as UTF-8 only so it can be written to the trace.
                    var resp = client.UploadValues(destUrl, variables);
                    Trace.WriteLine(Encoding.UTF8.GetString(resp));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        private static NameValueCollection CreateError(string summary, string hostname, string email)
        {
            var variables = new NameValueCollection
            {
                {"method", "createSupportIncident"},
                {"title", "VelroLor Bridge ETL Error Exporting"},
                {"source", AppConstants.UserAgent},
                {"contactEmail", email},
                {"hostname", hostname},
                {"sendAutoRespond", "true"},
            };

            var builder = new StringBuilder();
            builder.AppendLine(AppConstants.UserAgent);
            builder.AppendLine("--------------------");
            builder.AppendLine(summary);
            builder.AppendLine("--------------------");
            try
            {
                // If the log file cannot be opened or read, its contents are replaced by a
                // resource message and the exception text, so a report is still sent.
                using (var sr = File.OpenText(FileConstants.FileExportLog))
                {
                    builder.Append(sr.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                builder.AppendLine(Properties.Resources.ErrorAppendExportLog);
                builder.AppendLine(ex.Message);
            }

            // Every line break gets an HTML break in front of it, so "a" + NewLine + "b" becomes
            // "a<br/>" + NewLine + "b". This runs after the log is appended, so the log's own
            // lines are converted too.
            builder.Replace(Environment.NewLine, "<br/>" + Environment.NewLine);
            variables.Add("summary", builder.ToString());
            return variables;
        }
    }
}
