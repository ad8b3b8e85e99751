using Microsoft.WindowsAPICodePack.Dialogs;

using Pellenex.ValvaRo.Preferences.Logger;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;

using Common.Locations;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Class that handles all Config operations for the preferences.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Default FileName for AdminEmail Config file
        /// </summary>
        public const string AdminEmailCfgFileName = "AdminEmailFiling.cfg";

        /// <summary>
        /// Default FileName for Collections Txt file
        /// </summary>
        public const string CollectionsTxtFileName = "Collections.txt";

        /// <summary>
        /// This is used to hold the default path of sample config files (AdminEmailFiling and Collections)
        /// </summary>
        private static string sampleConfigFolderpath;

        /// <summary>
        /// Initializes static members of the <see cref="Utilities"/> class.
        /// </summary>
        static Utilities() 
        {
            // Sample files are looked up under the installation directory, in "Sample\ValvaRo
            // Config", as a fixed path set once per process.
            sampleConfigFolderpath = System.IO.Path.Combine(Locator.InstallationDirectory, "Sample", "ValvaRo Config");
        }

        /// <summary>
        /// Checks whether the config file exists.
        /// </summary>
        /// <param name="configFilePath">The config file path</param>
        /// <returns>Returns true if the config file exists, else false</returns>
        public static bool ConfigFileExists(string configFilePath)
        {
            bool result = false;
            // A null or empty path returns false without consulting any config manager.
            if (!string.IsNullOrEmpty(configFilePath))
            {
                ConfigManager configManager = ConfigManager.GetConfigManager(configFilePath);
                char[] delimeters = { '/', '\\' };
                // With no '/' or '\' the index is -1 and Substring throws, so the path must
                // include a folder.
                int removeFileNameIndex = configFilePath.LastIndexOfAny(delimeters);
                string folderpath = configFilePath.Substring(0, removeFileNameIndex);
                string fileName = configFilePath.Substring(removeFileNameIndex + 1);
                result = configManager.FileExists(folderpath, fileName);
            }

            return result;
        }

        /// <summary>
        /// Opens the Windows File Browser dialog for selecting a folder.
        /// </summary>
        /// <returns>Returns the path to the selected folder, or an empty string if none is selected.</returns>
        public static string OpenBrowser()
        {
            PreferencesLogger.Instance.Log("Opening File browser dialog", string.Empty, Diagnostics.ReportLevelType.Minimal);
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            dialog.Multiselect = false;
            dialog.Title = "Select folder";
            CommonFileDialogResult result = dialog.ShowDialog();

            if (result == CommonFileDialogResult.Ok)
            {
                string folderPath = dialog.FileName;
                return folderPath;
            }
            else
            {
                // Cancelling or closing the dialog gives an empty string, not null.
                return string.Empty;
            }
        }

        /// <summary>
        /// Creates the AdminEmailFiling.cfg file in path.
        /// </summary>
        /// <param name="path">The path in which the file is to be created</param>
        /// <returns> Returns true if the file is created, else false</returns>
        public static bool CreateAdminConfigFile(string path)
        {
            PreferencesLogger.Instance.Log("Creating Congfig file from backup if it doesn't exist", string.Empty, Diagnostics.ReportLevelType.Minimal);
            return CreateDefaultFile(path, AdminEmailCfgFileName);
        }

        /// <summary>
        /// Creates the Collections.txt file in path.
        /// </summary>
        /// <param name="path">The path in which the file is to be created</param>
        /// <returns> Returns true if the file is created, else false</returns>
        public static bool CreateCollectionsTxtFile(string path)
        {
            PreferencesLogger.Instance.Log("Creating collections.txt from backup if it doesn't exist", string.Empty, Diagnostics.ReportLevelType.Minimal);
            return CreateDefaultFile(path, CollectionsTxtFileName);
        }

        /// <summary>
        /// Creates File in path.
        /// </summary>
        /// <param name="path">The path in which the file is to be created</param>
        /// <param name="fileName">File name and extension of file to be created</param>
        /// <returns> Returns true if the file is created, else false</returns>
        private static bool CreateDefaultFile(string path, string fileName)
        {
            bool result = false;
            ConfigManager configManager = ConfigManager.GetConfigManager(path);
            // An existing file is never overwritten; it is reported as success.
            if (configManager.FileExists(path, fileName))
            {
                PreferencesLogger.Instance.Log("The file already exists", path + "\\" + fileName, Diagnostics.ReportLevelType.Minimal);
                result = true;
            }
            else
            {
                PreferencesLogger.Instance.Log("Creating the file as it doesn't exist", path + "\\" + fileName, Diagnostics.ReportLevelType.Minimal);
                var temppath = System.IO.Path.Combine(sampleConfigFolderpath, fileName);
                // The file is copied from the installed sample of the same name, so creation fails
                // if that sample is missing.
                result = configManager.CreateFile(temppath, path, fileName);
                PreferencesLogger.Instance.Log("File creation: " + (result ? "success" : "failure"), path + "\\" + fileName, Diagnostics.ReportLevelType.Minimal);
            }

            return result;
        }
    }
}
