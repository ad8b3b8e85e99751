/*
 * Reads and writes the shared configuration file in a SharePoint folder, as the SharePoint form of
 * ConfigManager. The timestamp lookup, save and read all remove the "SharePoint:" marker from
 * ConfigFilepath and split the rest at the last slash into folder and file name. They then pass
 * these to SharePointManager for lookups and downloads, or to Uploader for writes. FileExists only
 * removes the marker, and CreateFile uses its folder as given. Exceptions from the SharePoint
 * calls are caught and logged, so callers get null, false or empty text instead.
 */
namespace Pellenex.ValvaRo.Preferences.Model
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;

    using Pellenex.ValvaRo.Preferences.IO;
    using Pellenex.ValvaRo.Preferences.Logger;
    using Pellenex.ValvaRo.SharePoint.Base;
    using global::ValvaRo.SharePoint.SearchUtilities;
    using global::ValvaRo.SharePoint.REST;

    /// <summary>
    /// Manage the Administrative Configuration file read and write
    /// </summary>
    public class SharePointConfigManager : ConfigManager
    {
        /// <summary>
        /// Initializes a new instance of the SharePointConfigManager class.
        /// </summary>
        /// <param name="fileName">
        /// Name of the file.
        /// </param>
        public SharePointConfigManager(string fileName) : base(fileName)
        {
        }

        /// <summary>
        /// Get the Last modified time of the configuration file
        /// </summary>
        /// <returns>returns the last modified time, or null if it couldn't be retrieved</returns>
        public override DateTime? GetConfigFileLastModifiedTime()
        {
            DateTime? modifiedTime = null;

            try
            {
                // Every "SharePoint:" is removed in any case, so
                // "sharepoint:/sites/mailstore/config.txt" becomes "/sites/mailstore/config.txt".
                // The last / or \ then splits this into folder "/sites/mailstore" and file
                // "config.txt".
                Regex removeDoubleDots = new Regex("SharePoint:", RegexOptions.IgnoreCase);
                string configPath = removeDoubleDots.Replace(ConfigFilepath, string.Empty);

                char[] slashes = { '/', '\\' };
                // With no slash this index is -1, Substring(0, -1) throws, and the catch leaves
                // the result null.
                int lastForwardSlash = configPath.LastIndexOfAny(slashes);

                string configFolderPath = configPath.Substring(0, lastForwardSlash);
                string fileName = configPath.Substring(lastForwardSlash + 1);

                SharePointManager spManager = new SharePointManager();
                SharepointListItem item = spManager.GetMailItemByName(configFolderPath, fileName);

                // If the lookup yields null, reading TimeLastModified throws and the result stays
                // null.
                modifiedTime = item.TimeLastModified;
                PreferencesLogger.Instance.Log("Retrieved the last modified time of file: " + configPath, modifiedTime.ToString());
            }
            catch (Exception e)
            {
                PreferencesLogger.Instance.Log("Error in retrieving last modified time of sharepoint file: " + ConfigFilepath, e, Diagnostics.ReportLevelType.Info);
            }

            return modifiedTime;
        }

        public override bool SaveSettings(List<string> itemsList)
        {
            bool isSaved = false;
            try
            {
                // Upload takes a local file, so the lines are first written to a temp file as
                // UTF-16 (Encoding.Unicode).
                string tempFile = GetTempConfigFilePath();
                File.WriteAllLines(tempFile, itemsList, Encoding.Unicode);

                PreferencesLogger.Instance.Log("Writing to temporary file path successful");

                Regex removeDoubleDots = new Regex("SharePoint:", RegexOptions.IgnoreCase);
                string configPath = removeDoubleDots.Replace(ConfigFilepath, string.Empty);

                char[] slashes = { '/', '\\' };
                int lastForwardSlash = configPath.LastIndexOfAny(slashes);

                string configFolderPath = configPath.Substring(0, lastForwardSlash);
                string fileName = configPath.Substring(lastForwardSlash + 1);

                Dictionary<string, string> metaData = new Dictionary<string, string>();
                // The temp file is uploaded under the config's own name into its folder, with no
                // metadata. Upload's return value becomes the result, and any exception leaves it
                // false.
                isSaved = Uploader.Upload(configFolderPath, tempFile, fileName, metaData);

                PreferencesLogger.Instance.Log("Uploading sharepoint file: " + (isSaved ? "Success": "Failed"), configPath, Diagnostics.ReportLevelType.Info);
            }
            catch(Exception e)
            {
                PreferencesLogger.Instance.Log("Error in uploading sharepoint file: " + ConfigFilepath, e, Diagnostics.ReportLevelType.Info);
            }

            return isSaved;
        }

        public override string GetTextFomConfigFile()
        {
            string stringText = string.Empty;
            PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "Started reading settings from \"{0}\"", ConfigFilepath));

            Regex removeDoubleDots = new Regex("SharePoint:", RegexOptions.IgnoreCase);
            string configPath = removeDoubleDots.Replace(ConfigFilepath, string.Empty);
            
            try
            {
                char[] slashes = { '/', '\\' };
                int lastForwardSlash = configPath.LastIndexOfAny(slashes);

                string configFolderPath = configPath.Substring(0, lastForwardSlash);
                string fileName = configPath.Substring(lastForwardSlash + 1);

                Stream stream;
                SharePointManager spManager = new SharePointManager();
                // Text is read only when GetFileStream reports success; otherwise the empty string
                // is returned, the same as after an exception.
                if (spManager.GetFileStream(configFolderPath, fileName, out stream) == true)
                {
                    // StreamReader detects the byte order mark, so the UTF-16 text written by
                    // SaveSettings reads back as text.
                    StreamReader reader = new StreamReader(stream);
                    stringText = reader.ReadToEnd();
                    reader.Close();
                    stream.Close();
                }
            }
            catch (Exception e)
            {
                // A failed download also calls Settings.ResetLastModifiedTime before the empty
                // text is returned.
                Settings.ResetLastModifiedTime();
                PreferencesLogger.Instance.Log("Error in retrieving the sharepoint file: " + configPath, e, Diagnostics.ReportLevelType.Info);
            }

            return stringText;
        }

        public override bool FileExists(string folderpath, string filename)
        {
            bool ret = false;

            try
            {
                Regex removeDoubleDots = new Regex("SharePoint:", RegexOptions.IgnoreCase);
                // Only the marker is removed here, because folderpath and filename arrive already
                // split.
                folderpath = removeDoubleDots.Replace(folderpath, string.Empty);

                SharePointManager spManager = new SharePointManager();
                SharepointListItem item = spManager.GetMailItemByName(folderpath, filename);
                // Existence is inferred from the lookup: the result becomes true only if the
                // lookup and this read finish without throwing. Any exception is logged as a
                // warning and gives false.
                DateTime d = item.TimeLastModified;
                ret = true;
            }
            catch (Exception e)
            {
                PreferencesLogger.Instance.Log("File doesnot exist", e, Diagnostics.ReportLevelType.Warn);
            }
            
            return ret;
        }

        public override bool CreateFile(string sourcefile, string targetfolder, string targetFileName)
        {
            PreferencesLogger.Instance.Log("Starting to create sharepoint file from sourcefile: " + targetFileName, targetfolder);
            bool ret = false;
            try
            {
                Dictionary<string, string> metaData = new Dictionary<string, string>();
                // targetfolder goes to Upload unchanged, with no "SharePoint:" removal, and the
                // metadata dictionary is empty.
                ret = Uploader.Upload(targetfolder, sourcefile, targetFileName, metaData);
            }
            catch (Exception e)
            {
                PreferencesLogger.Instance.Log("Unable to upload: " + targetFileName, e, Diagnostics.ReportLevelType.Info);
            }

            // This log line runs whether the upload returned false or threw.
            PreferencesLogger.Instance.Log("Upload into sharepoint: " + (ret ? "Success" : "Failed"), targetFileName);
            return ret;
        }
    }
}
