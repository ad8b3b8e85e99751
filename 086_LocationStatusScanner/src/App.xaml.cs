namespace LocationStatusScanner
{
    using System.Windows;
    using global::Common.Registry;

    /// <summary>
    /// Starts the scanner with its window when the location status scanner is allowed.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            if (!UserSettings.AllowLocationStatusScanner)
            {
                this.Shutdown();
                return;
            }

            StatusScannerModel model = new StatusScannerModel();
            new StatusScannerWindow { DataContext = model }.Show();
            model.Initialize();
        }
    }
}
