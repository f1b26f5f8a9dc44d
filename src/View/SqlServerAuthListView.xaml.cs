/*
 * Code-behind for the SQL Server login list; the constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace VelroLor.Edm.View
{
    public partial class SqlServerAuthListView : UserControl
    {
        public SqlServerAuthListView()
        {
            InitializeComponent();
        }
    }
}
