using System.Windows;

namespace ValvaRo.AutoDiscovery
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The first argument is compared ignoring case, so "performancechecker" also opens the
            // SharePoint window as a modal dialog instead of the main window.
            if (e.Args.Length > 0 && string.Equals(e.Args[0], "PerformanceChecker", System.StringComparison.OrdinalIgnoreCase))
            {
                var window = new SharePointWindow(true, null);
                window.ShowDialog();
            }
            else
            {
                // StartupUri is set only in this branch, so the main window does not also open
                // after the checker dialog.
                StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
            }
        }
    }
}
