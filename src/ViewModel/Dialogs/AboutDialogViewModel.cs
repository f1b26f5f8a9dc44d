/*
 * About dialog view model that shows the application version; its close command completes the
 * dialog Task set up by Init, so the code awaiting the dialog resumes.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MahApps.Metro.Controls.Dialogs;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Message;
using VelroLor.Edm.Properties;
using VelroLor.Edm.Service;
using VelroLor.Edm.ViewModel.Common;


namespace VelroLor.Edm.ViewModel.Dialogs
{
    public class AboutDialogViewModel : DialogViewModel
    {
        #region model properties

        private string _version = AppConstants.AppVersion;
        public RelayCommand CloseCommand { get; private set; }

        /// <summary>
        /// Starts as AppConstants.AppVersion; the setter raises no change notification, so bindings
        /// do not see later assignments.
        /// </summary>
        public string Version { get { return (_version); } set { _version = value; } }
        #endregion
        #region business actions

        public AboutDialogViewModel()
        {
            CloseCommand = new RelayCommand(OnClose);
        }

        public void OnClose()
        {
            Close();
        }
        
        #endregion
    }
}
