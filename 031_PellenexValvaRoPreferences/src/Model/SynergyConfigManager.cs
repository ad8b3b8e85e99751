using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Class that handles all Synergy Config operations for the preferences.
    /// </summary>
    public class SynergyConfigManager : ConfigManager
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SynergyConfigManager"/> class.
        /// </summary>
        /// <param name="fileName"> The Synergy config file path</param>
        public SynergyConfigManager(string fileName)
            : base(fileName)
        {
        }

        /// <summary>
        /// Get the last modified time of the file
        /// </summary>
        /// <returns>Returns DateTime, representing the Last Modified Time</returns>
        public override DateTime? GetConfigFileLastModifiedTime()
        {
            // Null is returned whenever the lookup fails, so callers must treat null as "time
            // unknown" rather than as an error.
            DateTime? dt = null;
            try
            {
                // The "Synergy:" scheme marker is removed case-insensitively wherever it appears,
                // not only at the start of the path.
                Regex regEx = new Regex("Synergy:", RegexOptions.IgnoreCase);
                string actualFileName = regEx.Replace(this.ConfigFilepath, string.Empty);
                char[] delimeters = { '/', '\\' };
                // The path is split at the last '/' or '\'. Example: "Synergy:A/B/cfg.txt" gives
                // folder "A/B" and file "cfg.txt". With no separator the index is -1 and Substring
                // throws, which lands in the catch.
                int removeFileNameIndex = actualFileName.LastIndexOfAny(delimeters);
                string synergyPath = actualFileName.Substring(0, removeFileNameIndex);
                string fileName = actualFileName.Substring(removeFileNameIndex + 1);
                global::ValvaRo.Synergy.SynergyManager synergyManager = new global::ValvaRo.Synergy.SynergyManager(synergyPath);
                var item = synergyManager.GetSynergyItemFromFileName(fileName);
                // Any failure to find the item, including a null result, ends up in the catch and
                // leaves the result null.
                dt = item.LastModifiedTime;
                PreferencesLogger.Instance.Log("Retrieved the last modified time of file: " + actualFileName, dt.ToString(), Diagnostics.ReportLevelType.Minimal);
            }
            catch (Exception ex)
            {
                PreferencesLogger.Instance.Log("Error in retrieving last modified time of synergy file: " + this.ConfigFilepath, ex, Diagnostics.ReportLevelType.Critical);
            }

            return dt;
        }

        /// <summary>
        /// Handles the specification for saving settings from server
        /// </summary>
        /// <param name="itemsList">The list of strings to be written on the file</param>
        /// <returns>returns a boolean if the write is successfull</returns>
        public override bool SaveSettings(List<string> itemsList)
        {
            bool result = false;
            try
            {
                string tempFilePath = ConfigManager.GetTempConfigFilePath();
                // The lines are written in UTF-16 to a local temp file first, because the upload
                // takes a source file path rather than text.
                File.WriteAllLines(tempFilePath, itemsList, Encoding.Unicode);
                PreferencesLogger.Instance.Log("Writing to temporary file path successful", string.Empty, Diagnostics.ReportLevelType.Minimal);
                Regex regEx = new Regex("Synergy:", RegexOptions.IgnoreCase);
                string actualFileName = regEx.Replace(this.ConfigFilepath, string.Empty);
                char[] delimeters = { '/', '\\' };
                int removeFileNameIndex = actualFileName.LastIndexOfAny(delimeters);
                string synergyPath = actualFileName.Substring(0, removeFileNameIndex);
                string fileName = actualFileName.Substring(removeFileNameIndex + 1);
                // The result reflects only what Upload returns; an exception leaves it false.
                result = global::ValvaRo.Synergy.Uploader.Upload(synergyPath, tempFilePath, fileName);
                PreferencesLogger.Instance.Log("Uploading Synergy file: " + (result ? "Success" : "Failed"), actualFileName, Diagnostics.ReportLevelType.Minimal);
            }
            catch (Exception ex)
            {
                PreferencesLogger.Instance.Log("Error in uploading Synergy file: " + this.ConfigFilepath, ex, Diagnostics.ReportLevelType.Critical);
            }

            return result;
        }

        /// <summary>
        /// Handles the specification for retrieving settings from server
        /// </summary>
        /// <returns>Returns the settings as a string</returns>
        public override string GetTextFomConfigFile()
        {
            string retVal = string.Empty;
            PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "Started reading settings from \"{0}\"", this.ConfigFilepath), string.Empty, Diagnostics.ReportLevelType.Minimal);

            string filepath = string.Empty;
            try
            {
                Regex regEx = new Regex("Synergy:", RegexOptions.IgnoreCase);
                string actualFileName = regEx.Replace(this.ConfigFilepath, string.Empty);
                char[] delimeters = { '/', '\\' };
                int removeFileNameIndex = actualFileName.LastIndexOfAny(delimeters);
                string synergyPath = actualFileName.Substring(0, removeFileNameIndex);
                string fileName = actualFileName.Substring(removeFileNameIndex + 1);
                global::ValvaRo.Synergy.SynergyManager synergyManager = new global::ValvaRo.Synergy.SynergyManager(synergyPath);
                // The item is fetched into a local file path, which is read and then deleted in
                // the finally block.
                filepath = synergyManager.GetItemFromFileName(fileName);
                retVal = File.ReadAllText(filepath);
            }
            catch (Exception ex)
            {
                // On failure the stored last-modified time is reset so a later check does not skip
                // a re-read; the empty string is returned.
                Preferences.IO.Settings.ResetLastModifiedTime();
                PreferencesLogger.Instance.Log("Error in retrieving the Synergy file: " + this.ConfigFilepath, ex, Diagnostics.ReportLevelType.Critical);
            }
            finally
            {
                // The temp copy is deleted even after a read error, but only if the fetch itself
                // returned a path.
                if (!string.IsNullOrEmpty(filepath))
                {
                    File.Delete(filepath);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Check for the existance of a Synergy File.
        /// </summary>
        /// <param name="folderpath">Specifies the Synergy folder path</param>
        /// <param name="filename">Specifies the Synergy file name</param>
        /// <returns>Exists or not, as a boolean value.</returns>
        public override bool FileExists(string folderpath, string filename)
        {
            // Existence is inferred from a successful lookup of the item and its modified time;
            // any exception counts as "does not exist".
            bool result = false;

            try
            {
                Regex regEx = new Regex("Synergy:", RegexOptions.IgnoreCase);
                folderpath = regEx.Replace(folderpath, string.Empty);
                global::ValvaRo.Synergy.SynergyManager synergyManager = new global::ValvaRo.Synergy.SynergyManager(folderpath);
                var item = synergyManager.GetSynergyItemFromFileName(filename);
                var modtime = item.LastModifiedTime;
                result = true;
            }
            catch (Exception ex)
            {
                PreferencesLogger.Instance.Log("Synergy File does not exist", ex, Diagnostics.ReportLevelType.Warning);
            }

            return result;
        }

        /// <summary>
        /// Creates the Synergy File.
        /// </summary>
        /// <param name="sourcefile">Specifies the file to be uploaded.</param>
        /// <param name="targetfolder">specifies the target repository's folder where the file is to be uploaded</param>
        /// <param name="targetFileName">Specifies the target file name</param>
        /// <returns>Boolean value indicating whether the file creation is successfull</returns>
        public override bool CreateFile(string sourcefile, string targetfolder, string targetFileName)
        {
            PreferencesLogger.Instance.Log("Starting to create Synergy file from sourcefile: " + targetFileName, targetfolder, Diagnostics.ReportLevelType.Minimal);
            bool result = false;

            try
            {
                Regex regEx = new Regex("Synergy:", RegexOptions.IgnoreCase);
                // Only the folder has the scheme marker removed; the file name is passed
                // unchanged.
                targetfolder = regEx.Replace(targetfolder, string.Empty);
                result = global::ValvaRo.Synergy.Uploader.Upload(targetfolder, sourcefile, targetFileName);
            }
            catch (Exception ex)
            {
                PreferencesLogger.Instance.Log("Unable to upload: " + targetFileName, ex, Diagnostics.ReportLevelType.Critical);
            }

            // Both success and failure are logged, and exceptions are swallowed, so callers only
            // ever see the boolean.
            PreferencesLogger.Instance.Log("Upload into Synergy: " + (result ? "Success" : "Failed"), targetFileName, Diagnostics.ReportLevelType.Minimal);
            return result;
        }
    }
}
