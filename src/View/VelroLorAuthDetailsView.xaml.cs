/*
 * Code-behind for the VelroLor login details page; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace VelroLor.Edm.View
{
    public partial class VelroLorAuthDetailsView : UserControl
    {
        public VelroLorAuthDetailsView()
        {
            InitializeComponent();
        }
    }
}
