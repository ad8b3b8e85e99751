/*
 * Reads and writes configuration files in Procore through the ConfigManager overrides, each taking
 * a path that may carry a "Procore:" prefix. Each method removes that prefix case-insensitively
 * and, where it receives a full path, splits the rest at its last slash or backslash into folder
 * and file name. A folder that begins with "Default" is expanded through
 * DefaultSharedConfigurationFolder. The remote work runs on a thread-pool task that the caller
 * blocks on with Wait, and results come out through captured locals. Every exception, including
 * the AggregateException that Wait throws, is logged and turned into null, false or an empty
 * string instead of propagating.
 */
using System;
using ValvaRo.Procore;
using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Text;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Reads files from procore
    /// </summary>
    public class ProcoreConfigManager : ConfigManager
    {
        /// <summary>
        /// Procore file constructor
        /// </summary>
        public ProcoreConfigManager(string fileName) : base(fileName)
        { }

        /// <summary>
        /// This function gives the last modified time of the config file.
        /// </summary>
        public override DateTime? GetConfigFileLastModifiedTime()
        {
            // Stays null on any failure, so callers get null rather than a time when the lookup
            // fails.
            DateTime? lastModifiedTime = null;
            try
            {
                // Example: "Procore:Default/Shared/prefs.cfg" becomes folder "Default/Shared" and
                // file "prefs.cfg". The regex removes "Procore:" wherever it appears, not only at
                // the start. With no slash at all, LastIndexOfAny returns -1 and Substring(0, -1)
                // throws, so the method logs the error and returns null.
                Regex regexPath = new Regex("Procore:", RegexOptions.IgnoreCase);
                string _configFilepath = regexPath.Replace(ConfigFilepath, string.Empty);
                var lastSlashPos = _configFilepath.LastIndexOfAny(new[] { '/', '\\' });
                string folderPath = _configFilepath.Substring(0, lastSlashPos);
                string fileNameForDownload = _configFilepath.Substring(lastSlashPos + 1);

                // The folder expansion, the lookup and the property read all run inside the task.
                // Wait blocks until the task ends and rethrows any failure wrapped in an
                // AggregateException for the catch below; a null document would throw here and end
                // in the same catch.
                var actionTask = Task.Factory.StartNew(() =>
                {
                    if (folderPath.StartsWith("Default", StringComparison.OrdinalIgnoreCase))
                        folderPath = global::ValvaRo.Procore.Utilities.DefaultSharedConfigurationFolder(folderPath);

                    var api = new ProcoreManager(folderPath);
                    var document = api.GetFileByName(fileNameForDownload);
                    lastModifiedTime = document.LastModifiedTime;
                });
                actionTask.Wait();
                // Reached only when nothing above threw.
                PreferencesLogger.Instance.Log($"Retrieved the last modified time of file: {_configFilepath}", lastModifiedTime.ToString(), Diagnostics.ReportLevelType.Debug);
            }
            catch (Exception e)
            {
                PreferencesLogger.Instance.Log($"Error in retrieving last modified time of procore file: {ConfigFilepath}", e);
            }
            return lastModifiedTime;
        }

        /// <summary>
        /// Save a setting list to the xml config file.
        /// </summary>
        /// <param name="itemsList">Items to save</param>
        /// <returns>True if success in saving.</returns>
        public override bool SaveSettings(List<string> itemsList)
        {
            // Stays false unless the upload call itself returns true.
            var result = false;
            try
            {
                // The whole list is first written to a local temp file as UTF-16 with a byte order
                // mark (Encoding.Unicode), and that file is what gets uploaded. If this write
                // fails, nothing is sent and the method returns false.
                string tempFilepath = GetTempConfigFilePath();
                File.WriteAllLines(tempFilepath, itemsList, Encoding.Unicode);
                PreferencesLogger.Instance.Log($"Writing to temporary file path successful", string.Empty, Diagnostics.ReportLevelType.Debug);

                Regex regexPath = new Regex("Procore:", RegexOptions.IgnoreCase);
                string _configFilepath = regexPath.Replace(ConfigFilepath, string.Empty);
                var lastSlashPos = _configFilepath.LastIndexOfAny(new[] { '/', '\\' });
                string folderPath = _configFilepath.Substring(0, lastSlashPos);
                string fileNameForDownload = _configFilepath.Substring(lastSlashPos + 1);

                var actionTask = Task.Factory.StartNew(() =>
                {
                    if (folderPath.StartsWith("Default", StringComparison.OrdinalIgnoreCase))
                        folderPath = global::ValvaRo.Procore.Utilities.DefaultSharedConfigurationFolder(folderPath);

                    var api = new ProcoreManager(folderPath);
                    // UpdateFile gets the DocumentId of the document found under this name, so
                    // saving targets an existing document; if the lookup throws or returns null,
                    // result stays false.
                    var document = api.GetFileByName(fileNameForDownload);

                    result = Uploader.UpdateFile(folderPath, tempFilepath, fileNameForDownload, document.DocumentId);
                });
                actionTask.Wait();
                PreferencesLogger.Instance.Log($"Uploading procore file: {(result ? "Success" : "Failed")}", _configFilepath);

            }
            catch (Exception e)
            {
                PreferencesLogger.Instance.Log($"Error in uploading procore file: {ConfigFilepath}", e);
            }

            return result;
        }

        /// <summary>
        /// Get the text from the procore file.
        /// </summary>
        public override string GetTextFomConfigFile()
        {
            // An empty string is returned on any failure, so a caller can't tell an empty file
            // from a failed read by the value alone.
            string fileText = string.Empty;
            PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "Started reading settings from \"{0}\"", this.ConfigFilepath), string.Empty, Diagnostics.ReportLevelType.Debug);
            try
            {
                Regex regexPath = new Regex("Procore:", RegexOptions.IgnoreCase);
                string _configFilepath = regexPath.Replace(ConfigFilepath, string.Empty);
                var lastSlashPos = _configFilepath.LastIndexOfAny(new[] { '/', '\\' });
                string folderPath = _configFilepath.Substring(0, lastSlashPos);
                string fileNameForDownload = _configFilepath.Substring(lastSlashPos + 1);

                var actionTask = Task.Factory.StartNew(() =>
                {
                    if (folderPath.StartsWith("Default", StringComparison.OrdinalIgnoreCase))
                        folderPath = global::ValvaRo.Procore.Utilities.DefaultSharedConfigurationFolder(folderPath);

                    var api = new ProcoreManager(folderPath);
                    var document = api.GetFileByName(fileNameForDownload);

                    // DownloadDocument is awaited with .Result inside the task, which blocks that
                    // pool thread until the stream arrives. The using block disposes the stream.
                    // StreamReader's default byte-order-mark detection lets it read the UTF-16
                    // text that SaveSettings writes.
                    using (var stream = global::ValvaRo.Procore.Utilities.DownloadDocument(document.Downloadurl).Result)
                    {
                        StreamReader reader = new StreamReader(stream);
                        fileText = reader.ReadToEnd();
                        reader.Close();
                    }
                });
                actionTask.Wait();
            }
            catch (Exception e)
            {
                // Settings.ResetLastModifiedTime runs only on this failure path, before the error
                // is logged, and the method still returns the empty text.
                Settings.ResetLastModifiedTime();
                PreferencesLogger.Instance.Log($"Error in retrieving the procore file: {ConfigFilepath}", e);
            }

            return fileText;
        }

        /// <summary>
        /// Check whether a file already exists
        /// </summary>
        /// <param name="folderpath">Folder path</param>
        /// <param name="filename">Filename</param>
        /// <returns>True if exists</returns>
        public override bool FileExists(string folderpath, string filename)
        {
            // The file counts as existing only if the lookup and the read of LastModifiedTime
            // finish without throwing. Any exception, including one caused by a null document, is
            // treated as not existing and logged at Error level.
            var exists = false;
            try
            {
                Regex regexPath = new Regex("Procore:", RegexOptions.IgnoreCase);
                // Only the prefix is removed here; folder and file name arrive separately, so no
                // split at a slash is needed.
                folderpath = regexPath.Replace(folderpath, string.Empty);
                
                var actionTask = Task.Factory.StartNew(() =>
                {
                    if (folderpath.StartsWith("Default", StringComparison.OrdinalIgnoreCase))
                        folderpath = global::ValvaRo.Procore.Utilities.DefaultSharedConfigurationFolder(folderpath);

                    var api = new ProcoreManager(folderpath);
                    var document = api.GetFileByName(filename);
                    var lastModifiedTime = document.LastModifiedTime;
                });
                actionTask.Wait();
                // Reached only after Wait returns normally.
                exists = true;
            }
            catch (Exception e)
            {
                PreferencesLogger.Instance.Log($"Procore File does not exist", e, Diagnostics.ReportLevelType.Error);
            }
            return exists;
        }

        /// <summary>
        /// Create file in procore
        /// </summary>
        /// <param name="sourcefile">Source</param>
        /// <param name="targetfolder">Target folder path</param>
        /// <param name="targetFileName">Target file name</param>
        /// <returns>True if successful</returns>
        public override bool CreateFile(string sourcefile, string targetfolder, string targetFileName)
        {
            // Logs the target name and folder at Debug level before anything is attempted.
            PreferencesLogger.Instance.Log($"Starting to create sharepoint file from sourcefile: {targetFileName}", targetfolder, Diagnostics.ReportLevelType.Debug);

            var success = false;
            try
            {
                Regex regexPath = new Regex("Procore:", RegexOptions.IgnoreCase);
                // Unlike SaveSettings, no document lookup is made; Uploader.Upload receives the
                // local source path and the target name directly.
                targetfolder = regexPath.Replace(targetfolder, string.Empty); 
                var actionTask = Task.Factory.StartNew(() =>
                {
                    if (targetfolder.StartsWith("Default", StringComparison.OrdinalIgnoreCase))
                        targetfolder = global::ValvaRo.Procore.Utilities.DefaultSharedConfigurationFolder(targetfolder);

                    // success is written inside the task and read after Wait; if Upload throws, it
                    // stays false.
                    success = Uploader.Upload(targetfolder, sourcefile, targetFileName);
                });
                actionTask.Wait();

            }
            catch (Exception e)
            {
                PreferencesLogger.Instance.Log($"Unable to upload: {targetFileName}", e);
            }
            // This line follows the catch, so it is logged after both success and failure.
            PreferencesLogger.Instance.Log($"Upload into sharepoint: {(success ? "Success" : "Failed")}", targetFileName, Diagnostics.ReportLevelType.Debug);
            return success;
        }
    }
}
