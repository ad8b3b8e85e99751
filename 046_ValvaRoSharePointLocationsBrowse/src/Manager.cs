using System.Windows;

namespace ValvaRo.SharePointLocationsBrowser
{
    /// <summary>
    /// A manager class used to implication the locations browser.
    /// </summary>
    public static class Manager
    {
        /// <summary>
        /// The shortened selected document path.
        /// </summary>
        public static string ShortenedSelectedPath;

        /// <summary>
        /// Shows the sharepoint folder picker.
        /// </summary>
        /// <param name="parentWindow">The parent window of the popup window</param>
        /// <returns>The full path of sharepoint folder if selected from the list else null in case the action is cancelled.</returns>
        public static string SharePointFolderPicker(Window parentWindow)
        {
            // Cleared first so a cancelled dialog never leaves a shortened path from an earlier
            // pick.
            ShortenedSelectedPath = string.Empty;
            MainWindow sharePointBrowserWindow = new MainWindow();
            // The third argument is the file filter; folder pickers pass an empty string because
            // files are not chosen.
            using (MainWindowViewModel viewModel = new MainWindowViewModel(LocationProtocol.SharePoint, true, string.Empty))
            {
                sharePointBrowserWindow.Owner = parentWindow;
                sharePointBrowserWindow.DataContext = viewModel;
                // Show the window as a dialog
                if (sharePointBrowserWindow.ShowDialog() == true && !string.IsNullOrEmpty(viewModel.SelectedSharePointFolderPath))
                {
                    // Only copied on OK with a non-empty path, so ShortenedSelectedPath stays
                    // empty whenever nothing was chosen.
                    ShortenedSelectedPath = viewModel.ShortenedSelectedPath;
                }
                // Returned even when the dialog was cancelled, so callers get whatever the view
                // model holds at that point.
                return viewModel.SelectedSharePointFolderPath;
            }
        }

        /// <summary>
        /// Selecting SharepoitFile
        /// </summary>
        /// <param name="parentWindow"></param>
        /// <returns></returns>
        public static string SharePointFilePicker(Window parentWindow, string filefilter = "")
        {
            // Same flow as the folder picker, but false selects file mode and filefilter is passed
            // on to the view model.
            ShortenedSelectedPath = string.Empty;
            MainWindow sharePointBrowserWindow = new MainWindow();
            using (MainWindowViewModel viewModel = new MainWindowViewModel(LocationProtocol.SharePoint, false, filefilter))
            {
                sharePointBrowserWindow.Owner = parentWindow;
                sharePointBrowserWindow.DataContext = viewModel;
                // Show the window as a dialog
                if (sharePointBrowserWindow.ShowDialog() == true && !string.IsNullOrEmpty(viewModel.SelectedSharePointFolderPath))
                {
                    ShortenedSelectedPath = viewModel.ShortenedSelectedPath;
                }
                return viewModel.SelectedSharePointFolderPath;
            }
        }

        /// <summary>
        /// Shows the OneDrive folder picker.
        /// </summary>
        /// <param name="parentWindow">The parent window of the popup window</param>
        /// <returns>The full path of OneDrive folder if selected from the list else null in case the action is cancelled.</returns>
        public static string OneDriveFolderPicker(Window parentWindow)
        {
            // Uses the OneDrive protocol; ShortenedSelectedPath is a static shared by all three
            // pickers, so only the last call's value survives.
            ShortenedSelectedPath = string.Empty;
            MainWindow sharePointBrowserWindow = new MainWindow();
            using (MainWindowViewModel viewModel = new MainWindowViewModel(LocationProtocol.OneDrive, true, string.Empty))
            {
                sharePointBrowserWindow.Owner = parentWindow;
                sharePointBrowserWindow.DataContext = viewModel;
                // Show the window as a dialog
                if (sharePointBrowserWindow.ShowDialog() == true && !string.IsNullOrEmpty(viewModel.SelectedSharePointFolderPath))
                {
                    ShortenedSelectedPath = viewModel.ShortenedSelectedPath;
                }
                return viewModel.SelectedSharePointFolderPath;
            }
        }
    }
}
