using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace VelroLor.Edm.Helpers
{
    /// <summary>
    /// Saves and loads the DataContract models as XML files.
    /// </summary>
    public static class FileXmlSerializer
    {
        public static void Serialize<T>(string filename, T model)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filename)));
            using (var writer = XmlWriter.Create(filename, new XmlWriterSettings { Indent = true }))
            {
                new DataContractSerializer(typeof(T)).WriteObject(writer, model);
            }
        }

        /// <summary>
        /// A file that isn't there yet gives a new, empty model.
        /// </summary>
        public static T Deserialize<T>(string filename) where T : new()
        {
            if (!File.Exists(filename)) return new T();
            using (var reader = XmlReader.Create(filename))
            {
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
            }
        }
    }
}
