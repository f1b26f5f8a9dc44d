/*
 * Base for wizard page view models: it holds the page's model and title and answers the wizard's
 * navigation hooks by broadcasting WizardMessages through the default messenger. Any property
 * change on a model that implements INotifyPropertyChanged sends UpdateBackNext. Subclasses
 * override the hooks to add checks or do work before navigating.
 */
using System.ComponentModel;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using VelroLor.Edm.Message;


namespace VelroLor.Edm.ViewModel.Common
{
    public abstract class BaseWizardPage<TModel> : ViewModelBase, IWizardPage where TModel: new()
    {
        #region model properties

        private TModel _model;
        public TModel Model
        {
            get { return (_model); }
            // The old model is detached before the new one is attached, so reassigning the same
            // instance does not subscribe twice.
            set { if (_model is INotifyPropertyChanged) (_model as INotifyPropertyChanged).PropertyChanged -= OnModelPropertyChanged;
                  Set(() => Model, ref _model, value);
                  if (_model is INotifyPropertyChanged) (_model as INotifyPropertyChanged).PropertyChanged += OnModelPropertyChanged;
                  // Runs on every assignment, even when Set found the value unchanged, so
                  // subclasses can rebuild their state from the model here.
                  OnModelUpdated();
            }
        }

        private string _pageTitle;
        public string PageTitle { get { return (_pageTitle); } set { Set(() => PageTitle, ref _pageTitle, value); } }
        #endregion
        #region IWizardPage methods

        public virtual void OnShowNext()
        {
            Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.EnableBackNext));
        }

        public virtual void OnShowBack()
        {
            Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.EnableBackNext));
        }

        public virtual bool CanNext()
        {
            return (true);
        }

        public virtual void OnNext()
        {
            Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.Next));
        }

        public virtual void OnBack()
        {
            Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.Back));
        }

        public virtual bool CanBack()
        {
            return (true);
        }

        public virtual bool IsCancelClose()
        {
            return (false);
        }

        #endregion
        #region business actions
        protected virtual void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Messenger.Default.Send(new WizardMessages(WizardMessages.Actions.UpdateBackNext));
        }

        protected virtual void OnModelUpdated()
        {
        }


        #endregion
    }
}
