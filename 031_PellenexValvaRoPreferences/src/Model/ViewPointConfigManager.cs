/*
 * Creates, checks, reads and saves a preferences config file kept in Viewpoint, using files in the
 * local temp folder to pass content to and from the Uploader and ViewpointManager calls. Paths
 * carry a case-insensitive "Viewpoint:" marker that each method strips before use. The read, save
 * and timestamp methods then split ConfigFilepath at its last slash or backslash into a parent
 * folder and a file name. Every public method catches all exceptions and logs them. It then
 * reports failure through its return value (false, null or an empty string) instead of throwing.
 */
using ValvaRo.Viewpoint;
using ValvaRo.Viewpoint.SearchUtilities;
using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// ViewPointConfigManager
    /// </summary>
    public class ViewPointConfigManager : ConfigManager
    {
        /// <summary>
        /// config manager intialzer
        /// </summary>
        /// <param name="fileName">fileName</param>
        public ViewPointConfigManager(string fileName)
            : base(fileName)
        {
        }

        /// <summary>
        /// Create ViewPoint FIle
        /// </summary>
        /// <param name="sourcefile">source file</param>
        /// <param name="targetfolder">target folder</param>
        /// <param name="targetFileName">target file name</param>
        /// <returns></returns>
        public override bool CreateFile(string sourcefile, string targetfolder, string targetFileName)
        {
            PreferencesLogger.Instance.Log("Starting to create viewpoint file from sourcefile: " + targetFileName, targetfolder, Diagnostics.ReportLevelType.Info);
            bool status = false;

            try
            {
                ///create a file in temp location to read the content
                string tempConfigFilepath = Path.Combine(Path.GetTempPath(), targetFileName);
                // The source is copied into the temp folder under the target's name, so the
                // uploaded file carries targetFileName. Overwrite is allowed, so an earlier copy
                // with that name does not block it.
                File.Copy(sourcefile, tempConfigFilepath, true);
                Uploader.Upload(targetfolder, tempConfigFilepath, targetFileName, false);
                // status becomes true only when both the copy and the upload return without
                // throwing.
                status = true;
            }
            catch (Exception ex)
            {
                // Unlike the other methods here, which only log, this failure is also shown to the
                // user in a message box.
                CustomMessageBox.Show("Unable to create viewpoint file: " + ex.Message, "ValvaRo", MessageBoxIcon.Error);
                PreferencesLogger.Instance.Log("Unable to upload to viewpoint: " + targetFileName, ex, Diagnostics.ReportLevelType.Error);
            }

            // This runs after the catch on both paths, so every call leaves a final Success or
            // Failed entry.
            PreferencesLogger.Instance.Log("Upload into viewpoint: " + (status ? "Success" : "Failed"), targetFileName, Diagnostics.ReportLevelType.Info);
            return status;
        }

        /// <summary>
        /// Check if View Point file exists
        /// </summary>
        /// <param name="folderpath">folderpath</param>
        /// <param name="filename">filename</param>
        /// <returns></returns>
        public override bool FileExists(string folderpath, string filename)
        {
            bool status = false;

            try
            {
                Regex regex = new System.Text.RegularExpressions.Regex("Viewpoint:", RegexOptions.IgnoreCase);
                // Replace removes every occurrence of the marker, not only a leading one, in any
                // letter case: "VIEWPOINT:/Sales" becomes "/Sales".
                folderpath = regex.Replace(folderpath, string.Empty);
                // The adapter and the lookup use the whole folder path as given, because the file
                // name arrives as a separate argument.
                ViewpointAdapter adapter = new ViewpointAdapter(folderpath);
                ViewpointManager manager = new ViewpointManager(adapter);
                var result = manager.GetViewPointItem(folderpath, filename);

                if (result != null)
                {
                    status = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged only as a warning and leaves status false, so a failed
                // lookup and a missing file look the same to callers.
                PreferencesLogger.Instance.Log("ViewPoint File does not exist", ex, Diagnostics.ReportLevelType.Warning);
            }

            return status;
        }

        /// <summary>
        /// GetConfigFileLastModifiedTime
        /// </summary>
        /// <returns>last modifie time</returns>
        public override DateTime? GetConfigFileLastModifiedTime()
        {
            DateTime? lastModifieDateTime = null;
            try
            {
                Regex regex = new Regex("Viewpoint:", RegexOptions.IgnoreCase);
                string folderPath = regex.Replace(this.ConfigFilepath, String.Empty);
                char[] trimPath = new char[] { '/', '\\' };
                // For ConfigFilepath "Viewpoint:/Sales/Prefs/config.txt" the stripped path is
                // "/Sales/Prefs/config.txt" and lastIndex is 12. That gives parentPath
                // "/Sales/Prefs" and fileName "config.txt". A path with no separator gives
                // lastIndex -1, Substring throws, and the method returns null through the catch.
                var lastIndex = folderPath.LastIndexOfAny(trimPath);
                string parentPath = folderPath.Substring(0, lastIndex);
                string fileName = folderPath.Substring(lastIndex + 1);
                ViewpointAdapter adapter = new ViewpointAdapter(parentPath);
                ViewpointManager manager = new ViewpointManager(adapter);
                var result = manager.GetViewPointItem(parentPath, fileName);
                if (result != null)
                {
                    // When the item is not found the result stays null, which callers cannot tell
                    // apart from an error.
                    lastModifieDateTime = result.LastModifiedTime;
                }

                // With no item found the logged time is empty, since ToString on a null DateTime?
                // yields an empty string.
                PreferencesLogger.Instance.Log("Retrieved the last modified time of file: " + folderPath, lastModifieDateTime.ToString(), Diagnostics.ReportLevelType.Info);
            }
            catch (Exception ex)
            {
                PreferencesLogger.Instance.Log("Error in retrieving last modified time of viewpoint file: " + this.ConfigFilepath, ex, Diagnostics.ReportLevelType.Error);
            }

            return lastModifieDateTime;
        }

        /// <summary>
        /// GetTextFomConfigFile
        /// </summary>
        /// <returns>string</returns>
        public override string GetTextFomConfigFile()
        {
            string settingsOutput = string.Empty;
            // This starts empty, so File.Exists in the finally block is false and nothing is
            // deleted if the download was never reached.
            string tempConfigFilepath = string.Empty;
            try
            {
                Regex regex = new Regex("Viewpoint:", RegexOptions.IgnoreCase);
                string folderPath = regex.Replace(this.ConfigFilepath, String.Empty);
                char[] trimPath = new char[] { '/', '\\' };
                var lastIndex = folderPath.LastIndexOfAny(trimPath);
                string parentPath = folderPath.Substring(0, lastIndex);
                string fileName = folderPath.Substring(lastIndex + 1);
                ViewpointAdapter adapter = new ViewpointAdapter(parentPath);
                ViewpointManager manager = new ViewpointManager(adapter);
                var result = manager.GetViewPointItem(parentPath, fileName);
                if (result != null)
                {
                    tempConfigFilepath = Path.Combine(Path.GetTempPath(), fileName);
                    // The item's scanned document is downloaded to a temp file named after the
                    // config file. Its text is read only when this call reports success; otherwise
                    // the empty string is returned.
                    bool documentStatus = manager.GetDocumentById(parentPath, result.ScannedDocumentId, tempConfigFilepath);

                    ///Send the file path as outout
                    if (documentStatus)
                    {
                        ///Read the contnet in the file.
                        settingsOutput = File.ReadAllText(tempConfigFilepath);
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the last-modified time held by Settings is reset before the error
                // is logged.
                Settings.ResetLastModifiedTime();
                PreferencesLogger.Instance.Log("Error in retrieving the viewpoint file: " + this.ConfigFilepath, ex, Diagnostics.ReportLevelType.Error);
            }
            finally
            {
                // The temp copy is removed on success and on failure alike, so the downloaded
                // config is not left in the temp folder.
                if (File.Exists(tempConfigFilepath))
                {
                    File.Delete(tempConfigFilepath);
                }
            }

            return settingsOutput;
        }

        /// <summary>
        /// SaveSettings
        /// </summary>
        /// <param name="itemsList">Items List</param>
        /// <returns>last modified date</returns>
        public override bool SaveSettings(System.Collections.Generic.List<string> itemsList)
        {
            bool status = false;

            // The lines are written as Unicode (UTF-16) to the path from GetTempConfigFilePath,
            // replacing any earlier content. The file is then uploaded under the config file's own
            // name into its parent folder.
            try
            {
                //// Create temporary file path
                string sharePointTempFile = GetTempConfigFilePath();

                /// Write the config in temp

                File.WriteAllLines(sharePointTempFile, itemsList, System.Text.Encoding.Unicode);
                PreferencesLogger.Instance.Log("Writing to temporary file path successful", string.Empty, Diagnostics.ReportLevelType.Info);

                Regex regex = new Regex("Viewpoint:", RegexOptions.IgnoreCase);
                string folderPath = regex.Replace(this.ConfigFilepath, String.Empty);
                char[] trimPath = new char[] { '/', '\\' };
                var lastIndex = folderPath.LastIndexOfAny(trimPath);
                // This uses the same split as the read methods. A path with no slash or backslash
                // throws here, and the method returns false.
                string parentPath = folderPath.Substring(0, lastIndex);
                string fileName = folderPath.Substring(lastIndex + 1);

                // The last argument is true here, whereas CreateFile passes false.
                Uploader.Upload(parentPath, sharePointTempFile, fileName, true);
                status = true;
            }
            catch (Exception ex)
            {
                PreferencesLogger.Instance.Log("Error in uploading sharepoint file: " + this.ConfigFilepath, ex, Diagnostics.ReportLevelType.Error);
            }

            // This is written after the catch, so each call logs its outcome once.
            PreferencesLogger.Instance.Log("Uploading sharepoint file: " + (status ? "Success" : "Failed"), this.ConfigFilepath, Diagnostics.ReportLevelType.Error);
            return status;
        }
    }
}
