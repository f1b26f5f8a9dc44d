/*
 * Holds organization details for a VelroLor login: feature flags for bridge, PEL and reinsurance,
 * row and column limits, and a user email. None of its properties is a data member, and neither is
 * VelroLorAuthModel.Organization, so these values are not saved with the login.
 */
using VelroLor.Edm.Constants;
using VelroLor.Edm.Model.Common;

namespace VelroLor.Edm.Model.Config
{
    public class VelroLorOrgModel : DataContractObservableObject
    {
        #region Instance Properties

        private bool _isBridgeEnabled;
        private bool _isPelEnabled;
        private long _maxColumns;
        private long _maxRows;
        private bool _isReinsuranceEnabled;
        private string _userEmail;

        /// <summary>
        /// Is ELMELIO Bridge Enabled?
        /// </summary>
        public bool IsBridgeEnabled
        {
            get { return _isBridgeEnabled; }
            set { SetProperty( ref _isBridgeEnabled, value ); }
        }

        /// <summary>
        /// Is PEL Enabled?
        /// </summary>
        public bool IsPelEnabled
        {
            get { return _isPelEnabled; }
            set { SetProperty( ref _isPelEnabled, value ); }
        }

        /// <summary>
        /// Both limits are long values that default to zero until assigned.
        /// </summary>
        public long MaxColumns
        {
            get { return _maxColumns; }
            set { SetProperty( ref _maxColumns, value ); }
        }

        public long MaxRows
        {
            get { return _maxRows; }
            set { SetProperty( ref _maxRows, value ); }
        }

        public string UserEmail
        {
            get { return _userEmail; }
            set { SetProperty( ref _userEmail, value ); }
        }

        public bool IsReinsuranceEnabled
        {
            get { return _isReinsuranceEnabled; }
            set { SetProperty( ref _isReinsuranceEnabled, value ); }
        }

        #endregion
    }
}
