using MahApps.Metro.Controls;
using VelroLor.Edm.ViewModel;

namespace VelroLor.Edm
{
    /// <summary>
    /// The wizard's window. Loaded and Closing are handed to the main view model's commands; the
    /// Closing args go along so the current page can refuse the close.
    /// </summary>
    public partial class MainWindow : MetroWindow {
        public MainWindow() {
            InitializeComponent();

            Loaded += (s, e) => Main.LoadedCommand.Execute(null);
            Closing += (s, e) =>
            {
                Main.ClosingCommand.Execute(e);
                // Shared view models are released as the window begins closing, unless a page refused it.
                if (!e.Cancel) ViewModelLocator.Cleanup();
            };
        }

        private MainViewModel Main => (MainViewModel)DataContext;
    }
}
