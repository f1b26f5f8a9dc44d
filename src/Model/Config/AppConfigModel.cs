/*
 * Holds application-wide settings: the saved lists of VelroLor and SQL Server logins, plus two
 * flags. All four properties are data members, so they round-trip through data contract
 * serialization, and each setter stores its value through SetProperty from the base type.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Model.Common;

namespace VelroLor.Edm.Model.Config
{
    [DataContract(Namespace = "")]
    public class AppConfigModel : BaseConfigModel
    {
        #region Instance Properties

        private bool _isSaveExport;
        private bool _isSkipSpecialConditions;
        /// <summary>
        /// Both lists start as empty instances, so a newly constructed config has no null list
        /// until a setter assigns one.
        /// </summary>
        private VelroLorAuthListModel _velroLorAuthItems = new VelroLorAuthListModel();
        private SqlServerAuthListModel _sqlServerAuthItems = new SqlServerAuthListModel();

        [DataMember]
        public VelroLorAuthListModel VelroLorAuthItems
        {
            get { return _velroLorAuthItems; }
            set { SetProperty( ref _velroLorAuthItems, value ); }
        }

        [DataMember]
        public SqlServerAuthListModel SqlServerAuthItems
        {
            get { return _sqlServerAuthItems; }
            set { SetProperty( ref _sqlServerAuthItems, value ); }
        }

        [DataMember]
        public bool IsSaveExport
        {
            get { return _isSaveExport; }
            set { SetProperty( ref _isSaveExport, value ); }
        }

        [DataMember]
        public bool IsSkipSpecialConditions
        {
            get { return _isSkipSpecialConditions; }
            set { SetProperty( ref _isSkipSpecialConditions, value ); }
        }

        #endregion
    }
}
