/*
 * Code-behind for the export summary page; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace VelroLor.Edm.View
{
    public partial class ExportSummaryView : UserControl
    {
        public ExportSummaryView()
        {
            InitializeComponent();
        }
    }
}
