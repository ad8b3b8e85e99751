/*
 * Lets the user start a new discovery-location setup or reopen a saved one. New closes this window
 * and opens the paths window modally. Open asks for a .txt file from the temp AutoDiscovery
 * folder, reads it, and chooses the file-system or SharePoint window from markers in its text. A
 * missing folder, no selected file, or no matching marker pair is logged and shown as an error.
 */
using System.IO;
using System.Windows;
using ValvaRo.AutoDiscovery.Utilities;
using Pellenex.Diagnostics;

namespace ValvaRo.AutoDiscovery
{
    /// <summary>
    /// Interaction logic for AutoDiscoveryLocationsSetupWindow.xaml
    /// </summary>
    public partial class AutoDiscoveryLocationsSetupWindow : System.Windows.Window
    {
        public AutoDiscoveryLocationsSetupWindow()
        {
            InitializeComponent();
        }

        private void NewButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closing first removes this window while the modal paths window runs, and the handler
            // still continues after Close.
            Close();

            new AutoDiscoveryPathsWindow() { WindowStartupLocation = WindowStartupLocation.CenterScreen }.ShowDialog();
        }

        private void OpenButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            OpenFileWindow();
        }

        private void OpenFileWindow()
        {
            // Path.GetTempPath returns a path ending in a separator, so plain concatenation gives
            // ...\Temp\ValvaRo\AutoDiscovery.
            var directory = Path.GetTempPath() + "ValvaRo\\AutoDiscovery";

            if (!Directory.Exists(directory))
            {
                SetupBuilderLogger.Instance.Log($"OpenFileWindow error", "AutoDiscovery folder does not exist", ReportLevelType.error);
                System.Windows.MessageBox.Show("AutoDiscovery folder does not exist.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // retrieve the selected file name
            string selectedFilePath = string.Empty;
            using (System.Windows.Forms.OpenFileDialog file = new System.Windows.Forms.OpenFileDialog())
            {
                file.Filter = "Text|*.txt";
                file.InitialDirectory = directory;
                if (file.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    selectedFilePath = file.FileName;
                }
            }

            // Cancelling the dialog leaves the path empty, so a cancel is reported through this
            // error branch.
            if (selectedFilePath == null || string.IsNullOrEmpty(selectedFilePath))
            {
                SetupBuilderLogger.Instance.Log($"OpenFileWindow error", "Failed to get file path", ReportLevelType.error);
                System.Windows.MessageBox.Show("Failed to get file path.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            string fileText = File.ReadAllText(selectedFilePath);

            SetupBuilderLogger.Instance.Log(
                "Open file path",
                selectedFilePath,
                ReportLevelType.info);

            // A file counts as a file-system setup only if it has both a Directory and a Folder
            // marker, each with or without a space before the pipe. This check runs before the
            // SharePoint one, so a file with all four markers opens as file-system.
            if (fileText.Contains("Directory|") || fileText.Contains("Directory |"))
                if (fileText.Contains("Folder|") || fileText.Contains("Folder |"))
                {
                    new FileSystemWindow(selectedFilePath) { WindowStartupLocation = WindowStartupLocation.CenterScreen }.ShowDialog();
                    return;
                }

            if (fileText.Contains("Site|") || fileText.Contains("Site |"))
                if (fileText.Contains("DocLib|") || fileText.Contains("DocLib |"))
                {
                    new SharePointWindow(false, selectedFilePath) { WindowStartupLocation = WindowStartupLocation.CenterScreen }.ShowDialog();
                    return;
                }

            SetupBuilderLogger.Instance.Log($"OpenFileWindow error", "File selected is not applicable", ReportLevelType.error);
            System.Windows.MessageBox.Show("File selected is not applicable.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
