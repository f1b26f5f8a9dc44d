/*
 * Shows and hides MahApps Metro dialogs on the application's first MetroWindow. Each dialog view
 * is looked up by resource key in that window, its view model is reset with Init, and the view is
 * shown with accented, animated settings. Message and about dialogs hide any progress dialog
 * first, then wait for their view model's Task before hiding themselves, so their tasks finish
 * only once the dialog is dismissed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using VelroLor.Edm.ViewModel.Common;
using VelroLor.Edm.ViewModel.Dialogs;

namespace VelroLor.Edm.Service.Real
{
    internal class UiNotificationService : IUiNotificationService
    {
        /// <summary>
        /// Pairs a dialog view with its DataContext cast to IDialogViewModel. A new instance is
        /// built on every lookup.
        /// </summary>
        private class DialogContext
        {
            public BaseMetroDialog View;
            public IDialogViewModel ViewModel;
        }

        private const string AboutDialog = "AboutDialog";
        private const string MessageDialog = "MessageDialog";
        private const string ProgressDialog = "ProgressDialog";

        /// <summary>
        /// Set by ShowProgress and cleared by HideProgress, so repeated hide calls do nothing.
        /// </summary>
        private bool _isShowingProgress;

        public void CloseWindow()
        {
            System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault().Close();
        }

        public async Task<SkMessageDialogResult> ShowMessage(SkMessageDialogStyle style, string message,
            string title = null)
        {
            var searchDialog = GetDialogContext(MessageDialog);
            var viewModel = searchDialog.ViewModel as MessageDialogViewModel;

            viewModel.Message = message;
            viewModel.Title = title ?? "VelroLor Bridge ETL";
            viewModel.DialogStyle = style;

            return await ShowCustomDialog<SkMessageDialogResult>(searchDialog);
        }

        public async Task ShowProgress(string message, CancellationTokenSource canceller = null)
        {
            // The same progress view instance is about to be shown again, so any one already
            // showing is hidden first rather than stacked.
            if (_isShowingProgress)
            {
                await HideProgress();
            }
            _isShowingProgress = true;

            DialogContext searchDialog = GetDialogContext(ProgressDialog);
            var viewModel = searchDialog.ViewModel as ProgressDialogViewModel;

            viewModel.Message = message;
            viewModel.Canceller = canceller;
            
            // Unlike the other dialogs, this returns as soon as the dialog is shown, so the caller
            // keeps working until it calls HideProgress.
            await DoShowCustomDialog(searchDialog);
        }

        public Task HideProgress()
        {
            // When no progress dialog is showing this returns a completed task, which lets
            // ShowCustomDialog call it unconditionally.
            if (!_isShowingProgress)
                return Task.FromResult(false);
            _isShowingProgress = false;

            var searchDialog = GetDialogContext(ProgressDialog);

            return DialogManager.HideMetroDialogAsync(
                System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault(),
                searchDialog.View);
        }

        public Task ShowAbout()
        {
            return ShowCustomDialog(GetDialogContext(AboutDialog));
        }

        private DialogContext GetDialogContext(string name)
        {
            var view =
                System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault().Resources[name] as
                    BaseMetroDialog;
            var context = new DialogContext
            {
                View = view,
                ViewModel = view.DataContext as IDialogViewModel
            };

            // Init runs on every lookup, including the one HideProgress makes only to find the
            // view it hides.
            context.ViewModel.Init();
            return context;
        }

        private async Task ShowCustomDialog(DialogContext context)
        {
            await HideProgress();
            var metroWindow = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();

            await DoShowCustomDialog(context);

            await (context.ViewModel as DialogViewModel).Task;
            await DialogManager.HideMetroDialogAsync(metroWindow, context.View);
        }

        private async Task<TResult> ShowCustomDialog<TResult>(DialogContext context)
        {
            await HideProgress();
            var metroWindow = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();

            await DoShowCustomDialog(context);

            // The view model's Task completes with the user's result, and only after that is the
            // dialog hidden and the result returned.
            var result = await (context.ViewModel as DialogViewModel<TResult>).Task;
            await DialogManager.HideMetroDialogAsync(metroWindow, context.View);
            return result;
        }
        private async static Task DoShowCustomDialog(DialogContext context)
        {
            var metroWindow = System.Windows.Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
            var dialogSettings = new MetroDialogSettings
            {
                ColorScheme = MetroDialogColorScheme.Accented,
                AnimateHide = true,
                AnimateShow = true
            };

            await DialogManager.ShowMetroDialogAsync(metroWindow, context.View, dialogSettings);
        }
    }
}
