/*
 * Keeps one copy of the app per Windows session using a named mutex. A second launch shows a
 * notice and shuts down. The first instance releases and disposes the mutex on exit.
 */
using System.Windows;
using System.Threading;

namespace LarderDesk
{
    public partial class App : Application
    {
        private Mutex _singleInstanceMutex;
        private bool _ownsMutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            // With initiallyOwned true, createdNew reports whether this process got ownership.
            // Returning before base.OnStartup stops a second instance from raising Startup.
            _singleInstanceMutex = new Mutex(true, "Local\\LarderDesk.SingleInstance", out bool createdNew);
            _ownsMutex = createdNew;
            if (!createdNew)
            {
                MessageBox.Show("Larder Desk is already running.", "Larder Desk", MessageBoxButton.OK, MessageBoxImage.Information);
                Shutdown();
                return;
            }
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            if (_singleInstanceMutex != null)
            {
                // ReleaseMutex throws if the calling thread does not own the mutex, so only the
                // instance that created it releases it.
                if (_ownsMutex)
                {
                    _singleInstanceMutex.ReleaseMutex();
                }
                _singleInstanceMutex.Dispose();
            }
            base.OnExit(e);
        }
    }
}
