/*
 * Base for GUID-identified list items: each instance gets a fresh GUID string, which is
 * serialized, while Label has no DataMember and only derived types can set it.
 */
using System;
using System.Runtime.Serialization;

namespace VelroLor.Edm.Model.Common
{
    [DataContract(Namespace = "")]
    public class BaseGuidItem : DataContractObservableObject
    {
        private string _label;
        private string _guid = System.Guid.NewGuid().ToString();

        [DataMember]
        public string Guid
        {
            get => _guid;
            set => SetProperty(ref _guid, value);
        }

        public string Label
        {
            get => _label;
            protected set => SetProperty(ref _label, value);
        }
    }
}
