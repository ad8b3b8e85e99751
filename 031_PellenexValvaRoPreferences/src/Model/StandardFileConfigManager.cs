using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using Pellenex.ValvaRo.Preferences.Logger;
using Pellenex.ValvaRo.Preferences.IO;
using System.Windows;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Manage the Administrative Configuration file read and write
    /// </summary>
    public class StandardFileConfigManager : ConfigManager
    {
        public StandardFileConfigManager(string fileName) : base(fileName)
        {
        }

        /// <summary>
        /// Get the Last modified time of the configuration file
        /// </summary>
        /// <returns>returns the last modified time, or null if the file is not found</returns>
        public override DateTime? GetConfigFileLastModifiedTime()
        {
            DateTime? modifiedTime = null;
            if (File.Exists(ConfigFilepath))
            {
                modifiedTime = File.GetLastWriteTimeUtc(ConfigFilepath);
                PreferencesLogger.Instance.Log("Retrieved the last modified time of file", modifiedTime.ToString());
            }
            else
            {
                PreferencesLogger.Instance.Log("Error in retrieving last modified time as the file couldn't be found", ConfigFilepath, Diagnostics.ReportLevelType.Info);
            }

            return modifiedTime;
        }

        /// <summary>
        /// Writes a temporary file, copies it over the config, then deletes the temporary file. If the
        /// copy fails, the existing config file is kept. Argument, IO and access errors are
        /// logged and rethrown, so false is never actually returned.
        /// </summary>
        public override bool SaveSettings(List<string> itemsList)
        {
            bool result = false;
            string tempPath = Path.GetTempPath();
            string tempFile = GetTempConfigFilePath();

            try
            {
                // write into a temporary file first
                File.WriteAllLines(tempFile, itemsList, Encoding.Unicode);
                PreferencesLogger.Instance.Log("Writing to temporary file path successful");

                // File.Copy with overwrite works whether or not the config exists, so the first
                // save also works and the existing config stays if the copy fails.
                File.Copy(tempFile, ConfigFilepath, true);
                PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "Copy to \"{0}\" successful", ConfigFilepath));

                // The temporary file is no longer needed once the config holds its content.
                File.Delete(tempFile);
                PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "Deleting temporary settings file \"{0}\" successful", tempFile));
                result = true;
            }
            catch (ArgumentException ex)
            {
                PreferencesLogger.Instance.Log("ArgumentException occured in SaveSettingsToFile method", ex, Diagnostics.ReportLevelType.Assert);
                throw;
            }
            catch (IOException ex)
            {
                PreferencesLogger.Instance.Log("IOException occured in SaveSettingsToFile method", ex, Diagnostics.ReportLevelType.Assert);
                throw;
            }
            catch (UnauthorizedAccessException ex)
            {
                PreferencesLogger.Instance.Log("UnauthorizedAccessException occured in SaveSettingsToFile method", ex, Diagnostics.ReportLevelType.Assert);
                throw;
            }

            return result;
        }

        public override string GetTextFomConfigFile()
        {
            // Throws if the file is missing; unlike the SharePoint manager it does not return
            // empty.
            return File.ReadAllText(ConfigFilepath);
        }

        public override bool FileExists(string folderpath, string filename)
        {
            string filepath = Path.Combine(folderpath, filename);
            return File.Exists(filepath);
        }

        public override bool CreateFile(string sourcefile, string targetfolder, string targetFileName)
        {
            PreferencesLogger.Instance.Log("Starting to create targetfile from sourcefile");
            bool ret = false;
            try
            {
                string targetfile = Path.Combine(targetfolder, targetFileName);
                // Copy does not overwrite, so an existing target raises IOException, which is
                // shown to the user and returns false.
                File.Copy(sourcefile, targetfile);
                ret = true;
            }
            catch (ArgumentException e)
            {
                PreferencesLogger.Instance.Log(e.Message, e, Diagnostics.ReportLevelType.Info);
                CustomMessageBox.Show(e.ToString(), "ValvaRo", MessageBoxIcon.Error);
            }
            catch (UnauthorizedAccessException e1)
            {
                PreferencesLogger.Instance.Log(e1.Message, e1, Diagnostics.ReportLevelType.Info);
                CustomMessageBox.Show(e1.ToString(), "ValvaRo", MessageBoxIcon.Error);
            }
            catch (IOException ex)
            {
                PreferencesLogger.Instance.Log(ex.Message, ex, Diagnostics.ReportLevelType.Info);
                CustomMessageBox.Show(ex.ToString(), "ValvaRo", MessageBoxIcon.Error);
            }

            return ret;
        }
    }
}
