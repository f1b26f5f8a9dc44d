/*
 * Holds the settings of one export run: a single VelroLor login, a single SQL Server login and the
 * EDM export target. EdmExportModel groups the target database, the portfolio list and the
 * currency choice. Its Currency and IsEdmConversion properties are the serialized, flattened view
 * of CurrencyModel, which is not itself serialized.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Windows;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Model.Common;

namespace VelroLor.Edm.Model.Config
{
    [DataContract(Namespace = "")]
    public class EdmExportModel : DataContractObservableObject
    {
        #region Instance Variables

        /// <summary>
        /// The database and the portfolio list start as empty instances, unlike the currency model.
        /// </summary>
        private EdmDatabaseModel _edmDatabase = new EdmDatabaseModel();
        private ObservableCollection<PortfolioItemModel> _portfolios = new ObservableCollection<PortfolioItemModel>();
        private EdmCurrencyModel _currencyModel;

        #endregion

        #region Instance Properties

        [DataMember]
        public EdmDatabaseModel EdmDatabase
        {
            get { return _edmDatabase; }
            set { SetProperty( ref _edmDatabase, value ); }
        }

        [DataMember]
        public ObservableCollection<PortfolioItemModel> Portfolios
        {
            get { return _portfolios; }
            set { SetProperty( ref _portfolios, value ); }
        }

        /// <summary>
        /// Null while CurrencyModel is null, and only the setter creates it.
        /// </summary>
        [DataMember]
        public string Currency
        {
            get { return _currencyModel != null ? _currencyModel.CountryCurrencyName : null; }
            set
            {
                // Reuses the current model or creates one, so Currency and IsEdmConversion written
                // in either order on load end up in the same EdmCurrencyModel. Reassigning
                // CurrencyModel then passes the model through SetProperty.
                var item = CurrencyModel ?? new EdmCurrencyModel();
                item.CountryCurrencyName = value;
                CurrencyModel = item;
            }
        }

        [DataMember]
        public bool IsEdmConversion
        {
            // Same null rule as Currency: false before either setter runs.
            get { return _currencyModel != null && _currencyModel.IsEdmConversion; }
            set
            {
                var item = CurrencyModel ?? new EdmCurrencyModel();
                item.IsEdmConversion = value;
                CurrencyModel = item;
            }
        }

        /// <summary>
        /// Not a data member; it is persisted only through Currency and IsEdmConversion.
        /// </summary>
        public EdmCurrencyModel CurrencyModel
        {
            get { return _currencyModel; }
            set { SetProperty( ref _currencyModel, value ); }
        }

        #endregion
    }

    [DataContract(Namespace = "")]
    public class ExportConfigModel : BaseConfigModel
    {
        #region Instance Properties
        /// <summary>
        /// The export, VelroLor and SQL Server parts start as new empty instances rather than null.
        /// </summary>
        private EdmExportModel _edmExport = new EdmExportModel();
        private VelroLorAuthModel _velroLorAuthItem = new VelroLorAuthModel();
        private SqlServerAuthModel _sqlServerAuthItem = new SqlServerAuthModel();

        [DataMember]
        public VelroLorAuthModel VelroLorAuthItem
        {
            get { return _velroLorAuthItem; }
            set { SetProperty( ref _velroLorAuthItem, value ); }
        }

        [DataMember]
        public SqlServerAuthModel SqlServerAuthItem
        {
            get { return _sqlServerAuthItem; }
            set { SetProperty( ref _sqlServerAuthItem, value ); }
        }

        [DataMember]
        public EdmExportModel EdmExport
        {
            get { return _edmExport; }
            set { SetProperty( ref _edmExport, value ); }
        }

        #endregion
    }
}
