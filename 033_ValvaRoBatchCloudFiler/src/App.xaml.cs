using System.Windows;

namespace ValvaRo.BatchCloudFiler
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new BatchCloudFilingWindow(e.Args).Show();
        }
    }
}
