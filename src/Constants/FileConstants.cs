/*
 * Builds every path the program reads or writes, once, when the class is first used. Per-user
 * files go under the roaming application data folder in VelroLor\Edm. EDM version files sit in an
 * EdmVersion folder beside the executable. Static fields initialise in declaration order, so a
 * field built from another one must stay below it.
 */
using System;
using System.IO;

namespace VelroLor.Edm.Constants
{
    /// <summary>
    /// Where the program's files live: the user's files under the application data folder, the EDM
    /// version files beside the program.
    /// </summary>
    public static class FileConstants
    {
        public static readonly string FolderApp = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VelroLor", "Edm");
        /// <summary>
        /// BaseDirectory is the program's own folder, so these files ship with the program and are
        /// shared by every user.
        /// </summary>
        public static readonly string FolderEdmVersion = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EdmVersion");
        public static readonly string FolderLastExport = Path.Combine(FolderApp, "LastExport");

        public static readonly string FileAppConfig = Path.Combine(FolderApp, "AppConfig.xml");
        public static readonly string FileExportConfig = Path.Combine(FolderApp, "ExportConfig.xml");
        public static readonly string FileEdmConfig = Path.Combine(FolderEdmVersion, "EdmVersionConfig.xml");
        public static readonly string FileCedeCurrencyScript = Path.Combine(FolderEdmVersion, "CEDE", "CreateCurrency.sql");
        public static readonly string FileExportLog = Path.Combine(FolderLastExport, "Export.log");

        /// <summary>
        /// These override files live with the user's settings; the class only fixes their paths.
        /// </summary>
        public static readonly string OverrideImportConfig = Path.Combine(FolderApp, "OverrideImportConfig.xml");
        public static readonly string OverrideUploadZip = Path.Combine(FolderApp, "OverrideUpload.zip");
    }
}
