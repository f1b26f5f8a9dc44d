// Stand-in for the VelroLor cloud client library: its file, JSON and XML helpers.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace VelroLor.DataManager.Lib.Helpers
{
    public static class FileUtils
    {
        /// <summary>Creates the folder that will hold the file at filePath.</summary>
        public static void CreateDirectory(string filePath)
        {
            var folder = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
        }

        /// <summary>Deletes the folder; a missing folder is no error.</summary>
        public static void DeleteDirectory(string path, bool recursive)
        {
            if (Directory.Exists(path)) Directory.Delete(path, recursive);
        }
    }

    public static class XmlNodeExtensions
    {
        /// <summary>Inner text of the named child element; null if there is none.</summary>
        public static string GetInnerText(this XmlNode node, string name)
        {
            var child = node[name];
            return child == null ? null : child.InnerText;
        }
    }

    public static class MiniJson
    {
        public static string Serialize(object value)
        {
            var builder = new StringBuilder();
            Write(builder, value);
            return builder.ToString();
        }

        private static void Write(StringBuilder b, object value)
        {
            if (value == null) b.Append("null");
            else if (value is string || value is char) WriteString(b, value.ToString());
            else if (value is bool) b.Append((bool)value ? "true" : "false");
            else if (value is double || value is float)
            {
                var d = Convert.ToDouble(value);
                b.Append(double.IsNaN(d) || double.IsInfinity(d) ? "null" : d.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is sbyte || value is byte || value is short || value is ushort || value is int
                || value is uint || value is long || value is ulong || value is decimal)
                b.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            else if (value is IDictionary)
            {
                b.Append('{');
                var first = true;
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    if (!first) b.Append(',');
                    first = false;
                    WriteString(b, Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                    b.Append(':');
                    Write(b, entry.Value);
                }
                b.Append('}');
            }
            else if (value is IEnumerable)
            {
                b.Append('[');
                var first = true;
                foreach (var item in (IEnumerable)value)
                {
                    if (!first) b.Append(',');
                    first = false;
                    Write(b, item);
                }
                b.Append(']');
            }
            else WriteString(b, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private static void WriteString(StringBuilder b, string s)
        {
            b.Append('"');
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': b.Append("\\\""); break;
                    case '\\': b.Append("\\\\"); break;
                    case '\b': b.Append("\\b"); break;
                    case '\f': b.Append("\\f"); break;
                    case '\n': b.Append("\\n"); break;
                    case '\r': b.Append("\\r"); break;
                    case '\t': b.Append("\\t"); break;
                    default:
                        if (c < ' ') b.Append("\\u").Append(((int)c).ToString("x4"));
                        else b.Append(c);
                        break;
                }
            }
            b.Append('"');
        }
    }
}
