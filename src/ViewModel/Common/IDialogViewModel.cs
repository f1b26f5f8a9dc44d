namespace VelroLor.Edm.ViewModel.Common
{
    /// <summary>
    /// A dialog's view model, initialised each time its view is shown.
    /// </summary>
    public interface IDialogViewModel
    {
        void Init();
    }
}
