/*
 * Code-behind for the currency page; the constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace VelroLor.Edm.View
{
    public partial class ChooseCurrencyView : UserControl
    {
        public ChooseCurrencyView()
        {
            InitializeComponent();
        }
    }
}
