/*
 * Starts the WPF application only if no other copy holds the single-instance lock keyed by the
 * assembly's company and product. A second copy sends a wake message to the first copy and shuts
 * down. The first copy restores its main window when that message arrives.
 */
using System.Linq;
using System.Reflection;
using System.Windows;

namespace ElmeZa.UI
{
    public partial class App : Application
    {
        private SingleInstanceAppHelper _singleInstance;

        protected override void OnStartup(StartupEventArgs e)
        {
            _singleInstance =
                new SingleInstanceAppHelper(GetAssemblyCompanyAndProduct(), "SHOW", WakeUpMainWindow);

            if (!_singleInstance.TryStart())
            {
                _singleInstance.NotifyExistingInstance();
                Shutdown();
                return;
            }

            base.OnStartup(e);
        }

        private void WakeUpMainWindow()
        {
            // The wake callback runs on the pipe listener's thread-pool thread, so window changes
            // are marshalled to the UI thread.
            Dispatcher.Invoke(() =>
            {
                MainWindow.WindowState = WindowState.Normal;
                MainWindow.Show();
                MainWindow.Activate();
            });
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _singleInstance?.Dispose();
            base.OnExit(e);
        }

        private static string GetAssemblyCompanyAndProduct()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var company = assembly.GetCustomAttributes<AssemblyCompanyAttribute>().FirstOrDefault()?.Company ??
                          string.Empty;
            var product = assembly.GetCustomAttributes<AssemblyProductAttribute>().FirstOrDefault()?.Product ??
                          string.Empty;

            // For example, company Foo and product Bar give Foo_Bar; with neither set the result
            // is empty and the helper falls back to the assembly name.
            if (!string.IsNullOrEmpty(company) && !string.IsNullOrEmpty(product)) return company + "_" + product;
            if (!string.IsNullOrEmpty(company)) return company;
            return product;
        }
    }
}
