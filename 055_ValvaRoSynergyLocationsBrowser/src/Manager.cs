/*
 * Shows the location browser as a modal dialog owned by the given window and returns the chosen
 * folder path. Any exception during setup or display yields an empty string.
 */
using System.Windows;

namespace ValvaRo.SynergyLocationsBrowser
{
    public static class Manager
    {
        public static string Show(Window parentWindow)
        {
            try
            {
                var locationsWindow = new MainWindow();
                var viewModel = new MainWindowViewModel();
                locationsWindow.Owner = parentWindow;
                locationsWindow.DataContext = viewModel;
                locationsWindow.ShowDialog();
                // Empty after Cancel, or null if the window closed without either command.
                return viewModel.SynergyLocationPath;
            }
            catch (System.Exception)
            {
            }
            return string.Empty;
        }
    }
}
