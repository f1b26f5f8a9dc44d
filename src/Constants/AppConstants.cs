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
        public const string UpdateUrl = "https://support.example/velrolor-bridge/update/manifest.txt";
        /// <summary>
        /// The fewest columns an organisation must allow for the export's datasets.
        /// </summary>
        public const long MinimumColumns = 100;
    }
}
