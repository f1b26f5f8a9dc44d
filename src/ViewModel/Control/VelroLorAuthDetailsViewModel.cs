/*
 * Child page for one VelroLorAuthModel entry, adding a command that hands a string from the view
 * to the operating system to open.
 */
using System.Diagnostics;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using VelroLor.Edm.Message;
using VelroLor.Edm.Model.Config;
using VelroLor.Edm.ViewModel.Common;


namespace VelroLor.Edm.ViewModel.Control
{
    public class VelroLorAuthDetailsViewModel : BaseWizardPage<VelroLorAuthModel>
    {
        #region model properties

        public RelayCommand<string> NavigateCommand { get; private set; }


        #endregion
        #region business actions

        public VelroLorAuthDetailsViewModel()
        {
            NavigateCommand = new RelayCommand<string>(OnNavigate);
        }

        private void OnNavigate(string url)
        {
            // Process.Start opens the string with its associated handler; a null parameter does
            // nothing.
            if (url != null) Process.Start(url);
        }
        #endregion
    }
}
