/*
 * Code-behind for the message dialog; the constructor only loads its XAML layout.
 */
using MahApps.Metro.Controls.Dialogs;

namespace VelroLor.Edm.View
{
    public partial class MessageDialogView : BaseMetroDialog
    {
        public MessageDialogView()
        {
            InitializeComponent();
        }
    }
}
