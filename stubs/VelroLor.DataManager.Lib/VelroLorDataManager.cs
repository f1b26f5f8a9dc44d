// Stand-in for the VelroLor cloud client library: the client, talking to a service stand-in that is an organisation folder on this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using VelroLor.DataManager.Lib.Config;
using VelroLor.DataManager.Lib.Helpers;
using VelroLor.DataManager.Lib.Message;

namespace VelroLor.DataManager.Lib
{
    /// <summary>
    /// The organisation folder (the login's OrganizationUrl, a file:// URL or a path) holds
    /// organization.xml (keys, user e-mail, limits), uploads/&lt;id&gt;.zip with its status
    /// uploads/&lt;id&gt;.status.xml, and datasets/&lt;uploadId&gt;-&lt;kind&gt;.xml.
    /// Service errors go to the messager at Error level and are thrown.
    /// </summary>
    public class VelroLorDataManager : BaseMessageClass, IDisposable
    {
        // The licence check stays in force: the stand-in's licence enables nothing, whatever the
        // organisation's settings say.
        private const string License = "<license><features/><addons/></license>";
        private static readonly string[] Kinds = { "location", "policy", "reinsurance" };

        private IAuthConfig _auth;
        private string _folder;
        private bool _loggedIn;

        public VelroLorDataManager(Messager messager) : base(messager)
        {
            UserAgent = "VelroLor.DataManager.Lib";
            TokenTimeout = 3600;
        }

        public string UserAgent { get; set; }

        /// <summary>Session token lifetime in seconds.</summary>
        public int TokenTimeout { get; set; }

        public void Init(IAuthConfig auth)
        {
            if (auth == null) throw new ArgumentNullException("auth");
            _auth = auth;
            _loggedIn = false;
            _folder = FolderOf(auth.OrganizationUrl);
            ReadOrganization();
            _loggedIn = true;
            Message(MessageLevel.Debug, string.Format("Logged in to {0} ({1})", auth.OrganizationUrl, UserAgent));
        }

        public Dictionary<string, object> GetOrganizationInformation()
        {
            var org = Session();
            return new Dictionary<string, object>
            {
                { "license", License },
                { "maxColumns", Number(org, "maxColumns") },
                { "maxImportRows", Number(org, "maxImportRows") },
            };
        }

        public Dictionary<string, object> GetUserInformation()
        {
            var org = Session();
            return new Dictionary<string, object> { { "email", org.GetInnerText("userEmail") } };
        }

        /// <summary>Stores the zip (one path) as a new upload and returns its id.</summary>
        public string Upload(string[] paths)
        {
            Session();
            if (paths == null || paths.Length != 1) throw Fail("400 Bad Request: an upload takes exactly one zip file");
            if (!File.Exists(paths[0])) throw Fail("400 Bad Request: file not found: " + paths[0]);
            var id = Guid.NewGuid().ToString("N");
            var zipPath = UploadPath(id, ".zip");
            FileUtils.CreateDirectory(zipPath);
            File.Copy(paths[0], zipPath);
            string error = null;
            try { using (ZipFile.OpenRead(zipPath)) { } }
            catch (InvalidDataException) { error = "The upload is not a zip file"; }
            WriteStatus(id, error);
            Message(MessageLevel.Info, string.Format("Uploaded {0} as {1}", paths[0], id));
            return id;
        }

        public Dictionary<string, object> WaitUploadComplete(string id)
        {
            Session();
            return ReadStatus(id);
        }

        public bool IsUploadStatusError(Dictionary<string, object> status)
        {
            object value;
            return status == null || !status.TryGetValue("status", out value) || !"complete".Equals(value);
        }

        public static string GetApiMessage(Dictionary<string, object> status)
        {
            object value;
            if (status == null) return "";
            return status.TryGetValue("message", out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : MiniJson.Serialize(status);
        }

        /// <summary>Imports the config's locationDataset from the upload.</summary>
        public bool DatasetCreate(string id, string importConfigPath)
        {
            return Import(id, importConfigPath, false);
        }

        /// <summary>Imports every dataset (location, policy, reinsurance) the config holds.</summary>
        public bool InsuranceCreate(string id, string[] paths, string importConfigPath)
        {
            return Import(id, importConfigPath, true);
        }

        /// <summary>Drops the upload: its zip and its status.</summary>
        public void CancelUpload(string id)
        {
            Session();
            if (!IsId(id)) return;
            File.Delete(UploadPath(id, ".zip"));
            File.Delete(UploadPath(id, ".status.xml"));
            Message(MessageLevel.Info, "Cancelled upload " + id);
        }

        public void Logout()
        {
            if (_loggedIn) Message(MessageLevel.Debug, "Logged out of " + _auth.OrganizationUrl);
            _loggedIn = false;
        }

        public void Dispose()
        {
            _loggedIn = false;
        }

        #region Service stand-in

        private Exception Fail(string message)
        {
            Message(MessageLevel.Error, message);
            return new Exception(message);
        }

        private XmlElement Session()
        {
            if (!_loggedIn) throw Fail("401 Unauthorized: not logged in");
            return ReadOrganization();
        }

        /// <summary>Reads organization.xml and checks the login's three keys against it.</summary>
        private XmlElement ReadOrganization()
        {
            var file = _folder == null ? null : Path.Combine(_folder, "organization.xml");
            if (file == null || !File.Exists(file))
                throw Fail("404 Not Found: the organisation was not found: " + _auth.OrganizationUrl);
            var doc = new XmlDocument();
            try { doc.Load(file); }
            catch (XmlException ex) { throw Fail("500 Internal Server Error: the organisation's settings cannot be read: " + ex.Message); }
            var org = doc.DocumentElement;
            if (!KeyMatches(org, "organizationApiKey", _auth.OrganizationApiKey)
                || !KeyMatches(org, "organizationSecretKey", _auth.OrganizationSecretKey)
                || !KeyMatches(org, "userApiKey", _auth.UserApiKey))
                throw Fail("401 Unauthorized: the organisation's keys were refused");
            return org;
        }

        private static bool KeyMatches(XmlElement org, string name, string key)
        {
            var expected = org.GetInnerText(name);
            return !string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(expected) && string.Equals(expected.Trim(), key.Trim(), StringComparison.Ordinal);
        }

        private static long Number(XmlElement org, string name)
        {
            long value;
            return long.TryParse(org.GetInnerText(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private static string FolderOf(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return null;
            try
            {
                Uri uri;
                if (Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri)) return uri.IsFile ? uri.LocalPath : null;
                return Path.GetFullPath(url.Trim());
            }
            catch (Exception) { return null; }
        }

        private static bool IsId(string id)
        {
            return id != null && Regex.IsMatch(id, "^[0-9a-f]{32}$");
        }

        private string UploadPath(string id, string suffix)
        {
            return Path.Combine(Path.Combine(_folder, "uploads"), id + suffix);
        }

        private void WriteStatus(string id, string error, string message = null)
        {
            var status = new Dictionary<string, object>
            {
                { "id", id }, { "status", error == null ? "complete" : "error" }, { "message", error ?? message ?? "" },
            };
            WriteXml(UploadPath(id, ".status.xml"), "upload", status);
        }

        private Dictionary<string, object> ReadStatus(string id)
        {
            var file = IsId(id) ? UploadPath(id, ".status.xml") : null;
            if (file == null || !File.Exists(file) || !File.Exists(UploadPath(id, ".zip")))
                throw Fail("404 Not Found: no upload " + id);
            var doc = new XmlDocument();
            doc.Load(file);
            return doc.DocumentElement.ChildNodes.OfType<XmlElement>().ToDictionary(e => e.Name, e => (object)e.InnerText);
        }

        private static void WriteXml(string path, string root, Dictionary<string, object> values)
        {
            FileUtils.CreateDirectory(path);
            using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartElement(root);
                foreach (var pair in values)
                    writer.WriteElementString(pair.Key, Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Checks each dataset's CSV in the upload against the import config and records the
        /// datasets; a mismatch makes the upload's status an error and records nothing. Returns
        /// whether the request was accepted.
        /// </summary>
        private bool Import(string id, string importConfigPath, bool insurance)
        {
            var org = Session();
            var status = ReadStatus(id);
            if (IsUploadStatusError(status))
            {
                Message(MessageLevel.Warn, string.Format("Upload {0} cannot be imported: {1}", id, GetApiMessage(status)));
                return false;
            }
            var config = new XmlDocument();
            try { config.Load(importConfigPath); }
            catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException)
            {
                throw Fail("400 Bad Request: the import config cannot be read: " + ex.Message);
            }

            string error = null;
            var datasets = new List<Dictionary<string, object>>();
            using (var zip = ZipFile.OpenRead(UploadPath(id, ".zip")))
            {
                foreach (var kind in insurance ? Kinds : new[] { "location" })
                {
                    var dataset = config.DocumentElement == null ? null : config.DocumentElement[kind + "Dataset"];
                    if (dataset == null) continue;
                    long rows;
                    error = CheckDataset(zip, dataset, kind, org, out rows);
                    if (error != null) break;
                    datasets.Add(new Dictionary<string, object>
                    {
                        { "kind", kind }, { "name", dataset.GetInnerText("name") }, { "description", dataset.GetInnerText("description") },
                        { "rows", rows }, { "uploadId", id },
                    });
                }
            }
            if (error == null && datasets.Count == 0)
                error = insurance ? "The import config holds no dataset" : "The import config has no locationDataset";
            if (error != null)
            {
                WriteStatus(id, error);
                Message(MessageLevel.Warn, string.Format("Import of upload {0} failed: {1}", id, error));
                return true;
            }
            foreach (var dataset in datasets)
                WriteXml(Path.Combine(Path.Combine(_folder, "datasets"), id + "-" + dataset["kind"] + ".xml"), "dataset", dataset);
            var summary = string.Join(", ", datasets.Select(d => string.Format("{0} ({1} rows)", d["kind"], d["rows"])));
            WriteStatus(id, null, "Imported " + summary);
            Message(MessageLevel.Info, string.Format("Upload {0}: imported {1}", id, summary));
            return true;
        }

        /// <summary>Returns what is wrong with the dataset's CSV, or null.</summary>
        private static string CheckDataset(ZipArchive zip, XmlElement dataset, string kind, XmlElement org, out long rows)
        {
            rows = 0;
            var file = dataset.GetInnerText("file");
            if (string.IsNullOrWhiteSpace(file)) return string.Format("The {0}Dataset names no file", kind);
            var entry = zip.Entries.FirstOrDefault(e => string.Equals(e.FullName, file.Trim(), StringComparison.OrdinalIgnoreCase));
            if (entry == null) return string.Format("{0} is missing from the upload", file);

            List<string> header = null;
            try
            {
                using (var reader = new StreamReader(entry.Open(), Encoding.UTF8, true))
                {
                    foreach (var record in ReadCsv(reader))
                    {
                        if (header == null) { header = record; continue; }
                        rows++;
                        if (record.Count != header.Count)
                            return string.Format("{0}: row {1} has {2} fields, the header has {3}", file, rows, record.Count, header.Count);
                    }
                }
            }
            catch (InvalidDataException ex) { return string.Format("{0}: {1}", file, ex.Message); }
            if (header == null) return string.Format("{0} is empty", file);

            var names = new HashSet<string>(header.Select(h => h.Trim()), StringComparer.OrdinalIgnoreCase);
            var missing = dataset.SelectNodes(kind + "Column/name").Cast<XmlNode>()
                .Select(n => n.InnerText.Trim()).Where(n => !names.Contains(n)).ToList();
            if (missing.Count > 0)
                return string.Format("{0} has no column {1}", file, string.Join(", ", missing));
            var maxColumns = Number(org, "maxColumns");
            if (maxColumns > 0 && header.Count > maxColumns)
                return string.Format("{0} has {1} columns; the organisation allows {2}", file, header.Count, maxColumns);
            var maxRows = Number(org, "maxImportRows");
            if (maxRows > 0 && rows > maxRows)
                return string.Format("{0} has {1} rows; the organisation allows {2}", file, rows, maxRows);
            return null;
        }

        /// <summary>
        /// CSV records: quoted fields may hold commas, doubled quotes and line breaks; a record
        /// ends at an unquoted \n (an \r before it is dropped); blank lines are skipped.
        /// </summary>
        private static IEnumerable<List<string>> ReadCsv(TextReader reader)
        {
            var record = new List<string>();
            var field = new StringBuilder();
            bool quoted = false, any = false;
            int next;
            while ((next = reader.Read()) != -1)
            {
                var c = (char)next;
                if (quoted)
                {
                    if (c != '"') field.Append(c);
                    else if (reader.Peek() == '"') field.Append((char)reader.Read());
                    else quoted = false;
                }
                else if (c == '"') quoted = any = true;
                else if (c == ',') { record.Add(field.ToString()); field.Clear(); any = true; }
                else if (c == '\r' && reader.Peek() == '\n') { }
                else if (c == '\n')
                {
                    if (any) { record.Add(field.ToString()); yield return record; }
                    record = new List<string>();
                    field.Clear();
                    any = false;
                }
                else { field.Append(c); any = true; }
            }
            if (quoted) throw new InvalidDataException("a quoted field is not closed");
            if (any) { record.Add(field.ToString()); yield return record; }
        }

        #endregion
    }
}
