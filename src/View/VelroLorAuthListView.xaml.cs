/*
 * Code-behind for the VelroLor login list; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace VelroLor.Edm.View
{
    public partial class VelroLorAuthListView : UserControl
    {
        public VelroLorAuthListView()
        {
            InitializeComponent();
        }
    }
}
