/*
 * One portfolio offered for export: its name and id are data members and are serialized, while
 * IsSelected is selection state that is not saved.
 */
using System.Runtime.Serialization;
using VelroLor.Edm.Model.Common;

namespace VelroLor.Edm.Model.Config
{
    [DataContract( Namespace = "" )]
    public class PortfolioItemModel : DataContractObservableObject
    {
        #region Instance Properties

        private bool _isSelected;
        private string _portfolioId;
        private string _portfolioName;

        [DataMember]
        public string PortfolioName
        {
            get { return _portfolioName; }
            set { SetProperty( ref _portfolioName, value ); }
        }

        [DataMember]
        public string PortfolioId
        {
            get { return _portfolioId; }
            set { SetProperty( ref _portfolioId, value ); }
        }

        /// <summary>
        /// Not a data member, so every portfolio comes back unselected after a load.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty( ref _isSelected, value ); }
        }

        #endregion
    }
}
