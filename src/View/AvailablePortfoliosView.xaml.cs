/*
 * Code-behind for the portfolio list page; the constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace VelroLor.Edm.View
{
    public partial class AvailablePortfoliosView : UserControl
    {
        public AvailablePortfoliosView()
        {
            InitializeComponent();
        }
    }
}
