namespace VelroLor.Edm.ViewModel.Common
{
    /// <summary>
    /// A wizard page as MainViewModel drives it.
    /// </summary>
    public interface IWizardPage
    {
        string PageTitle { get; }
        void OnShowNext();
        void OnShowBack();
        bool CanNext();
        void OnNext();
        void OnBack();
        bool CanBack();
        bool IsCancelClose();
    }
}
