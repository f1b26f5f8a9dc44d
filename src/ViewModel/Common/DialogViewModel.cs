/*
 * Two base classes that let code await a dialog: Init creates a fresh TaskCompletionSource, the
 * Task property exposes it, and Close completes it and then raises Closed. The generic form
 * carries the chosen result to the awaiting caller, while the plain form only signals completion.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.Controls.Dialogs;
using VelroLor.Edm.Message;


namespace VelroLor.Edm.ViewModel.Common
{
    public abstract class DialogViewModel : ViewModelBase, IDialogViewModel
    {
        #region IDialogViewModel methods
        private TaskCompletionSource<int> _tcs;
        public Task Task { get { return (_tcs.Task); } }

        /// <summary>
        /// Must run before Task or Close are used, and again before each reuse, because a
        /// TaskCompletionSource completes only once and SetResult throws on a second call.
        /// </summary>
        public virtual void Init()
        { 
            _tcs = new TaskCompletionSource<int>();
        }

        #endregion

        #region business actions

        public event EventHandler Closed;
        protected void Close()
        {
            _tcs.SetResult(0);
            var handler = Closed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #endregion
    }

    public abstract class DialogViewModel<TResult> : ViewModelBase, IDialogViewModel
    {
        #region IDialogViewModel methods
        private TaskCompletionSource<TResult> _tcs;
        public Task<TResult> Task { get { return (_tcs.Task); } }

        public virtual void Init()
        {
            _tcs = new TaskCompletionSource<TResult>();
        }

        #endregion

        #region business actions

        public event EventHandler Closed;
        protected void Close(TResult result)
        {
            _tcs.SetResult(result);
            var handler = Closed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        #endregion
    }
}
