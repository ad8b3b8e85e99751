/*
 * Startup allows one running instance: the first instance shows the wizard through Manager.Show
 * and calls ReleaseMutex only after Show returns, while any later instance calls
 * SingleInstanceApplication.PostMessage and shuts down.
 */
using Pellenex.ValvaRo.BackupAndRestore.Model;
using System.Windows;

namespace Pellenex.ValvaRo.BackupAndRestore
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            SingleInstanceApplication.SetGuid("{C679B182-5DFE-4261-A472-997D16248FC8}");
            if (SingleInstanceApplication.IsFirst())
            {
                base.OnStartup(e);
                Manager.Show();
                SingleInstanceApplication.ReleaseMutex();
            }
            else
            {
                SingleInstanceApplication.PostMessage();
                Shutdown();
            }
        }
    }
}
