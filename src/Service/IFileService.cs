/*
 * Declares asynchronous loading and saving of the application and export configurations; the EDM
 * version configuration is only loaded.
 */
using System.Threading.Tasks;
using VelroLor.Edm.Model.Config;

namespace VelroLor.Edm.Service
{
    public interface IFileService
    {
        /// <summary>
        /// Fills in the model it is given instead of returning a new one.
        /// </summary>
        Task LoadApplicationData(ApplicationDataModel model);
        Task<AppConfigModel> LoadAppConfig(string filename);
        Task<ExportConfigModel> LoadExportConfig(string filename);
        Task<EdmVersionConfigModel> LoadEdmVersionConfig(string filename);
        Task SaveAppConfig(string filename, AppConfigModel model);
        Task SaveExportConfig(string filename, ExportConfigModel model);
    }
}
