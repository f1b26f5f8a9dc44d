using System.Windows;
using System.Windows.Controls;
using VelroLor.Edm.ViewModel;
using MahApps.Metro.Controls;

namespace VelroLor.Edm
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow {
        public MainWindow() {
            InitializeComponent();

            // Shared view models are released as the window begins closing, before it disappears.
            Closing += (s, e) => ViewModelLocator.Cleanup();
        }
    }
}
