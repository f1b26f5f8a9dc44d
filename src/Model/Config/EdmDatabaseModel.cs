/*
 * Describes the EDM database chosen for an export. Only EdmName and EdmVersion are data members
 * and are serialized; ModelName, the matched version config and the two flags are runtime state
 * that is not saved.
 */
using System.Runtime.Serialization;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Model.Common;

namespace VelroLor.Edm.Model.Config
{
    [DataContract( Namespace = "" )]
    public class EdmDatabaseModel : DataContractObservableObject
    {
        #region Instance Properties

        private string _edmName;
        private string _edmVersion;
        private string _modelName;
        private EdmVersionItemModel _edmVersionConfig;
        private bool _isEdmVersionValid;
        private bool _isSelected;

        [DataMember]
        public string EdmName
        {
            get { return _edmName; }
            set { SetProperty( ref _edmName, value ); }
        }

        [DataMember]
        public string EdmVersion
        {
            get { return _edmVersion; }
            set { SetProperty( ref _edmVersion, value ); }
        }

        public string ModelName
        {
            get { return _modelName; }
            set { SetProperty( ref _modelName, value ); }
        }

        public EdmVersionItemModel EdmVersionConfig
        {
            get { return _edmVersionConfig; }
            set
            {
                SetProperty( ref _edmVersionConfig, value );
                // Keeps the flag in step with the config: null marks the version invalid and any
                // non-null config marks it valid. Setting IsEdmVersionValid directly afterwards
                // can make the two disagree.
                IsEdmVersionValid = _edmVersionConfig != null ;
            }
        }

        public bool IsEdmVersionValid
        {
            get { return _isEdmVersionValid; }
            set { SetProperty( ref _isEdmVersionValid, value ); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty( ref _isSelected, value ); }
        }

        #endregion
    }
}
