/*
 * Abstract base for serializable config models: each instance copies the static ConfigVersion into
 * its serialized Version property when it is constructed.
 */
using System.Runtime.Serialization;

namespace VelroLor.Edm.Model.Common
{
    [DataContract(Namespace = "")]
    public abstract class BaseConfigModel : DataContractObservableObject
    {
        public static string ConfigVersion = "1.0";
        private string _version = ConfigVersion;
        [DataMember]
        public string Version
        {
            get => _version;
            set => SetProperty(ref _version, value);
        }
    }
}
