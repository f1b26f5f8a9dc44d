using System.Threading.Tasks;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Helpers;
using VelroLor.Edm.Message;
using VelroLor.Edm.Model.Config;

namespace VelroLor.Edm.Service.Real
{
    /// <summary>
    /// Service to handle saving configurations to the File system
    /// </summary>
    public class FileService : IFileService
    {
        /// <summary>
        /// Call this to load the configuration to the point where we can display the default tab
        /// </summary>
        /// <param name="model">The model to load</param>
        /// <returns></returns>
        public Task LoadApplicationData(ApplicationDataModel model)
        {
            // An exception from any load faults the returned task, and the properties assigned
            // after it keep their previous values.
            return Task.Run(async () =>
                {

                    //First load the AppConfig
                    model.AppConfig = await LoadAppConfig(model.AppConfigFilename);

                    //Next load the EDM config
                    model.EdmConfig = await LoadEdmVersionConfig(model.EdmConfigFilename);

                    //Load ExportConfig to make sure it exists
                    model.ExportConfig = await LoadExportConfig(model.ExportConfigFilename);

                    return model;
                });
        }

        /// <summary>
        /// Load the application configuration file
        /// </summary>
        /// <returns>The loaded application configuration</returns>
        public Task<AppConfigModel> LoadAppConfig(string filename)
        {
            // Each loader runs the synchronous file read on a thread-pool thread so the caller is
            // not blocked.
            return Task.Run(() => { return LoadConfig<AppConfigModel>(filename); });
        }

        /// <summary>
        /// Load the export configuration file
        /// </summary>
        /// <returns>The loaded export configuration</returns>
        public Task<ExportConfigModel> LoadExportConfig(string filename)
        {
            return Task.Run(() => { return LoadConfig<ExportConfigModel>(filename); });
        }

        /// <summary>
        /// Load the Edm configuration file
        /// </summary>
        /// <returns>The loaded Edm configuration</returns>
        public Task<EdmVersionConfigModel> LoadEdmVersionConfig(string filename)
        {
            return Task.Run(() => { return LoadConfig<EdmVersionConfigModel>(filename); });
        }

        /// <summary>
        /// Save the application configuration
        /// </summary>
        /// <returns>A task that completes when the file has been saved</returns>
        public Task SaveAppConfig(string filename, AppConfigModel model)
        {
            return Task.Run(() => { SaveConfig(filename, model); });
        }

        /// <summary>
        /// Save the export configuration
        /// </summary>
        /// <returns>A task that completes when the file has been saved</returns>
        public Task SaveExportConfig(string filename, ExportConfigModel model)
        {
            return Task.Run(() => { SaveConfig(filename, model); });
        }

        /// <summary>
        /// Load a configuration from disk
        /// </summary>
        /// <typeparam name="T">The type to load</typeparam>
        /// <param name="filename">The name of the file</param>
        private T LoadConfig<T>(string filename) where T : new()
        {
            // Reads the whole file as XML into T. All three loaders share this path, so a change
            // here affects every configuration file.
            return FileXmlSerializer.Deserialize<T>(filename);
        }

        /// <summary>
        /// Save a configuration to disk
        /// </summary>
        /// <typeparam name="T">The type to save</typeparam>
        /// <param name="filename">The name of the file</param>
        /// <param name="model">The object to save</param>
        private void SaveConfig<T>(string filename, T model)
        {
            // SaveAppConfig and SaveExportConfig both write through here, so both files use the
            // same XML format.
            FileXmlSerializer.Serialize(filename, model);
        }
    }
}
