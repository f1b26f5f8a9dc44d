using System.Windows;
using GalaSoft.MvvmLight.Threading;

namespace VelroLor.Edm
{
    /// <summary>
    /// Starts MainWindow; the dispatcher helper is set up before any view model runs.
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            DispatcherHelper.Initialize();
        }
    }
}
