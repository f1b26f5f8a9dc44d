/*
 * Fetches the organization's license limits and features, plus the user's email, through
 * VelroLorDataManager on a worker thread. The license is XML carried in the organization
 * information. IsFeatureValid decides whether a matched addon or feature node counts as active.
 * ShowMessage receives the data manager's messages and writes them to the trace, tagged with level
 * and time.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using VelroLor.DataManager.Lib;
using VelroLor.DataManager.Lib.Config;
using VelroLor.DataManager.Lib.Message;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Model.Config;

namespace VelroLor.Edm.Service.Real
{
    public class VelroLorService : IVelroLorService
    {
        public Task<VelroLorOrgModel> GetOrganizationInformation(IAuthConfig skAuthConfig, CancellationToken cancellationToken)
        {
            var task = Task.Factory.StartNew(() =>
            {
                // Abort is registered from inside the lambda, so cancelling aborts the thread
                // doing the network calls.
                using (cancellationToken.Register(Thread.CurrentThread.Abort))
                {
                    using (var mgr = new VelroLorDataManager(ShowMessage))
                    {
                        mgr.UserAgent = AppConstants.UserAgent;
                        mgr.Init(skAuthConfig);
                        var info = mgr.GetOrganizationInformation();
                        var licenseXml = Convert.ToString(info["license"]);
                        var document = new XmlDocument();
                        document.LoadXml(licenseXml);
                        var hasPel = false;
                        // Reinsurance needs both its own feature and the Policy Exposed Limit
                        // addon. Object initializer assignments run in order, so hasPel is set
                        // before IsReinsuranceEnabled reads it.
                        var model = new VelroLorOrgModel
                        {
                            MaxColumns = Convert.ToInt64(info["maxColumns"]),
                            MaxRows = Convert.ToInt64(info["maxImportRows"]),
                            IsPelEnabled =
                                (hasPel =
                                    IsFeatureValid(document.SelectSingleNode("//addon[@name='Policy Exposed Limit' and @enabled='1']"))),
                            IsBridgeEnabled =
                                IsFeatureValid(
                                    document.SelectSingleNode("//feature[@name='velrolor-bridge' and @enabled='1']")),
                            IsReinsuranceEnabled =
                                IsFeatureValid(
                                    document.SelectSingleNode("//feature[@name='velrolor-bridge-reinsurance' and @enabled='1']")) &&
                                hasPel,
                        };
                        // A failure reading user information does not fail the whole call; a fixed
                        // placeholder email is stored instead.
                        try
                        {
                            var user = mgr.GetUserInformation();
                            model.UserEmail = user["email"] as string;
                        }
                        catch (Exception)
                        {
                            model.UserEmail = "fallback.user@mail.example";
                        }
                        return model;
                    }
                }
            }, cancellationToken);
            return task;
        }

        /// <summary>
        /// A node is valid when it exists and has a missing or blank end_date, or an end_date that,
        /// parsed exactly as MM-dd-yyyy, is later than the current local time. Any parse error
        /// counts as not valid.
        /// </summary>
        private bool IsFeatureValid(XmlNode node)
        {
            if (node == null)
                return false;
            try
            {
                var date = node.Attributes["end_date"] == null ? null : node.Attributes["end_date"].Value;
                if (string.IsNullOrWhiteSpace(date))
                    return true;
                return DateTime.ParseExact(date, "MM-dd-yyyy", null) > DateTime.Now;
            }
            catch
            {
                return false;
            }
        }

        private void ShowMessage(MessageLevel level, string message)
        {
            var builder = new StringBuilder(message);
            // Prefixes the message with the upper-cased level name and the current local time
            // inside square brackets.
            builder.Insert(0, string.Format("[{0} {1}] ", level.ToString().ToUpper(), DateTime.Now));
            Trace.WriteLine(builder.ToString());
        }
    }
}
