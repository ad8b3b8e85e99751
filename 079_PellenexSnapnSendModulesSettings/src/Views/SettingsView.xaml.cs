/*
 * Code-behind for the settings view: it uses the injected SettingsViewModel as DataContext so
 * bindings reach its properties and commands, and the close handler closes the hosting window.
 */
using System.Windows;
using Pellenex.SnapnSend.Modules.Settings.ViewModels;

namespace Pellenex.SnapnSend.Modules.Settings.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView
    {
        public SettingsView(SettingsViewModel vm)
        {
            InitializeComponent();

            this.DataContext = vm;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
