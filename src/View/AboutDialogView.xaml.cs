/*
 * Code-behind for the About dialog; the constructor only loads its XAML layout.
 */
using MahApps.Metro.Controls.Dialogs;

namespace VelroLor.Edm.View
{
    public partial class AboutDialogView : BaseMetroDialog
    {
        public AboutDialogView()
        {
            InitializeComponent();
        }
    }
}
