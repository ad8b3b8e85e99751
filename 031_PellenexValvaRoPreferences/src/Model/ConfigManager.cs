/*
 * Loads key=value configuration text into shared config data, with the storage back end chosen
 * from the path. GetConfigManager picks a subclass by a case-insensitive scheme prefix, and the
 * subclass supplies reading, timestamps, file creation and saving. Read fetches the text and its
 * last-modified time and records that time in Settings. It then splits the text into lines for
 * GenerateAndUpdateConfigItems, which parses each line through GenerateConfigItem and stores the
 * item in ConfigData. Read and parse failures are logged rather than thrown.
 */
using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;
using System;
using System.Globalization;
using System.IO;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Base for the storage back ends; Read relies on the subclass's abstract members for the text
    /// and its timestamp.
    /// </summary>
    public abstract class ConfigManager
    {
        /// <summary>
        /// Holds the path exactly as given to the constructor, scheme prefix included; only the
        /// constructor sets it, and the read-failure log messages use it.
        /// </summary>
        protected string ConfigFilepath { get; private set; }

        /// <summary>
        /// Read calls this right after the text is read and passes the value, which may be null, to
        /// Settings.SetLastModifiedTime.
        /// </summary>
        public abstract DateTime? GetConfigFileLastModifiedTime();

        /// <summary>
        /// True if the file exists.
        /// </summary>
        public abstract bool FileExists(string folderpath, string filename);

        /// <summary>
        /// Create a new file from a template file.
        /// </summary>
        /// <returns>True if successful.</returns>
        public abstract bool CreateFile(string sourcefile, string targetfolder, string targetFileName);

        /// <summary>
        /// Writes the required settings into the file.
        /// </summary>
        public abstract bool SaveSettings(System.Collections.Generic.List<string> itemsList);

        /// <summary>
        /// Reads the text of the config file.
        /// </summary>
        public abstract string GetTextFomConfigFile();

        /// <summary>
        /// ctor.
        /// </summary>
        public ConfigManager(string filePath)
        {
            ConfigFilepath = filePath;
        }

        /// <summary>
        /// Prefixes are tested in order and the first match wins; any other path, including an
        /// empty one, yields a StandardFileConfigManager, and "Procore:x" gives a
        /// ProcoreConfigManager because matching ignores case. The whole path, prefix included, is
        /// passed on. A null path throws NullReferenceException at the first StartsWith.
        /// </summary>
        public static ConfigManager GetConfigManager(string filePath)
        {
            if (filePath.StartsWith("sharepoint:", StringComparison.OrdinalIgnoreCase))
            {
                return new SharePointConfigManager(filePath);
            }
            if (filePath.StartsWith("viewpoint:", StringComparison.OrdinalIgnoreCase))
            {
                return new ViewPointConfigManager(filePath);
            }
            if (filePath.StartsWith("procore:", StringComparison.OrdinalIgnoreCase))
            {
                return new ProcoreConfigManager(filePath);
            }
            if (filePath.StartsWith("synergy:", StringComparison.OrdinalIgnoreCase))
            {
                return new SynergyConfigManager(filePath);
            }
            else
            {
                return new StandardFileConfigManager(filePath);
            }
        }

        /// <summary>
        /// Reads settings from the file.
        /// </summary>
        public void Read()
        {
            string configText = string.Empty;

            //Read the config text from config file
            try
            {
                // If this call or the timestamp call throws one of the two caught exceptions,
                // configText stays empty, the split yields no lines and no config items change;
                // other exceptions propagate to the caller.
                configText = GetTextFomConfigFile();

                //Record the last-modified date/time.
                DateTime? lastModifiedDateTime = GetConfigFileLastModifiedTime();
                Settings.SetLastModifiedTime(lastModifiedDateTime);
            }
            catch (UnauthorizedAccessException ex)
            {
                // Clears any earlier timestamp, so a failed read leaves no stale last-modified
                // time recorded.
                Settings.ResetLastModifiedTime();

                PreferencesLogger.Instance.Log($"UnauthorizedAccessException while trying to read from config file \"{ConfigFilepath}\"", ex, Diagnostics.ReportLevelType.Debug);
            }
            catch (IOException ex)
            {
                Settings.ResetLastModifiedTime();

                PreferencesLogger.Instance.Log($"IOException while trying to read from config file \"{ConfigFilepath}\"", ex, Diagnostics.ReportLevelType.Debug);
            }

            //Split config text
            try
            {
                // Splits only on Environment.NewLine and drops blank lines, so a line holding only
                // spaces still reaches the parser and fails tokenising.
                string[] configLines = configText.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                //Instantiate config items
                GenerateAndUpdateConfigItems(configLines);
            }
            catch (ArgumentNullException argNullExc)
            {
                PreferencesLogger.Instance.Log("ArgumentNullException while trying to split keys-values", argNullExc, Diagnostics.ReportLevelType.Debug);
            }
            catch (ArgumentException argExc)
            {
                PreferencesLogger.Instance.Log("ArgumentException while trying to split keys-values", argExc, Diagnostics.ReportLevelType.Debug);
            }
        }

        /// <summary>
        /// Returns a file in the user's temp folder whose name depends on ExeMode.IsAdmin, so admin
        /// and non-admin runs use separate files; Path.GetTempPath ends with a directory separator,
        /// so plain concatenation forms the path.
        /// </summary>
        protected static string GetTempConfigFilePath()
        {
            string filePath = string.Empty;
            if (ExeMode.IsAdmin)
            {
                filePath = Path.GetTempPath() + "AdminEmailFiling.cfg";
            }
            else
            {
                filePath = Path.GetTempPath() + "EmailFiling.cfg";
            }
            return filePath;
        }

        #region Private Methods

        /// <summary>
        /// Generates and updates configuration items.
        /// </summary>
        /// <param name="lines">Lines of strings in text file (each line will be of type key=value )</param>
        private void GenerateAndUpdateConfigItems(string[] lines)
        {
            try
            {
                PreferencesLogger.Instance.Log("Started retrieving keys-values from the settings file", string.Empty, Diagnostics.ReportLevelType.Info);

                // Each item is stored as soon as its line is parsed, so when a later line fails,
                // the items from earlier lines stay updated.
                foreach (string line in lines)
                {
                    string[] tokens = line.Split(new[] { '=' }, 2);

                    // A line with no '=' has one token and aborts the loop; the value is everything
                    // after the first '=', so a value may itself contain '='.
                    if (tokens.Length <= 1)
                    {
                        PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "Tokenising error {0}", tokens[0]), string.Empty, Diagnostics.ReportLevelType.Info);

                        throw new ArgumentException("Tokenising error", tokens[0]);
                    }

                    ConfigKeyValuePair configItem = null;
                    string key = string.Empty;

                    GenerateConfigItem(tokens, out configItem, out key);

                    // The key arrives with its marker prefix stripped; for a line like "=v" the
                    // key is empty and configItem is null, and both are still passed on.
                    ConfigData.AddOrUpdateConfigItem(key, configItem);
                }
            }
            catch (ArgumentNullException argNullExc)
            {
                PreferencesLogger.Instance.Log("ArgumentNullException while trying to retrieve keys-values from the settings file", argNullExc, Diagnostics.ReportLevelType.Debug);
            }
            catch (ArgumentException argExc)
            {
                PreferencesLogger.Instance.Log("ArgumentException while trying to retrieve keys-values from the settings file", argExc, Diagnostics.ReportLevelType.Debug);
            }
        }

        /// <summary>
        /// Generates single a configuration item.
        /// </summary>
        /// <param name="tokens">Array of string where first array element is key and second array element is value.</param>
        /// <param name="configItem">ConfigItem instance.</param>
        /// <param name="key">key</param>
        private void GenerateConfigItem(string[] tokens, out ConfigKeyValuePair configItem, out string key)
        {
            configItem = null;

            key = tokens[0];
            string value = tokens[1];
            bool commented = false;
            bool protectedItem = false;

            // Leading markers set two flags: "#*Name=v" and "*#Name=v" give protected and
            // commented, "#Name=v" gives protected only, and "*Name=v" gives commented only.
            // TrimStart removes every leading marker character, so "##Name" also becomes "Name".
            if (!string.IsNullOrEmpty(key))
            {
                if (key.StartsWith("#*", StringComparison.OrdinalIgnoreCase) || key.StartsWith("*#", StringComparison.OrdinalIgnoreCase))
                {
                    key = key.TrimStart('#', '*');
                    protectedItem = true;
                    commented = true;
                }

                else if (key.StartsWith("#", StringComparison.OrdinalIgnoreCase))
                {
                    key = key.TrimStart('#');
                    protectedItem = true;
                    commented = false;
                }

                else if (key.StartsWith("*", StringComparison.OrdinalIgnoreCase))
                {
                    key = key.TrimStart('*');
                    protectedItem = false;
                    commented = true;
                }

                //Special case of DropFoldersPrefix
                if (key.Equals("DropFoldersPrefix"))
                {
                    //Trim the quotes (") from the value and re-store

                    if (value.StartsWith("\"") && value.EndsWith("\""))
                    {
                        // Strips exactly one quote from each end only when both are present, so
                        // the value "Archive" in quotes becomes Archive; the key match above is
                        // case-sensitive.
                        value = value.Remove(0, 1);
                        value = value.Remove(value.Length - 1, 1);
                    }
                }

                // The value keeps everything after the first '=' unchanged, surrounding spaces
                // included, and the key is not trimmed either.
                configItem = new ConfigKeyValuePair(key, value, protectedItem, commented);
            }
        }

        #endregion
    }
}
