/*
 * Exports chosen portfolios from a SQL Server database to CSV files, writes an XML import config
 * for them, zips the CSVs and hands the zip to a data manager client for upload and import. Export
 * starts a long-running task that opens one connection, switches to the configured database and
 * runs an ExporterPortfolio for each portfolio in turn. Each ExporterPortfolio drives up to three
 * ExportCsvFile subclasses (policy, location, reinsurance), each streaming a SQL query's rows into
 * a CSV, and then picks its import config from which of those exports succeeded. Progress goes out
 * through the default messenger, and every step is logged through a static log file that DoExport
 * opens and closes around the whole run. Portfolio failures are collected as messages and merged
 * into AllExportMessages rather than ending the run.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Xsl;
using System.IO.Compression;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Text.RegularExpressions;
using VelroLor.DataManager.Lib;
using VelroLor.DataManager.Lib.Helpers;
using VelroLor.DataManager.Lib.Message;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Helpers;
using VelroLor.Edm.Message;
using VelroLor.Edm.Model.Config;
using VelroLor.Edm.Properties;
using GalaSoft.MvvmLight.Messaging;
using CommonServiceLocator;

namespace VelroLor.Edm.Service.Real
{
    /// <summary>
    /// Holds the config and the message list of the current run in instance fields that each Export
    /// call replaces, while the log writer below is static and shared.
    /// </summary>
    class ExportService : IExportService
    {
        /// <summary>
        /// Applied as CommandTimeout, which SqlCommand counts in seconds, to each CSV query; 43200
        /// seconds is twelve hours.
        /// </summary>
        public const int TIMEOUT_COMMAND = 43200;
        /// <summary>
        /// Compared with the location row count in GenerateImportConfig; above it the thematic
        /// layers are dropped and CountryFips is typed as String. For example 3,500,001 rows
        /// trigger this and 3,500,000 do not.
        /// </summary>
        public const int THRESHOLD_LARGE_DATASET = 3500000;
        /// <summary>
        /// Exact column names the SQL output must use for TranslateSpecialConditions to rewrite
        /// them; List.IndexOf compares strings by ordinal equality, so case matters.
        /// </summary>
        protected const string COLUMN_SPECIAL_CONDITIONS = "Velrolor_Special_Conditions";
        protected const string COLUMN_SPECIAL_CONDITIONS_COUNT = "Velrolor_Special_Conditions_Count";

        #region Properties

        // Runtime constructor defined properties
        private ExportConfigModel _exportConfig;
        /// <summary>
        /// Created fresh at the start of each Export call and filled by merging every portfolio's
        /// messages; the task returns it.
        /// </summary>
        public ExportMessages AllExportMessages { get; private set; }

        #endregion

        #region Exporter Classes

        /// <summary>
        /// Runs the export of one portfolio end to end over a connection it doesn't own: CSVs,
        /// import config, zip, upload and import. The CSV exporters, the chosen import config path
        /// and the upload id are kept in properties because later steps read what earlier ones
        /// left.
        /// </summary>
        class ExporterPortfolio
        {
            #region Constructors

            /// <summary>
            /// The folder name is fixed here, before any export, because every CSV and config path
            /// is built under it.
            /// </summary>
            public ExporterPortfolio(ExportConfigModel exportConfig, PortfolioItemModel portfolio, SqlConnection connection)
            {
                ExportConfig = exportConfig;
                Portfolio = portfolio;
                Connection = connection;
                // Messages of this portfolio alone, given the shared LogMessage callback; DoExport
                // merges them after Export returns.
                PortfolioExportMessages = new ExportMessages(ExportService.LogMessage);
                GeneratePortfolioFoldername();
            }

            #endregion

            #region Properties

            public PortfolioItemModel Portfolio { get; private set; }
            public ExportConfigModel ExportConfig { get; private set; }
            public SqlConnection Connection { get; private set; }
            public string PortfolioFoldername { get; private set; }
            public ExportMessages PortfolioExportMessages { get; private set; }
            /// <summary>
            /// Policy, Location and Reinsurance each stay null when their export was skipped or
            /// failed; GenerateImportConfig, ZipFiles and ImportPortfolio choose their path from
            /// which of them are null.
            /// </summary>
            private ExportCsvFilePolicy Policy { get; set; }
            private ExportCsvFileLocation Location { get; set; }
            private ExportCsvFileReinsurance Reinsurance { get; set; }
            /// <summary>
            /// Set by GenerateImportConfig to one of three generated files and read by
            /// ImportPortfolio.
            /// </summary>
            private string ImportConfigPath { get; set; }
            /// <summary>
            /// Set once Upload returns and cleared by CancelUpload, so a cancel can reach an upload
            /// still being waited on.
            /// </summary>
            private string UploadId { get; set; }
            /// <summary>
            /// Kept in a property rather than a local so CancelUpload can cancel and log out of the
            /// client in use.
            /// </summary>
            private VelroLorDataManager skdm { get; set; }

            #endregion

            #region Functions

            /// <summary>
            /// Order matters: Policy runs first and must succeed for Reinsurance to run, Location
            /// always runs, and the config, upload and import steps read the results of all three.
            /// A policy or reinsurance failure only adds a warning and nulls that exporter. A
            /// location, config, upload or import failure reaches the outer catch, which records an
            /// error and skips the remaining steps, including the folder cleanup.
            /// </summary>
            public void Export()
            {
                // Progress messages carry the portfolio name and a zero count; only the row-count
                // actions carry a real number.
                Messenger.Default.Send(new ExportProgressMessages(ExportProgressMessages.Actions.PortfolioStart, Portfolio.PortfolioName, 0));

                // The timing scope wraps the whole portfolio, so the logged duration includes
                // upload and import.
                using (new MessageTimeTaken(ExportService.LogMessage, String.Format(Resources.EdmExStatusExportingPortfolio, Portfolio.PortfolioName), MessageLevel.Info))
                {
                    try
                    {
                        // Reset for each call; it stays false when policy export is disabled, so
                        // Location then never extracts special conditions either.
                        isExtractSC = false;
                        if (ExportConfig.VelroLorAuthItem.Organization.IsPelEnabled)
                        {
                            try
                            {
                                // For "EDM" the database is asked whether the portfolio has any
                                // special conditions; every other model name always extracts them.
                                if (ExportConfig.EdmExport.EdmDatabase.ModelName.Equals("EDM"))
                                {
                                    isExtractSC = ShouldExtractSC();
                                }
                                else
                                {
                                    isExtractSC = true;
                                }
                                Policy = new ExportCsvFilePolicy(this, ExportConfig.EdmExport.EdmDatabase.EdmVersionConfig.FullPathSqlPolicy, isExtractSC, ExportConfig.EdmExport.EdmDatabase.ModelName);
                                Policy.Export();
                            }
                            catch (Exception ex)
                            {
                                // The warning keeps the portfolio going as a location-only
                                // dataset: with Policy null, GenerateImportConfig builds the
                                // dataset config and ImportPortfolio calls DatasetCreate.
                                String message = String.Format(Resources.EdmExWarnPolicyExport,
                                    ExportConfig.EdmExport.EdmDatabase.EdmName,
                                    Portfolio.PortfolioName,
                                    ex.Message);
                                PortfolioExportMessages.Add(MessageLevel.Warn, message);

                                Policy = null;
                            }
                        }

                        // Location reuses the isExtractSC flag and model name chosen for Policy.
                        // It has no try of its own, so a failed location export, including one
                        // with zero rows, ends this portfolio in the outer catch.
                        Location = new ExportCsvFileLocation(this, ExportConfig.EdmExport.EdmDatabase.EdmVersionConfig.FullPathSqlLocation, isExtractSC, ExportConfig.EdmExport.EdmDatabase.ModelName);
                        Location.Export();

                        // Reset before the check so a skipped reinsurance export reads as null
                        // later, which selects the config without reinsurance.
                        Reinsurance = null;
                        if (ExportConfig.VelroLorAuthItem.Organization.IsPelEnabled && Policy != null && ExportConfig.VelroLorAuthItem.Organization.IsReinsuranceEnabled)
                        {
                            try
                            {
                                // Reached only when both organisation flags are on and the policy
                                // export succeeded.
                                Reinsurance = new ExportCsvFileReinsurance(this, ExportConfig.EdmExport.EdmDatabase.EdmVersionConfig.FullPathSqlReinsurance, ExportConfig.EdmExport.EdmDatabase.ModelName);
                                Reinsurance.Export();
                            }
                            catch (Exception ex)
                            {
                                String message = String.Format(Resources.EdmExWarnReinsuranceExport,
                                    ExportConfig.EdmExport.EdmDatabase.EdmName,
                                    Portfolio.PortfolioName,
                                    ex.Message);
                                PortfolioExportMessages.Add(MessageLevel.Warn, message);

                                Reinsurance = null;
                            }
                        }

                        // Needs Location.CountRows and the final null state of Policy and
                        // Reinsurance, so it must follow all three exports.
                        GenerateImportConfig();

                        UploadAndImportPortfolio();

                        // Delete all the portfolio files in the export directory
                        if (!ServiceLocator.Current.GetInstance<ApplicationDataModel>().AppConfig.IsSaveExport)
                        {
                            // Only reached when upload and import succeeded, so the files of a
                            // failed portfolio stay on disk until SetupNewExport clears the folder
                            // on the next run.
                            FileUtils.DeleteDirectory(PortfolioFoldername, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches every failure not handled above and records it at Error level;
                        // DoExport then moves on to the next portfolio.
                        String message = String.Format(Resources.EdmExErrorPortfolioExport,
                            ExportConfig.EdmExport.EdmDatabase.EdmName,
                            Portfolio.PortfolioName,
                            ex.Message);
                        PortfolioExportMessages.Add(MessageLevel.Error, message);
                    }
                    finally
                    {
                        // Sent even after a failure, so listeners see a completion for each
                        // started portfolio.
                        Messenger.Default.Send(new ExportProgressMessages(ExportProgressMessages.Actions.PortfolioComplete, Portfolio.PortfolioName, 0));
                    }
                }
            }


            /// <summary>
            /// Decided by Export and read by GenerateImportConfig to append the special-condition
            /// columns to the location and policy datasets.
            /// </summary>
            public Boolean isExtractSC;

            /// <summary>
            /// Reads the scalar query from the configured SQL file and returns true only when it
            /// gives a positive count; the skip setting returns false before any query runs. A null
            /// or non-int scalar makes the cast throw, which Export's inner catch turns into a
            /// policy warning with Policy left null.
            /// </summary>
            private bool ShouldExtractSC()
            {
                var appConfig = ServiceLocator.Current.GetInstance<ApplicationDataModel>().AppConfig;

                if (appConfig.IsSkipSpecialConditions)
                {
                    return false;
                }

                using (var command = new SqlCommand(
                    File.ReadAllText(ExportConfig.EdmExport.EdmDatabase.EdmVersionConfig.FullPathSqlMaxNumberOfSc),
                    Connection))
                {
                    command.Parameters.AddWithValue("@PortfolioId", Portfolio.PortfolioId);

                    int result = (int)command.ExecuteScalar();
                    if (result > 0)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Replaces each character the file system forbids in names with an underscore, so
            /// "A/B:C" becomes "A_B_C". Names that differ only in such characters therefore share
            /// one folder under the last-export folder.
            /// </summary>
            private void GeneratePortfolioFoldername()
            {
                var builder = new StringBuilder(Portfolio.PortfolioName);
                foreach (var c in Path.GetInvalidFileNameChars())
                {
                    builder.Replace(c, '_');
                }

                PortfolioFoldername = Path.Combine(
                    FileConstants.FolderLastExport,
                    builder.ToString());
            }

            /// <summary>
            /// Loads the template config, fills in names, descriptions, dates and currency
            /// placeholders, then saves it as the full insurance config. Which file becomes
            /// ImportConfigPath depends on what exported: no Policy gives a dataset config made by
            /// XSLT, Policy without Reinsurance gives an XSLT-derived insurance config, and with
            /// all three the saved file is used as it is.
            /// </summary>
            private void GenerateImportConfig()
            {
                Messenger.Default.Send(new ExportProgressMessages(ExportProgressMessages.Actions.ImportConfigStart, Portfolio.PortfolioName, 0));

                using (new MessageTimeTaken(ExportService.LogMessage, String.Format(Resources.EdmExStatusImportConfig, Portfolio.PortfolioName), MessageLevel.Info))
                {
                    string templateConfigPath = ExportConfig.EdmExport.EdmDatabase.EdmVersionConfig.FullPathImportConfig;
                    string insuranceImportConfigPath = Path.Combine(PortfolioFoldername, "ImportInsuranceConfig.xml");
                    string insuranceImportConfigPathWithoutReinsurance = Path.Combine(PortfolioFoldername, "ImportInsuranceWithoutReinsuranceConfig.xml");
                    string datasetImportConfigPath = Path.Combine(PortfolioFoldername, "ImportDatasetConfig.xml");

                    FileUtils.CreateDirectory(insuranceImportConfigPath);

                    XmlDocument importConfig = new XmlDocument();
                    importConfig.Load(templateConfigPath);
                    // SelectSingleNode returns null for a missing element and the assignment then
                    // throws, so the template must contain every path used here.
                    importConfig.SelectSingleNode("//locationDataset/name").InnerText = String.Format("{0}", Portfolio.PortfolioName);

                    // Built once and shared by the location, policy and reinsurance descriptions;
                    // with conversion on, it names the target currency and the rate date.
                    var currencyMessage = (ExportConfig.EdmExport.CurrencyModel.IsEdmConversion) ? String.Format(
                        "Currency converted to {0} based on rates from {1}",
                        ExportConfig.EdmExport.CurrencyModel.CountryCurrencyName,
                        ExportConfig.EdmExport.CurrencyModel.ConversionDate) : "No currency conversion was used";

                    // Models other than "EDM" get the "CEDE" wording; the same choice repeats for
                    // the policy and reinsurance datasets.
                    importConfig.SelectSingleNode("//locationDataset/description").InnerText =
                        (ExportConfig.EdmExport.EdmDatabase.ModelName.Equals("EDM")) ?
                        String.Format("EDM Locations\nEDM: {0}\nPortfolio: {1}\n" + currencyMessage, ExportConfig.EdmExport.EdmDatabase.EdmName, Portfolio.PortfolioName) :
                        String.Format("CEDE Locations\nCEDE: {0}\nPortfolio: {1}\n" + currencyMessage, ExportConfig.EdmExport.EdmDatabase.EdmName, Portfolio.PortfolioName);

                    // Uses the row count of the location CSV just written.
                    if (Location.CountRows > THRESHOLD_LARGE_DATASET)
                    {
                        RemoveXmlNodes(importConfig, "//locationDataset//pointThematicLayer");
                        RemoveXmlNodes(importConfig, "//locationDataset//thematicLayer");
                        // Only the first CountryFips column type found is changed, since
                        // SelectSingleNode returns a single node.
                        importConfig.SelectSingleNode("//locationColumn/type[text()='CountryFips']").InnerText = "String";
                    }

                    importConfig.SelectSingleNode("//policyDataset/name").InnerText = String.Format("Policy: {0}", Portfolio.PortfolioName);
                    importConfig.SelectSingleNode("//policyDataset/description").InnerText =
                        (ExportConfig.EdmExport.EdmDatabase.ModelName.Equals("EDM")) ?
                        String.Format("EDM Policy\nEDM: {0}\nPortfolio: {1}\n" + currencyMessage, ExportConfig.EdmExport.EdmDatabase.EdmName, Portfolio.PortfolioName) :
                        String.Format("CEDE Policy\nCEDE: {0}\nPortfolio: {1}\n" + currencyMessage, ExportConfig.EdmExport.EdmDatabase.EdmName, Portfolio.PortfolioName);

                    // Filled even when no reinsurance was exported, because this full file is also
                    // the input of the XSLT steps below.
                    importConfig.SelectSingleNode("//reinsuranceDataset/name").InnerText = String.Format("Reinsurance: {0}", Portfolio.PortfolioName);
                    importConfig.SelectSingleNode("//reinsuranceDataset/description").InnerText = 
                        (ExportConfig.EdmExport.EdmDatabase.ModelName.Equals("EDM")) ?
                        String.Format("EDM Reinsurance\nEDM: {0}\nPortfolio: {1}\n" + currencyMessage, ExportConfig.EdmExport.EdmDatabase.EdmName, Portfolio.PortfolioName) :
                        String.Format("CEDE Reinsurance\nCEDE: {0}\nPortfolio: {1}\n" + currencyMessage, ExportConfig.EdmExport.EdmDatabase.EdmName, Portfolio.PortfolioName);

                    // UTC time, as the literal 'Z' of the format says.
                    String dateTimeNow = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    // All three datasets share the one timestamp taken above.
                    importConfig.SelectSingleNode("//locationDataset/preparedDate").InnerText = dateTimeNow;
                    importConfig.SelectSingleNode("//policyDataset/preparedDate").InnerText = dateTimeNow;
                    importConfig.SelectSingleNode("//reinsuranceDataset/preparedDate").InnerText = dateTimeNow;

                    // Every currency placeholder in format and parseFormat elements is replaced
                    // with the export currency.
                    foreach (XmlNode node in importConfig.SelectNodes("//format[text()='REPLACE_CURRENCY']"))
                    {
                        node.InnerText = ExportConfig.EdmExport.Currency;
                    }

                    foreach (XmlNode node in importConfig.SelectNodes("//parseFormat[text()='REPLACE_CURRENCY']"))
                    {
                        node.InnerText = ExportConfig.EdmExport.Currency;
                    }

                    // The fragments are appended at the end of each dataset element, after its
                    // existing columns.
                    if (this.isExtractSC)
                    {
                        var locationDataset = importConfig.SelectSingleNode("//locationDataset");
                        AppendXmlFragment(locationDataset,
                            "<locationColumn><name>velrolor_special_conditions</name><label>VelroLor Special Conditions</label><type>SpecialConditions</type></locationColumn>");
                        AppendXmlFragment(locationDataset,
                            "<locationColumn><name>velrolor_special_conditions_count</name><label>VelroLor Special Conditions Count</label><type>Integer</type></locationColumn>");
                        var policyDataset = importConfig.SelectSingleNode("//policyDataset");
                        AppendXmlFragment(policyDataset,
                            "<policyColumn><name>velrolor_special_conditions</name><label>VelroLor Special Conditions</label><type>SpecialConditions</type></policyColumn>");
                        AppendXmlFragment(policyDataset,
                            "<policyColumn><name>velrolor_special_conditions_count</name><label>VelroLor Special Conditions Count</label><type>Integer</type></policyColumn>");
                    }

                    // Saved before branching because both XSLT transforms read this file as their
                    // input.
                    importConfig.Save(insuranceImportConfigPath);

                    if (Policy == null)
                    {
                        GenerateDatasetImportConfig(insuranceImportConfigPath, datasetImportConfigPath);

                        ImportConfigPath = datasetImportConfigPath;
                    }
                    else if (Reinsurance == null)
                    {
                        GenerateInsuranceImportConfig(insuranceImportConfigPath, insuranceImportConfigPathWithoutReinsurance);

                        ImportConfigPath = insuranceImportConfigPathWithoutReinsurance;
                    }
                    else
                    {
                        ImportConfigPath = insuranceImportConfigPath;
                    }
                }

                Messenger.Default.Send(new ExportProgressMessages(ExportProgressMessages.Actions.ImportConfigComplete, Portfolio.PortfolioName, 0));
            }

            /// <summary>
            /// Walks the matches from last to first and detaches each from its own parent, so
            /// matches nested at any depth under parent are removed, not only direct children.
            /// </summary>
            private void RemoveXmlNodes(XmlNode parent, string xpath)
            {
                XmlNodeList nodes = parent.SelectNodes(xpath);
                for (int i = nodes.Count - 1; i >= 0; --i)
                {
                    nodes[i].ParentNode.RemoveChild(nodes[i]);
                }
            }

            /// <summary>
            /// Parses the markup in the context of parent's document; appending a fragment moves
            /// its child nodes into parent and leaves the fragment empty.
            /// </summary>
            private void AppendXmlFragment(XmlNode parent, string frag)
            {
                XmlDocumentFragment fragment = parent.OwnerDocument.CreateDocumentFragment();
                fragment.InnerXml = frag;

                parent.AppendChild(fragment);
            }

            /// <summary>
            /// Embedded resource names carry a namespace prefix, so the first name containing the
            /// stylesheet's file name is taken. The compiled transform reads the saved insurance
            /// config and writes the dataset config to its own path.
            /// </summary>
            private static void GenerateDatasetImportConfig(string insuranceImportConfigPath, string datasetImportConfigPath)
            {
                string[] resourceList = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                string resourceName = "";
                foreach (string resource in resourceList)
                {
                    if (resource.Contains("TransformUploadInsuranceToDataset.xslt"))
                    {
                        resourceName = resource;
                        break;
                    }
                }

                using (var importConfigStylesheetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                using (var importConfigStylesheetReader = XmlReader.Create(importConfigStylesheetStream))
                {
                    var importConfigTransform = new XslCompiledTransform();
                    importConfigTransform.Load(importConfigStylesheetReader);
                    importConfigTransform.Transform(insuranceImportConfigPath, datasetImportConfigPath);
                }
            }

            /// <summary>
            /// Same lookup and transform as GenerateDatasetImportConfig with the other stylesheet,
            /// producing the config used when Policy exported but Reinsurance is null.
            /// </summary>
            private static void GenerateInsuranceImportConfig(string insuranceImportConfigPath, string insuranceImportConfigPathWithoutReinsurance)
            {
                string[] resourceList = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                string resourceName = "";
                foreach(string resource in resourceList)
                {
                    if(resource.Contains("TransformUploadInsuranceToInsuranceWithoutReinsurance.xslt"))
                    {
                        resourceName = resource;
                        break;
                    }
                }

                using (var importConfigStylesheetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                using (var importConfigStylesheetReader = XmlReader.Create(importConfigStylesheetStream))
                {
                    var importConfigTransform = new XslCompiledTransform();
                    importConfigTransform.Load(importConfigStylesheetReader);
                    importConfigTransform.Transform(insuranceImportConfigPath, insuranceImportConfigPathWithoutReinsurance);
                }
            }

            /// <summary>
            /// Zips once and passes the same one-element path array to both upload and import. The
            /// client is initialised with the auth item before use, and its logging callback throws
            /// on errors, so client errors surface as exceptions here.
            /// </summary>
            private void UploadAndImportPortfolio()
            {
                using (new MessageTimeTaken(ExportService.LogMessage, String.Format(Resources.EdmExStatusUploadImport, Portfolio.PortfolioName), MessageLevel.Info))
                {
                    var pathDataArray = new string[] { ZipFiles() };

                    skdm = new VelroLorDataManager(ExportService.SkDmLogMessage);
                    skdm.UserAgent = AppConstants.UserAgent;
                    skdm.TokenTimeout = 3599;
                    skdm.Init(ExportConfig.VelroLorAuthItem);

                    UploadPortfolio(skdm, pathDataArray);

                    ImportPortfolio(skdm, pathDataArray);
                }
            }

            /// <summary>
            /// Cancels the recorded upload if there is one, then logs out and drops the client;
            /// once skdm is null a further call does nothing.
            /// </summary>
            public void CancelUpload()
            {
                if (skdm != null)
                {
                    if (UploadId != null)
                    {
                        skdm.CancelUpload(UploadId);
                        UploadId = null;
                    }

                    skdm.Logout();
                    skdm = null;
                }
            }

            /// <summary>
            /// Waits for the upload to finish and turns an error status into an exception carrying
            /// the API's message, which Export's outer catch records.
            /// </summary>
            private void UploadPortfolio(VelroLorDataManager skdm, string[] pathDataArray)
            {
                Messenger.Default.Send(new ExportProgressMessages(ExportProgressMessages.Actions.UploadingStart, Portfolio.PortfolioName, 0));

                using (new MessageTimeTaken(ExportService.LogMessage, String.Format(Resources.EdmExStatusUpload, pathDataArray[0], Portfolio.PortfolioName), MessageLevel.Info))
                {
                    // Stored before waiting so CancelUpload can cancel this upload while
                    // WaitUploadComplete blocks.
                    UploadId = skdm.Upload(pathDataArray);
                    Dictionary<String, Object> uploadData = skdm.WaitUploadComplete(UploadId);

                    if (skdm.IsUploadStatusError(uploadData))
                    {
                        throw new Exception(String.Format(Resources.EdmExErrorExportUploadFailed, VelroLorDataManager.GetApiMessage(uploadData)));
                    }
                }

                Messenger.Default.Send(new ExportProgressMessages(ExportProgressMessages.Actions.UploadingComplete, Portfolio.PortfolioName, 0));
            }

            /// <summary>
            /// Creation is requested against the upload id from UploadPortfolio, then the same id
            /// is waited on again for the import's outcome.
            /// </summary>
            private void ImportPortfolio(VelroLorDataManager skdm, string[] pathDataArray)
            {
                Messenger.Default.Send(new ExportProgressMessages(ExportProgressMessages.Actions.ImportStart, Portfolio.PortfolioName, 0));

                string importConfigPath = this.ImportConfigPath;
                // When an override file exists on disk it replaces the generated config for every
                // portfolio, and the swap is logged as a warning.
                if (File.Exists(FileConstants.OverrideImportConfig))
                {
                    ExportService.LogMessage(MessageLevel.Warn, String.Format("Overriding import config and using {0}", FileConstants.OverrideImportConfig));
                    importConfigPath = FileConstants.OverrideImportConfig;
                }

                using (new MessageTimeTaken(ExportService.LogMessage, String.Format(Resources.EdmExStatusImport, pathDataArray[0], Portfolio.PortfolioName), MessageLevel.Info))
                {
                    if (Policy == null)
                    {
                        // Import dataset if Policy export fails
                        if (!skdm.DatasetCreate(UploadId, importConfigPath))
                        {
                            throw new Exception(String.Format(Resources.EdmExErrorImportFailed, Portfolio.PortfolioName));
                        }
                    }
                    else
                    {
                        // Import all if good policy export
                        if (!skdm.InsuranceCreate(UploadId, pathDataArray, importConfigPath))
                        {
                            throw new Exception(String.Format(Resources.EdmExErrorImportFailed, Portfolio.PortfolioName));
                        }
                    }

                    Dictionary<String, Object> importData = skdm.WaitUploadComplete(UploadId);
                    if (skdm.IsUploadStatusError(importData))
                    {
                        string messageString;
                        // Uses the API's string message when present; otherwise the whole status
                        // dictionary is serialized as JSON so no detail is lost.
                        if(importData.ContainsKey("message") && importData["message"] is String)
                        {
                            messageString = importData["message"] as String;
                        }
                        else
                        {
                            messageString = MiniJson.Serialize(importData);
                        }

                        throw new Exception(String.Format(Resources.EdmExErrorImportFailedWithError, Portfolio.PortfolioName, messageString));
                    }
                }

                Messenger.Default.Send(new ExportProgressMessages(ExportProgressMessages.Actions.ImportComplete, Portfolio.PortfolioName, 0));
            }

            /// <summary>
            /// Returns the override zip unchanged when that file exists, which skips compression
            /// and leaves the CSVs on disk. Otherwise it packs the CSVs that exist, in policy,
            /// location, reinsurance order, into upload.zip and deletes them.
            /// </summary>
            private string ZipFiles()
            {
                if(File.Exists(FileConstants.OverrideUploadZip))
                {
                    ExportService.LogMessage(MessageLevel.Warn, String.Format("Overriding upload and using {0}", FileConstants.OverrideUploadZip));
                    return FileConstants.OverrideUploadZip;
                }

                string zipPath = Path.Combine(PortfolioFoldername, "upload.zip");

                var files = new List<string>();

                if (Policy != null && Policy.CsvFilename != null)
                {
                    files.Add(Policy.CsvFilename);
                }

                if (Location != null && Location.CsvFilename != null)
                {
                    files.Add(Location.CsvFilename);
                }

                if (Reinsurance != null && Reinsurance.CsvFilename != null)
                {
                    files.Add(Reinsurance.CsvFilename);
                }

                using (new MessageTimeTaken(ExportService.LogMessage, String.Format(Resources.EdmExStatusCompressing, String.Join(", ", files.ToArray()), zipPath, Portfolio.PortfolioName), MessageLevel.Info))
                {
                    using (FileStream zipToOpen = new FileStream(zipPath, FileMode.Create))
                    using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create))
                    {
                        foreach (string filePath in files)
                        {
                            // Entries are named by file name alone, so the archive is flat:
                            // Policy.csv, Locations.csv and Reinsurance.csv at its root.
                            using (Stream entry = archive.CreateEntry(Path.GetFileName(filePath)).Open())
                            using (FileStream file = File.OpenRead(filePath))
                            {
                                file.CopyTo(entry);
                            }
                        }
                    }

                    // Deletion runs after the archive has been disposed and written, so the zip is
                    // complete before its sources are removed.
                    foreach (string filePath in files)
                    {
                        File.Delete(filePath);
                    }
                }

                return zipPath;
            }

            #endregion
        }

        #endregion

        #region Export CSV Classes

        /// <summary>
        /// Base of the three CSV exporters. It runs one SQL file against the shared connection and
        /// writes each row as an escaped CSV line, translating values and special conditions for
        /// the "EDM" model. Subclasses supply the file prefix, the progress actions and how one
        /// special condition is parsed.
        /// </summary>
        abstract class ExportCsvFile
        {
            private const string QUOTE = "\"";
            private const string ESCAPED_QUOTE = "\"\"";
            private static readonly char[] CHARACTERS_THAT_MUST_BE_QUOTED = { ',', '"', '\n' };
            private static readonly Regex SC_NAME_REGEX = new Regex(@"^COND(\d+)NAME$", RegexOptions.IgnoreCase);

            private HashSet<string> _specialConditions = new HashSet<string>();

            #region Constructors

            /// <summary>
            /// CountRows starts at zero and is reset again by Export, so an exporter can be run
            /// more than once.
            /// </summary>
            public ExportCsvFile(ExporterPortfolio exporterPortfolio, string sqlFilename, bool isExtractSC, string modelName)
            {
                ExporterPortfolio = exporterPortfolio;
                SqlFilename = sqlFilename;
                IsExtractSC = isExtractSC;
                CountRows = 0;
                ModelName = modelName;
            }
            #endregion

            #region Properties

            protected abstract string FilePrefix { get; }
            protected abstract string UniqueId { get; }
            protected abstract ExportProgressMessages.Actions ActionStart { get; }
            protected abstract ExportProgressMessages.Actions ActionCount { get; }
            protected abstract ExportProgressMessages.Actions ActionComplete { get; }

            public ExporterPortfolio ExporterPortfolio { get; private set; }
            public string SqlFilename { get; private set; }
            public String ModelName { get; private set; }
            public Boolean IsExtractSC { get; private set; }
            /// <summary>
            /// Counts data rows written, not counting the header line.
            /// </summary>
            public long CountRows { get; private set; }
            /// <summary>
            /// Null until Export builds it; ZipFiles skips exporters whose name is still null.
            /// </summary>
            public string CsvFilename { get; private set; }
            public string[] SpecialConditionIndexes
            {
                get { return _specialConditions.ToArray(); }
            }

            #endregion

            #region Functions

            /// <summary>
            /// For each row: read the raw values, turn them into strings, translate them (for "EDM"
            /// only), CSV-escape them and write the line. Every failure, including ExportWarning,
            /// is rethrown as a plain Exception that wraps the original, and the finally block
            /// always logs the count and sends the completion action.
            /// </summary>
            public void Export()
            {
                Messenger.Default.Send(new ExportProgressMessages(ActionStart, ExporterPortfolio.Portfolio.PortfolioName, 0));

                CountRows = 0;

                GenerateCsvFilename();

                using (new MessageTimeTaken(ExportService.LogMessage, String.Format(Resources.EdmExStatusExportCsv, CsvFilename), MessageLevel.Info))
                {
                    try
                    {

                    using (StreamWriter streamWriter = new StreamWriter(CsvFilename, false, Encoding.UTF8))
                    {
                        // With AutoFlush, each WriteLine reaches the file at once, so the CSV on
                        // disk keeps pace with CountRows.
                        streamWriter.AutoFlush = true;

                        using (var command = new SqlCommand(File.ReadAllText(SqlFilename), ExporterPortfolio.Connection))
                        {
                            command.CommandTimeout = TIMEOUT_COMMAND;
                            command.Parameters.Clear();
                            // The two models take different parameter names: "CEDE" gets a "1"/"0"
                            // string flag and its id as ExposureSetSID, other models a boolean and
                            // PortfolioId.
                            if (ModelName.Equals("CEDE"))
                            {
                                command.Parameters.AddWithValue("@IsCurrencyCon", ExporterPortfolio.ExportConfig.EdmExport.CurrencyModel.IsEdmConversion ? "1" : "0");
                                command.Parameters.AddWithValue("@TagCurrency", ExporterPortfolio.ExportConfig.EdmExport.CurrencyModel.CountryCurrencyName);
                                command.Parameters.AddWithValue("@ExposureSetSID", ExporterPortfolio.Portfolio.PortfolioId);
                            }
                            else
                            {
                                command.Parameters.AddWithValue("@PortfolioId", ExporterPortfolio.Portfolio.PortfolioId);
                                command.Parameters.AddWithValue("@CurrencyTo", ExporterPortfolio.ExportConfig.EdmExport.CurrencyModel.CountryCurrencyName);
                                command.Parameters.AddWithValue("@IsCurrencyConvert", ExporterPortfolio.ExportConfig.EdmExport.CurrencyModel.IsEdmConversion);
                            }

                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                // Column names come from the reader in result order and also serve
                                // as the header line.
                                IList<String> columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
                                String[] columnHeaders = GetColumnHeaders(columns);

                                // Header names are written as they are, without the escaping
                                // applied to row values.
                                streamWriter.WriteLine(String.Join(",", columnHeaders));

                                while (reader.Read())
                                {
                                    IList<object> rawValues = GetRowValues(columns, reader);
                                    IList<string> values = ConvertRowValuesToStrings(columns, rawValues);
                                    // Translation looks up real column positions, so it runs
                                    // before escaping rewrites the values.
                                    if (ModelName.Equals("EDM"))
                                    {
                                        TranslateRowValues(columns, values);
                                        TranslateSpecialConditions(columns, values);
                                    }

                                    CsvEscapeValues(values);
                                    streamWriter.WriteLine(String.Join(",", values));

                                    CountRows++;
                                    // Sends progress every 100 rows; the forced call after the
                                    // loop reports the final count.
                                    MessageAndLogCount();
                                }
                                MessageAndLogCount(true);

                                command.Cancel();
                            }
                        }
                    }
                        

                        // Runs after the writer is disposed, so a file rejected for its row count
                        // is still complete on disk.
                        CheckCountRows();
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(String.Format(Resources.EdmExErrorExportCsv, CsvFilename, ex.Message), ex);
                    }
                    finally
                    {
                        ExportService.LogMessage(MessageLevel.Info, String.Format(Resources.EdmExStatusCsvExportResults, CsvFilename, CountRows));
                        Messenger.Default.Send(new ExportProgressMessages(ActionComplete, ExporterPortfolio.Portfolio.PortfolioName, 0));
                    }
                }
            }

            /// <summary>
            /// Sends a progress message only when the count is a multiple of 100 or force is set,
            /// then sleeps 10 ms. For 250 rows, messages go out at 100 and 200, and the forced call
            /// sends 250.
            /// </summary>
            private void MessageAndLogCount(bool force = false)
            {
                if (!force && CountRows % 100 != 0)
                {
                    return;
                }

                Messenger.Default.Send(new ExportProgressMessages(ActionCount, ExporterPortfolio.Portfolio.PortfolioName, CountRows));
                Thread.Sleep(10);
            }

            /// <summary>
            /// Zero rows throw ExportWarning, and more rows than the organisation's MaxRows throw
            /// an error; a count equal to MaxRows passes.
            /// </summary>
            private void CheckCountRows()
            {
                if (CountRows == 0)
                {
                    throw new ExportWarning(String.Format(Resources.EdmExWarnCsvZeroRecords, ExporterPortfolio.Portfolio.PortfolioName, FilePrefix));
                }

                if (CountRows > ExporterPortfolio.ExportConfig.VelroLorAuthItem.Organization.MaxRows)
                {
                    throw new Exception(String.Format(Resources.EdmExErrorCsvTooManyRecords,
                        ExporterPortfolio.Portfolio.PortfolioName, CountRows, FilePrefix, ExporterPortfolio.ExportConfig.VelroLorAuthItem.Organization.MaxRows));
                }
            }

            /// <summary>
            /// Each exporter writes its fixed prefix plus ".csv" in the portfolio folder, so
            /// Location writes Locations.csv; a rerun overwrites it because the writer opens with
            /// append set to false.
            /// </summary>
            private void GenerateCsvFilename()
            {
                CsvFilename = Path.Combine(ExporterPortfolio.PortfolioFoldername, FilePrefix + ".csv");
                FileUtils.CreateDirectory(CsvFilename);
            }

            private string[] GetColumnHeaders(IList<string> columns)
            {
                string[] columnHeaders = new string[columns.Count];
                columns.CopyTo(columnHeaders, 0);
                return columnHeaders;
            }

            /// <summary>
            /// Looks each value up by name; GetOrdinal returns the first column with a given name,
            /// so duplicated names repeat the first column's value.
            /// </summary>
            private IList<object> GetRowValues(IList<string> columns, SqlDataReader reader)
            {
                List<object> rawValues = new List<Object>();

                foreach (string column in columns)
                {
                    Object value = reader.GetValue(reader.GetOrdinal(column));
                    rawValues.Add(value);
                }

                return rawValues;
            }

            /// <summary>
            /// Null becomes an empty string; String.Format also gives an empty string for DBNull
            /// and formats numbers and dates with the current culture.
            /// </summary>
            private IList<string> ConvertRowValuesToStrings(IList<string> columns, IList<object> rawValues)
            {
                List<string> values = new List<string>();

                foreach (Object rawValue in rawValues)
                {
                    string value;
                    if (rawValue == null)
                    {
                        value = string.Empty;
                    }
                    else
                    {
                        value = String.Format("{0}", rawValue);
                    }
                    values.Add(value);

                }

                return values;
            }

            /// <summary>
            /// Applies the configured translators in order, each only when its output column exists
            /// and every one of its input columns is found; a later translator sees values already
            /// replaced by earlier ones. Input values are passed keyed by column name, and a
            /// translator with a missing input leaves its output untouched.
            /// </summary>
            private void TranslateRowValues(IList<string> columns, IList<string> values)
            {
                // Translate the input columns into output columns
                foreach (EdmVersionTranslatorItemModel item in ExporterPortfolio.ExportConfig.EdmExport.EdmDatabase.EdmVersionConfig.Translators)
                {
                    int outputIndex = columns.IndexOf(item.OutputColumn);
                    if (outputIndex >= 0)
                    {
                        Dictionary<string, string> input = new Dictionary<string, string>();
                        foreach (string inputColumn in item.InputColumns)
                        {
                            int inputIndex = columns.IndexOf(inputColumn);
                            if (inputIndex >= 0)
                            {
                                input[inputColumn] = values[inputIndex];
                            }
                        }

                        if (input.Count == item.InputColumns.Count)
                        {
                            values[outputIndex] = item.Translate(input);
                        }
                    }
                }
            }

            /// <summary>
            /// Replaces the special-conditions column with a JSON array of the parsed conditions
            /// and the count column with how many were parsed, dropping those the subclass rejects.
            /// When extraction is off but both columns exist, the row gets an empty string and "0".
            /// </summary>
            protected void TranslateSpecialConditions(IList<string> columns, IList<string> values)
            {
                var specialConditions = SplitSpecialConditions(columns, values);
                if (specialConditions == null)
                {
                    return;
                }

                List<Dictionary<string, Object>> blobs = new List<Dictionary<string, Object>>();
                foreach (List<string> specialCondition in specialConditions)
                {
                    Dictionary<string, Object> scInfo = ParseSpecialCondition(specialCondition);
                    if (scInfo == null)
                    {
                        continue;
                    }

                    blobs.Add(scInfo);
                }

                int specialConditionsIndex = columns.IndexOf(COLUMN_SPECIAL_CONDITIONS);
                int specialConditionsCountIndex = columns.IndexOf(COLUMN_SPECIAL_CONDITIONS_COUNT);

                // A result looks like [{"name":"A","policynum":"P1"}]; an empty list gives ""
                // rather than "[]".
                values[specialConditionsIndex] = (blobs.Count == 0) ? "" : MiniJson.Serialize(blobs);
                values[specialConditionsCountIndex] = blobs.Count.ToString();
            }

            /// <summary>
            /// Splits the raw column on "{}" into conditions and each condition on "|" into
            /// attributes, keeping those with at least two. For "A|P1{}B|P2{}X" the result is [A,
            /// P1] and [B, P2]; X has one attribute and is dropped. Null tells the caller to leave
            /// the row alone when the column position checks fail.
            /// </summary>
            private List<List<string>> SplitSpecialConditions(IList<string> columns, IList<string> values)
            {
                int sc = columns.IndexOf(COLUMN_SPECIAL_CONDITIONS);
                int scc = columns.IndexOf(COLUMN_SPECIAL_CONDITIONS_COUNT);

                if (sc < 0 || scc < 1)
                {
                    return null;
                }

                List<List<string>> scs = new List<List<string>>();
                if(!IsExtractSC)
                {
                    return scs;
                }

                foreach (string condition in values[sc].Split(new string[]{@"{}"}, StringSplitOptions.None))
                {
                    string[] attributes = condition.Split('|');
                    if(attributes.Length < 2)
                    {
                        continue;
                    }

                    scs.Add(new List<string>(attributes));
                }

                return scs;
            }

            /// <summary>
            /// Blank text and the literal "null", in any letter case, become an empty string.
            /// </summary>
            protected string GetSpecialConditionString(string value)
            {
                if (String.IsNullOrWhiteSpace(value) || value.Equals("null", StringComparison.InvariantCultureIgnoreCase))
                {
                    return String.Empty;
                }

                return value;
            }

            protected abstract Dictionary<string, Object> ParseSpecialCondition(List<string> specialCondition);

            private void TestSpecialConditions(IList<string> columns, IList<string> values)
            {
                for (int i = 0; i < columns.Count; ++i)
                {
                    string column = columns[i];
                    string value = values[i];
                    Match match = SC_NAME_REGEX.Match(column.Trim());
                    if (match.Success && !String.IsNullOrWhiteSpace(value))
                    {
                        _specialConditions.Add(match.Groups[1].Value);
                    }
                }
            }

            private void CsvEscapeValues(IList<string> values)
            {
                for (int i = 0; i < values.Count; ++i)
                {
                    values[i] = CsvEscape(values[i]);
                }
            }
            /// <summary>
            /// Doubles each quote, then wraps the value in quotes when it holds a comma, quote or
            /// newline. For a"b,c the result is "a""b,c"; plain text passes through unchanged.
            /// </summary>
            private static string CsvEscape(string s)
            {
                if (s.Contains(QUOTE))
                    s = s.Replace(QUOTE, ESCAPED_QUOTE);

                if (s.IndexOfAny(CHARACTERS_THAT_MUST_BE_QUOTED) > -1)
                    s = QUOTE + s + QUOTE;

                return s;
            }

            private IList<IList<string>> tokenizeSpecialConditions()
            {
                return new List<IList<string>>();
            }

            #endregion
        }

        /// <summary>
        /// Writes Locations.csv; a location special condition needs a name and a policy number.
        /// </summary>
        class ExportCsvFileLocation : ExportCsvFile
        {
            public ExportCsvFileLocation(ExporterPortfolio exporterPortfolio, string sqlFilename, Boolean isExtractSC, string modelName)
                : base(exporterPortfolio, sqlFilename, isExtractSC, modelName)
            {
                
            }

            #region Properties

            protected override string FilePrefix { get { return "Locations"; } }
            protected override string UniqueId { get { return "Location_ID"; } }
            protected override ExportProgressMessages.Actions ActionStart { get { return ExportProgressMessages.Actions.LocationStart; } }
            protected override ExportProgressMessages.Actions ActionCount { get { return ExportProgressMessages.Actions.LocationsExportRowCount; } }
            protected override ExportProgressMessages.Actions ActionComplete { get { return ExportProgressMessages.Actions.LocationsComplete; } }
            /// <summary>
            /// Needs at least two attributes; any after the second are ignored. ["A", "null"] gives
            /// name A and an empty policynum.
            /// </summary>
            protected override Dictionary<string, Object> ParseSpecialCondition(List<string> specialCondition)
            {
                if(specialCondition == null || specialCondition.Count < 2)
                {
                    return null;
                }

                return new Dictionary<string, Object>()
                {
                    {"name", GetSpecialConditionString(specialCondition[0])},
                    {"policynum", GetSpecialConditionString(specialCondition[1])}
                };
            }

            #endregion
        }

        /// <summary>
        /// Writes Policy.csv; each policy special condition carries five attributes.
        /// </summary>
        class ExportCsvFilePolicy : ExportCsvFile
        {
            public ExportCsvFilePolicy(ExporterPortfolio exporterPortfolio, string sqlFilename, Boolean isExtractSC, string modelName)
                : base(exporterPortfolio, sqlFilename, isExtractSC, modelName)
            {
                
            }

            #region Properties

            protected override string FilePrefix { get { return "Policy"; } }
            protected override string UniqueId { get { return "Policy_ID"; } }
            protected override ExportProgressMessages.Actions ActionStart { get { return ExportProgressMessages.Actions.PolicyStart; } }
            protected override ExportProgressMessages.Actions ActionCount { get { return ExportProgressMessages.Actions.PolicyExportRowCount; } }
            protected override ExportProgressMessages.Actions ActionComplete { get { return ExportProgressMessages.Actions.PolicyComplete; } }

            /// <summary>
            /// Needs five attributes in the order name, type, limit, deductible, parent name, with
            /// numbers parsed in the current culture. "SC1|2|1000|50|null" gives type 2, limit
            /// 1000, deductible 50 and an empty parentname. An empty or "null" numeric field
            /// becomes an empty string that Convert cannot parse, and the FormatException ends this
            /// CSV export.
            /// </summary>
            protected override Dictionary<string, Object> ParseSpecialCondition(List<string> specialCondition)
            {
                if(specialCondition == null || specialCondition.Count < 5)
                {
                    return null;
                }

                return new Dictionary<string, Object>()
                {
                    {"name", GetSpecialConditionString(specialCondition[0])},
                    {"type", Convert.ToInt16(GetSpecialConditionString(specialCondition[1]))},
                    {"limit", Convert.ToDouble(GetSpecialConditionString(specialCondition[2]))},
                    {"deductible", Convert.ToDouble(GetSpecialConditionString(specialCondition[3]))},
                    {"parentname", GetSpecialConditionString(specialCondition[4])}
                };
            }
            
            #endregion
        }

        /// <summary>
        /// Writes Reinsurance.csv with special-condition extraction always off and no parsing, so
        /// any special-condition columns are emptied.
        /// </summary>
        class ExportCsvFileReinsurance : ExportCsvFile
        {
            public ExportCsvFileReinsurance(ExporterPortfolio exporterPortfolio, string sqlFilename, String modelName)
                : base(exporterPortfolio, sqlFilename, false, modelName)
            {
                
            }

            #region Properties

            protected override string FilePrefix { get { return "Reinsurance"; } }
            protected override string UniqueId { get { return "Reinsurance_ID"; } }
            protected override ExportProgressMessages.Actions ActionStart { get { return ExportProgressMessages.Actions.ReinsuranceStart; } }
            protected override ExportProgressMessages.Actions ActionCount { get { return ExportProgressMessages.Actions.ReinsuranceExportRowCount; } }
            protected override ExportProgressMessages.Actions ActionComplete { get { return ExportProgressMessages.Actions.ReinsuranceComplete; } }

            protected override Dictionary<string, Object> ParseSpecialCondition(List<string> specialCondition)
            {
                return null;
            }
            #endregion
        }

        #endregion

        #region Exceptions

        /// <summary>
        /// Thrown for an empty CSV; ExportCsvFile.Export wraps it, so callers receive it only as
        /// the InnerException of a plain Exception.
        /// </summary>
        class ExportWarning : Exception
        {
            public ExportWarning()
            {
            }

            public ExportWarning(string message)
                : base(message)
            {
            }

            public ExportWarning(string message, Exception inner)
                : base(message, inner)
            {
            }
        }

        #endregion

        #region Export Core

        /// <summary>
        /// Runs the whole export on a LongRunning task and returns the collected messages, which
        /// are produced even after a cancel or failure. A token already cancelled before the start
        /// keeps the delegate from running, and the task then ends as cancelled.
        /// </summary>
        public Task<ExportMessages> Export(ExportConfigModel exportConfig, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(() =>
                {
                    _exportConfig = exportConfig;
                    AllExportMessages = new ExportMessages(LogMessage);

                    try
                    {
                        // Thread.CurrentThread is read here on the worker thread, so the
                        // registered callback aborts that worker whichever thread cancels;
                        // disposing the registration stops it from firing once DoExport returns.
                        using (cancellationToken.Register(Thread.CurrentThread.Abort))
                        {
                            DoExport(cancellationToken);
                        }
                    }
                    catch (Exception)
                    {
                        // No need to log or message the cancel here
                    }

                    return AllExportMessages;
                }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Opens one connection for all portfolios and exports them in sequence. Portfolio failures
        /// are caught inside ExporterPortfolio.Export, so only setup, connection or cancellation
        /// errors land in the catch here, and they stop the remaining portfolios.
        /// </summary>
        private void DoExport(CancellationToken cancellationToken)
        {
            Messenger.Default.Send(new ExportProgressMessages(ExportProgressMessages.Actions.ExportStart, "", 0));

            try
            {
                SetupNewExport();

                using (new MessageTimeTaken(ExportService.LogMessage, String.Format(Resources.EdmExExportingEDM, AppConstants.AppVersion, _exportConfig.EdmExport.EdmDatabase.EdmName, _exportConfig.EdmExport.EdmDatabase.EdmVersion), MessageLevel.Info))
                {
                    LogMessage(MessageLevel.Debug, _exportConfig.VelroLorAuthItem.ToString());
                    LogMessage(MessageLevel.Debug, _exportConfig.SqlServerAuthItem.ToString());

                    using (SqlConnection connection = new SqlConnection(_exportConfig.SqlServerAuthItem.SqlServerConnectionString))
                    {
                        connection.Open();

                        // Every SQL file run below executes against this database.
                        connection.ChangeDatabase(_exportConfig.EdmExport.EdmDatabase.EdmName);
                        if (_exportConfig.EdmExport.EdmDatabase.ModelName.Equals("EDM"))
                        {
                            // Only the "EDM" model gets the currency script, run once before any
                            // portfolio query.
                            CreateCurrencyFunction(connection);
                        }

                        foreach (PortfolioItemModel portfolio in _exportConfig.EdmExport.Portfolios)
                        {
                            var exporterPortfolio = new ExporterPortfolio(_exportConfig, portfolio, connection);
                            exporterPortfolio.Export();

                            // Merged after each portfolio, so the messages of earlier portfolios
                            // are kept if a later step aborts the run.
                            AllExportMessages.Merge(exporterPortfolio.PortfolioExportMessages);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A cancel arrives as an ordinary exception, so the token decides whether it is
                // reported as a cancellation or as an error.
                if (cancellationToken.IsCancellationRequested)
                {
                    AllExportMessages.Add(MessageLevel.Info, Resources.EdmExStatusExportCancelled);
                }
                else
                {
                    AllExportMessages.Add(MessageLevel.Error, ex.Message);
                }
            }
            finally
            {
                // Because the log is closed in finally, anything logged after this point reaches
                // only Trace.
                CloseLog();

                Messenger.Default.Send(new ExportProgressMessages(ExportProgressMessages.Actions.ExportComplete, "", 0));
            }
        }

        /// <summary>
        /// Clears the whole last-export folder, including every portfolio folder kept by earlier
        /// runs, then opens a new log; any failure becomes a setup error that DoExport records.
        /// </summary>
        private static void SetupNewExport()
        {
            try
            {
                FileUtils.DeleteDirectory(FileConstants.FolderLastExport, true);

                CreateLog();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(Resources.ErrorExportSetup, ex.Message));
            }
        }

        /// <summary>
        /// Runs the configured currency SQL file once; any exception from reading or running it is
        /// discarded and the export carries on.
        /// </summary>
        private void CreateCurrencyFunction(SqlConnection connection)
        {
            try
            {
                using (var command = new SqlCommand(File.ReadAllText(_exportConfig.EdmExport.EdmDatabase.EdmVersionConfig.FullPathSqlCurrency), connection))
                {
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception)
            { }
        }

        #endregion

        #region Exporter Log

        /// <summary>
        /// Static, so all exports share one log file between CreateLog and CloseLog.
        /// </summary>
        protected static StreamWriter _log;

        /// <summary>
        /// Opens the log for overwriting with AutoFlush, so each line is on disk as soon as it is
        /// written.
        /// </summary>
        private static void CreateLog()
        {
            String fullPath = FileConstants.FileExportLog;

            FileUtils.CreateDirectory(fullPath);

            _log = new StreamWriter(fullPath);
            _log.AutoFlush = true;
        }

        /// <summary>
        /// Setting the field to null makes a second call do nothing.
        /// </summary>
        private static void CloseLog()
        {
            if (_log != null)
            {
                _log.Close();
                _log = null;
            }
        }

        /// <summary>
        /// Writes to the file only while it is open, but always to Trace.
        /// </summary>
        private static void Log(String msg)
        {
            if (_log != null)
                _log.WriteLine(msg);


            Trace.WriteLine(msg);
        }

        /// <summary>
        /// Prefixes the level in upper case and the local time, giving lines such as "[WARN
        /// &lt;local time&gt;] message".
        /// </summary>
        public static void LogMessage(MessageLevel level, String message)
        {
            StringBuilder composite = new StringBuilder(message);
            composite.Insert(0, String.Format("[{0} {1}] ", level.ToString().ToUpper(), DateTime.Now));

            Log(composite.ToString());
        }

        /// <summary>
        /// Callback for the data manager client: it logs like LogMessage, then throws on Error, so
        /// a failure inside the client becomes an exception at the calling step.
        /// </summary>
        public static void SkDmLogMessage(MessageLevel level, String message)
        {
            LogMessage(level, message);

            if (level == MessageLevel.Error)
                throw new Exception(message);
        }

        #endregion
    }
}
