/*
 * Describes the supported EDM versions. Each EdmVersionItemModel names a model type, the regular
 * expressions that accept a version string, its value translators and the relative paths of its
 * SQL and import-config files; every path setter also stores that path combined with
 * FileConstants.FolderEdmVersion. EdmVersionConfigModel holds the list of items and picks the one
 * that fits a given version and model. The serializer calls these setters on load, which fills the
 * derived full paths and compiled patterns.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Model.Common;

namespace VelroLor.Edm.Model.Config
{
    [DataContract(Namespace = "")]
    public class EdmVersionItemModel : DataContractObservableObject
    {
        #region Instance Variables

        private ObservableCollection<EdmVersionTranslatorItemModel> _translators = 
            new ObservableCollection<EdmVersionTranslatorItemModel>();
        private ObservableCollection<string> _validVersions = 
            new ObservableCollection<string>();
        private string _modelType;
        private string _pathSqlLocation;
        private string _pathSqlPolicy;
        private string _pathImportConfig;
        private string _pathSqlCurrency;
        private string _pathSqlMaxNumberOfSc;
        private string _pathSqlReinsurance;

        #endregion

        #region Instance Properties

        [DataMember]
        public string ModelType
        {
            get { return _modelType; }
            set { SetProperty( ref _modelType, value ); }
        }

        [DataMember]
        public ObservableCollection<string> ValidVersions
        {
            get { return _validVersions; }
            set
            {
                SetProperty( ref _validVersions, value ); 
                // Compiles each pattern into a new collection that replaces ValidVersionRegExes.
                // Only assigning a whole collection rebuilds it, so adding strings to the current
                // ValidVersions leaves the compiled patterns unchanged. A malformed pattern makes
                // the Regex constructor throw ArgumentException, and a null collection yields an
                // empty pattern list.
                var ret = new ObservableCollection<Regex>();
                if( _validVersions != null )
                    foreach( var exp in _validVersions )
                        ret.Add( new Regex( exp ) );
                ValidVersionRegExes = ret;
            }
        }

        [DataMember]
        public ObservableCollection<EdmVersionTranslatorItemModel> Translators
        {
            get { return _translators; }
            set { SetProperty( ref _translators, value ); }
        }

        [DataMember]
        public string PathSqlLocation
        {
            get { return _pathSqlLocation; }
            set
            {
                SetProperty( ref _pathSqlLocation, value );
                // Path.Combine returns the value unchanged when it is already rooted, so an
                // absolute path bypasses FolderEdmVersion; a relative value such as
                // Sql\Location.sql becomes FolderEdmVersion\Sql\Location.sql. A null value makes
                // Path.Combine throw ArgumentNullException. The other path setters follow the same
                // rule.
                FullPathSqlLocation = Path.Combine( FileConstants.FolderEdmVersion, _pathSqlLocation );
            }
        }

        [DataMember]
        public string PathSqlPolicy
        {
            get { return _pathSqlPolicy; }
            set
            {
                SetProperty( ref _pathSqlPolicy, value );
                FullPathSqlPolicy = Path.Combine( FileConstants.FolderEdmVersion, _pathSqlPolicy );
            }
        }

        [DataMember]
        public string PathImportConfig
        {
            get { return _pathImportConfig; }
            set
            {
                SetProperty( ref _pathImportConfig, value );
                FullPathImportConfig = Path.Combine( FileConstants.FolderEdmVersion, _pathImportConfig );
            }
        }

        [DataMember]
        public string PathSqlCurrency
        {
            get { return _pathSqlCurrency; }
            set
            {
                SetProperty( ref _pathSqlCurrency, value );
                FullPathSqlCurrency = Path.Combine( FileConstants.FolderEdmVersion, _pathSqlCurrency );
            }
        }

        [DataMember]
        public string PathSqlMaxNumberOfSc
        {
            get { return _pathSqlMaxNumberOfSc; }
            set
            {
                SetProperty( ref _pathSqlMaxNumberOfSc, value );
                FullPathSqlMaxNumberOfSc = Path.Combine( FileConstants.FolderEdmVersion, _pathSqlMaxNumberOfSc );
            }
        }

        [DataMember]
        public string PathSqlReinsurance
        {
            get { return _pathSqlReinsurance; }
            set
            {
                SetProperty( ref _pathSqlReinsurance, value );
                FullPathSqlReinsurance = Path.Combine( FileConstants.FolderEdmVersion, _pathSqlReinsurance );
            }
        }


        /// <summary>
        /// Written only by the matching Path setter above, so each of these stays null until that
        /// setter runs.
        /// </summary>
        public string FullPathImportConfig { get; private set; }
        public string FullPathSqlLocation { get; private set; }
        public string FullPathSqlPolicy { get; private set; }
        public string FullPathSqlCurrency { get; private set; }
        /// <summary>
        /// Nothing assigns FullPathSqlLocationSc or FullPathSqlPolicySc, so both stay null.
        /// </summary>
        public string FullPathSqlLocationSc { get; private set; }
        public string FullPathSqlPolicySc { get; private set; }
        public string FullPathSqlMaxNumberOfSc { get; private set; }
        public string FullPathSqlReinsurance { get; private set; }

        /// <summary>
        /// This stays null until ValidVersions is assigned, and FindConfigForVersion then finds
        /// no pattern of that entry.
        /// </summary>
        public ObservableCollection<Regex> ValidVersionRegExes { get; private set; }

        #endregion
    }

    [DataContract(Namespace = "")]
    public class EdmVersionConfigModel : BaseConfigModel
    {
        #region Instance Variables

        /// <summary>
        /// Starts empty; FindConfigForVersion searches it in list order.
        /// </summary>
        private ObservableCollection<EdmVersionItemModel> _edmVersions = new ObservableCollection<EdmVersionItemModel>();

        #endregion

        #region Instance Properties

        [DataMember]
        public ObservableCollection<EdmVersionItemModel> EdmVersions
        {
            get { return _edmVersions; }
            set { SetProperty( ref _edmVersions, value ); }
        }

        #endregion

        #region Instance Methods

        public EdmVersionItemModel FindConfigForVersion( string version, string modelName )
        {
            // Keeps the items whose ModelType equals modelName exactly, which is case-sensitive.
            // It then returns the first of them, in list order, that has any pattern matching
            // version, or null if none does. Each item needs a non-null ModelType, or Equals
            // throws. For example, item A with ^14\. and item B with ^14\.0 both match 14.0.2, and
            // A wins because it comes first. An unanchored pattern can match anywhere in the
            // string.
            return (from c in EdmVersions.Where( config => config.ModelType.Equals( modelName ) ).ToList()
                from regex in c.ValidVersionRegExes ?? new ObservableCollection<Regex>()
                where regex.IsMatch( version )
                select c).FirstOrDefault();
        }
        #endregion
    }
}
