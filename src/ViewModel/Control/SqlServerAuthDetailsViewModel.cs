/*
 * Child page that edits one SQL Server login entry; its Model is the entry selected in the list
 * page, and the only thing it adds is the set of authentication type choices.
 */
using System.Collections.ObjectModel;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using VelroLor.Edm.Message;
using VelroLor.Edm.Model.Config;
using VelroLor.Edm.ViewModel.Common;


namespace VelroLor.Edm.ViewModel.Control
{
    public class SqlServerAuthDetailsViewModel : BaseWizardPage<SqlServerAuthModel>
    {
        #region model properties

        /// <summary>
        /// Offers the trusted, Windows and SQL authentication types, in that order.
        /// </summary>
        private ObservableCollection<string> _ValidAuthTypes = new ObservableCollection<string>(new[] { SqlServerAuthModel.AUTH_TRUSTED, SqlServerAuthModel.AUTH_WINDOWS, SqlServerAuthModel.AUTH_SQL });
        public ObservableCollection<string> ValidAuthTypes { get { return (_ValidAuthTypes); } set { Set(() => ValidAuthTypes, ref _ValidAuthTypes, value); } }


        #endregion
        #region business actions

        public SqlServerAuthDetailsViewModel()
        {
        }

    
        #endregion
    }
}
