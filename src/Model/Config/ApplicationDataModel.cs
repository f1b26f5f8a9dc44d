/*
 * Aggregates the application's configuration: three config file names that default to
 * FileConstants values, plus the app, EDM version, export and currency models. Every property
 * raises change notification through SetProperty when it is replaced. The four model properties
 * start null and stay null until something assigns them, so readers must check before use.
 */
using VelroLor.Edm.Constants;
using VelroLor.Edm.Model.Common;

namespace VelroLor.Edm.Model.Config
{
    public class ApplicationDataModel : DataContractObservableObject
    {
        #region fields

        /// <summary>
        /// The defaults come from FileConstants at construction; a setter can point any of the
        /// three at another file.
        /// </summary>
        private string _AppConfigFilename = FileConstants.FileAppConfig;
        private string _EdmConfigFilename = FileConstants.FileEdmConfig;
        private string _ExportConfigFilename = FileConstants.FileExportConfig;

        /// <summary>
        /// These four fields have no initializer, so they start null.
        /// </summary>
        private AppConfigModel _AppConfig;
        private EdmVersionConfigModel _EdmConfig;
        private ExportConfigModel _ExportConfig;
        /// <summary>
        /// Backs the property named EdmCurrency; the field name differs from the property name.
        /// </summary>
        private EdmCurrencyModel _EdmCurrencyModel;
        #endregion

        #region properties
        public string AppConfigFilename
        {
            get => _AppConfigFilename;
            set => SetProperty(ref _AppConfigFilename, value);
        }
        public string ExportConfigFilename
        {
            get => _ExportConfigFilename;
            set => SetProperty(ref _ExportConfigFilename, value);
        }
        public string EdmConfigFilename
        {
            get => _EdmConfigFilename;
            set => SetProperty(ref _EdmConfigFilename, value);
        }
        public AppConfigModel AppConfig
        {
            get => _AppConfig;
            set => SetProperty(ref _AppConfig, value);
        }
        public ExportConfigModel ExportConfig
        {
            get => _ExportConfig;
            set => SetProperty(ref _ExportConfig, value);
        }
        public EdmVersionConfigModel EdmConfig
        {
            get => _EdmConfig;
            set => SetProperty(ref _EdmConfig, value);
        }
        public EdmCurrencyModel EdmCurrency
        {
            get => _EdmCurrencyModel;
            set => SetProperty(ref _EdmCurrencyModel, value);
        }
        #endregion
    }
}
