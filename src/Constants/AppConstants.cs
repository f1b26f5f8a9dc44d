using System.Reflection;

namespace VelroLor.Edm.Constants
{
    /// <summary>
    /// Application-wide values: the version, the user agent sent to the services, and the outside
    /// addresses.
    /// </summary>
    public static class AppConstants
    {
        public static readonly string AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        public static readonly string UserAgent = "VelroLorBridgeEtl/" + AppVersion;
        public const string HelpUrl = "https://support.example/velrolor-bridge/help";
        /// <summary>
        /// The update manifest and the support desk's error report address; settings, so that a run
        /// can point them at a server of its own.
        /// </summary>
        public static string UpdateUrl { get; set; } = "https://support.example/velrolor-bridge/update/manifest.txt";
        public static string ReportUrl { get; set; } = "https://support.example/components/ajaxproxy/fogbugz.cfc";
        /// <summary>
        /// The fewest columns an organisation must allow for the export's datasets.
        /// </summary>
        public const long MinimumColumns = 100;
    }
}
