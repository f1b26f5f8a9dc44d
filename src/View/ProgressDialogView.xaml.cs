/*
 * Code-behind for the progress dialog; the constructor only loads its XAML layout.
 */
using MahApps.Metro.Controls.Dialogs;

namespace VelroLor.Edm.View
{
    public partial class ProgressDialogView : BaseMetroDialog
    {
        public ProgressDialogView()
        {
            InitializeComponent();
        }
    }
}
