using System.Windows.Controls;
using VelroLor.Edm.ViewModel.Page;

namespace VelroLor.Edm.View
{
    public partial class AvailableEdmsView : UserControl
    {
        public AvailableEdmsView()
        {
            InitializeComponent();
        }

        // A typed name changes whether Validate and Next are allowed; the page re-queries them.
        private void OnNameChanged(object sender, TextChangedEventArgs e)
        {
            (DataContext as AvailableEdmsViewModel)?.NameChangedEventCommand.Execute(null);
        }
    }
}
