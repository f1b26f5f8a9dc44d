/*
 * Code-behind for the SQL Server login details page; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace VelroLor.Edm.View
{
    public partial class SqlServerAuthDetailsView : UserControl
    {
        public SqlServerAuthDetailsView()
        {
            InitializeComponent();
        }
    }
}
