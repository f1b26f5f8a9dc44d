using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Message;
using VelroLor.Edm.Model.Config;
using System.Net;
using System.Security.Cryptography;
using System.Diagnostics;

namespace VelroLor.Edm.Service.Real
{
    class UpdateService : IUpdateService
    {

        private UpdateManifest manifest;

        public Task<bool> UpdateAvailable()
        {

            return Task.Run(() =>
            {
                // Any failure, such as a network error or version text that does not parse, is
                // swallowed and reported as no update.
                try
                {

                    //Check to see if the client is up-to-date
                    //All of this is to work with a proxy

                    //This gets us the default proxy settings
                    HttpWebRequest request = WebRequest.CreateHttp(AppConstants.UpdateUrl);
                    // Uses the system proxy with the logged-on user's default credentials, so the
                    // check also works behind an authenticating proxy.
                    request.Proxy = WebRequest.GetSystemWebProxy();
                    request.Proxy.Credentials = CredentialCache.DefaultCredentials;

                    //Fill the response object
                    var response = (HttpWebResponse)request.GetResponse();

                    // Any other status reports no update, and the manifest field keeps whatever
                    // the previous call stored.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        //Read the manifest
                        this.manifest = UpdateManifest.ParseManifest(response.GetResponseStream());
                    }
                    else
                    {
                        //Somehow the update address blew up, moving on
                        return false;
                    }

                    // A manifest missing any of its three lines parses as null and counts as no
                    // update.
                    if (this.manifest != null && this.manifest.IsUpgrade())
                    {
                        return true;
                    }
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch
                {
                    //We really don't care if this fails.
                }

                return false;
            });
        }

        /// <summary>
        /// Uses the manifest stored by the last UpdateAvailable call, so that call must have
        /// returned true first.
        /// </summary>
        public Task PerformUpdate()
        {

            return Task.Run(() =>
            {

                //Get a temp name for the downloaded file
                var tempPath = Path.GetTempPath() + Guid.NewGuid() + ".exe";

                //I shouldn't need this...  But I recall I had issues...
                var uiPresentation = ServiceLocator.Current.GetInstance<IUiNotificationService>();

                //Download the file
                DownloadFile(this.manifest.Url, tempPath);

                // The download is launched only when its MD5 digest matches the manifest checksum.
                bool passedChecksum = false;

                //Verify the checksum
                using (var md5 = MD5.Create())
                {
                    // BitConverter gives hex pairs separated by dashes. With the dashes removed,
                    // the 16-byte hash becomes 32 hex characters, compared ignoring case.
                    using (var stream = new FileStream(tempPath, FileMode.Open))
                    {
                        //Compare the hashes (case insensitive)
                        passedChecksum = string.Equals(BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty), this.manifest.CheckSum, StringComparison.OrdinalIgnoreCase);
                    }
                }

                // On a mismatch the downloaded file stays in the temp folder and the task
                // completes without error.
                if (passedChecksum)
                {
                    CloseAndLaunch(tempPath);
                }

            });

        }

        /// <summary>
        /// The new executable is started before the close message is sent, so this app is still
        /// running when the new process begins.
        /// </summary>
        private void CloseAndLaunch(string tempPath)
        {
            //Run the temp file
            Process.Start(tempPath);

            //Shutdown the app
            Messenger.Default.Send(new UiNotificationMessages(UiNotificationMessages.Actions.Close));
        }

        private void DownloadFile(string url, string tempPath)
        {
            // Uses the same proxy and credentials as the update check, so the download goes
            // through the same proxy.
            var webClient = new WebClient();

            //Get the proxy object
            webClient.Proxy = WebRequest.GetSystemWebProxy();

            //Get the user credentails, since this might be a proxy
            webClient.Proxy.Credentials = CredentialCache.DefaultCredentials;

            webClient.DownloadFile(url, tempPath);
        }
    }

    internal class UpdateManifest
    {

        private readonly string checkSum;
        private readonly string downloadUrl;
        private readonly string version;

        private UpdateManifest(string version, string downloadUrl, string checkSum)
        {
            this.version = version;
            this.downloadUrl = downloadUrl;
            this.checkSum = checkSum;
        }

        public string Version
        {
            get { return this.version; }
        }

        public string Url
        {
            get { return this.downloadUrl; }
        }

        public string CheckSum
        {
            get { return this.checkSum; }
        }

        public bool IsUpgrade()
        {
            //Get the current version
            Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;

            //Get the version of the one that is there
            var onServerVersion = new System.Version(this.version);

            return currentVersion.CompareTo(onServerVersion) < 0;

        }

        /// <summary>
        /// Format: the first line is the version, the second the download URL, the third the
        /// checksum. Any further lines are ignored.
        /// </summary>
        public static UpdateManifest ParseManifest(Stream responseStream)
        {
            // Disposing the reader also closes the response stream.
            using (var stream = new StreamReader(responseStream))
            {
                //Read the stream
                string version = stream.ReadLine();
                string url = stream.ReadLine();
                string checkSum = stream.ReadLine();

                //Note, I don't test the checksum, it'll get injected later

                //Make sure the file is valid.
                if (version != null && url != null && checkSum != null)
                {
                    // Built only when all three lines exist. An empty line still counts as
                    // present.
                    return new UpdateManifest(version, url, checkSum);
                }
            }

            return null;
        }

    }

}
