/*
 * View model for a progress dialog with an optional cancel button. Assigning Canceller decides
 * whether the button shows: a non-null source shows and enables it, and null hides and disables
 * it. Pressing the button disables it and signals the source on a separate thread, so any holder
 * of a token from that source sees the request.
 */
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MahApps.Metro.Controls.Dialogs;
using VelroLor.DataManager.Lib;
using VelroLor.DataManager.Lib.Message;
using VelroLor.Edm.Constants;
using VelroLor.Edm.Message;
using VelroLor.Edm.Properties;
using VelroLor.Edm.Service;
using VelroLor.Edm.ViewModel.Common;

namespace VelroLor.Edm.ViewModel.Dialogs
{
    public class ProgressDialogViewModel : DialogViewModel<MessageDialogResult>
    {
        #region model properties

        private string _message;
        private bool _isShowCancel;
        private bool _isEnableCancel;
        private CancellationTokenSource _canceller;

        public RelayCommand CancelCommand { get; private set; }

        public string Message 
        {
            get { return (_message); }
            set { Set(() => Message, ref _message, value); }
        }

        public bool IsShowCancel
        {
            get { return (_isShowCancel); }
            set { Set(() => IsShowCancel, ref _isShowCancel, value); }
        }

        public bool IsEnableCancel
        {
            get { return (_isEnableCancel); }
            // CanCancel reads this flag, so the command has to be re-queried whenever the flag
            // changes.
            set { Set(() => IsEnableCancel, ref _isEnableCancel, value); CancelCommand.RaiseCanExecuteChanged(); }
        }

        public CancellationTokenSource Canceller
        {
            get { return (_canceller); }
            set { Set(() => Canceller, ref _canceller, value); IsShowCancel = _canceller != null; IsEnableCancel = IsShowCancel; }
        }
        #endregion
        #region business actions

        public ProgressDialogViewModel()
        {
            CancelCommand = new RelayCommand(OnCancel, CanCancel);
        }

        public void OnCancel()
        {
            IsEnableCancel = false;
            // Captured locally so a later Canceller assignment does not change which source gets
            // cancelled; Cancel runs registered token callbacks synchronously, so it is kept off
            // the calling thread.
            var canceller = Canceller;
            new Thread(() => { canceller.Cancel(); }).Start();
        }

        public bool CanCancel()
        {
            return (IsEnableCancel && Canceller != null && !Canceller.IsCancellationRequested);
        }
        
        public void OnNegative()
        {
            Close(MessageDialogResult.Negative);
        }

        #endregion
    }
}
