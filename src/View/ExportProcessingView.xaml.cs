/*
 * Code-behind for the export progress page; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace VelroLor.Edm.View
{
    public partial class ExportProcessingView : UserControl
    {
        public ExportProcessingView()
        {
            InitializeComponent();
        }
    }
}
