/*
 * Coordinates the configuration file: it picks the file path by mode, loads defaults and file
 * contents into ConfigData, and saves the entries back as sorted key=value lines. SaveSettings
 * compares the file's current modification time with the last recorded one and requests a
 * reload-or-overwrite choice when they differ. Otherwise Save writes registry settings, then the
 * file, then broadcasts an update and closes the preferences view. All state is static and shared
 * across callers.
 */
namespace Pellenex.ValvaRo.Preferences.IO
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    using Pellenex.Diagnostics;
    using Pellenex.ValvaRo.Preferences.Enums;
    using Pellenex.ValvaRo.Preferences.Logger;
    using Pellenex.ValvaRo.Preferences.Model;
    using static Pellenex.ValvaRo.Preferences.Model.Communicator;
    using Pellenex.Wpf.Themes.CustomControls.MessageBox;

    using global::ValvaRo.Common.Native;

    public static class Settings
    {
        /// <summary>
        /// Modification time the config file was last known to have; while it is null, SaveSettings
        /// skips the conflict check and saves directly.
        /// </summary>
        private static DateTime? lastModifiedTime;
        private static string configFilePath;
        private static bool isOkClicked;

        public static string ConfigFilePath
        {
            get
            {
                return configFilePath;
            }

            private set
            {
                if (configFilePath != value)
                {
                    configFilePath = value;
                }
            }
        }

        /// <summary>
        /// Plain flag kept for other code; nothing in this class reads it.
        /// </summary>
        public static bool IsOkClicked
        {
            get
            {
                return isOkClicked;
            }

            set
            {
                isOkClicked = value;
            }
        }

        /// <summary>
        /// In admin mode RegistrySettings.Initialize must run first, since the path comes from it.
        /// A stored folder gets the file name appended, so "C:\Cfg" becomes
        /// "C:\Cfg\AdminEmailFiling.cfg"; the check is a case-sensitive substring test. With no
        /// stored path the current value is left as it is.
        /// </summary>
        public static void Initialize()
        {
            if (ExeMode.IsAdmin)
            {
                // Attempt to read from registry for the location of the config file
                if (!string.IsNullOrWhiteSpace(RegistrySettings.LastUsedAdminPreferencesPath))
                {
                    if (RegistrySettings.LastUsedAdminPreferencesPath.Contains(@"\AdminEmailFiling.cfg"))
                    {
                        ConfigFilePath = RegistrySettings.LastUsedAdminPreferencesPath;
                    }
                    else
                    {
                        ConfigFilePath = RegistrySettings.LastUsedAdminPreferencesPath + @"\AdminEmailFiling.cfg";
                    }

                    PreferencesLogger.Instance.Log("Set ConfigFilePath in Admin mode", string.Empty, ReportLevelType.Details);
                }
                else
                {
                    PreferencesLogger.Instance.Log("ConfigFilePath in Admin mode is either NullOrWhiteSpace", string.Empty, ReportLevelType.Details);
                }
            }
            else
            {
                // Default location
                ConfigFilePath = (Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Pellenex\ValvaRo\EmailFiling.cfg");
                PreferencesLogger.Instance.Log("Set ConfigFilePath in User mode", string.Empty, ReportLevelType.Details);
            }
        }

        public static void SetConfigFilePath(string filePath)
        {
            ConfigFilePath = filePath;

            // In admin mode the chosen path is saved in the registry for the next start.
            if (ExeMode.IsAdmin)
            {
                RegistrySettings.LastUsedAdminPreferencesPath = ConfigFilePath;
            }
        }

        public static DateTime? LastModifiedTime
        {
            get
            {
                return lastModifiedTime;
            }

            private set
            {
                if (lastModifiedTime != value)
                {
                    lastModifiedTime = value;
                }
            }
        }

        public static void SetLastModifiedTime(DateTime? lastModifiedTime)
        {
            LastModifiedTime = lastModifiedTime;
        }

        public static void ResetLastModifiedTime()
        {
            SetLastModifiedTime(null);
        }

        public static void ReloadSettings(string filePath)
        {
            PreferencesLogger.Instance.Log("Starting to load data from the new settings file on Reload ", string.Empty, ReportLevelType.Details);

            // Order matters: the path is switched and the recorded time is cleared before reading,
            // and colleagues are told to reset only after the new data is loaded.
            SetConfigFilePath(filePath);
            ResetLastModifiedTime();
            ConfigData.FlushKeys();
            Load();

            PreferenceCommunicator.NotifyColleagues(MediatorMessage.ResetSettings);
        }

        public static void Load()
        {
            PreferencesLogger.Instance.Log("Starting to load data from the settings file on Load ", string.Empty, ReportLevelType.Details);
            // Emptying ConfigData first leaves no entries from a previously loaded file. Defaults
            // are built before the file at ConfigFilePath is read, and FinalData is initialized
            // last.
            ConfigData.FlushKeys();

            DefaultData defaultData = new DefaultData();
            defaultData.BuildConfigKeysWithDefaultData();

            PreferencesLogger.Instance.Log("Setting config file path", ConfigFilePath, ReportLevelType.Details);

            ConfigManager configManager = ConfigManager.GetConfigManager(ConfigFilePath);
            configManager.Read();

            FinalData.Initialize();
        }

        public static void SaveSettings(string filePath)
        {
            PreferencesLogger.Instance.Log("Verifying whether the file to save is modified after last read before proceeding to Save", string.Empty, ReportLevelType.Details);
            ConfigManager configManager = ConfigManager.GetConfigManager(filePath);
            DateTime? savedModifiedTime = configManager.GetConfigFileLastModifiedTime();
            // A null time means the file could not be found; the user is told and nothing is
            // written.
            if (savedModifiedTime == null)
            {
                PreferencesLogger.Instance.Log("Unable to get the last modified time as the config file could not be found", string.Empty, ReportLevelType.Error);
                CustomMessageBox.Show("Unable to save as the config file could not be found", "ValvaRo", MessageBoxIcon.Information);
                return;
            }

            // Example: the time recorded at load is 10:00 and another writer saves at 10:05. The
            // times differ, so the reload-or-overwrite view is requested instead of saving.
            if (lastModifiedTime != null && savedModifiedTime != lastModifiedTime)
            {
                PreferenceCommunicator.NotifyColleagues(MediatorMessage.CreateReloadOrOverwriteView);
            }
            else
            {
                Save(filePath);
            }
        }

        public static void Save(string filePath)
        {
            PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "Started saving to \"{0}\"", filePath), string.Empty, ReportLevelType.Details);

            List<string> itemsList = BuildSettingsForSave();
            SortListBeforeSaving(itemsList);

            // Registry settings are written before the file, whatever the result of the file save.
            SetSettingsInRegistry();

            // Save settings
            ConfigManager configManager = ConfigManager.GetConfigManager(filePath);
            bool response = configManager.SaveSettings(itemsList);

            // On success, other processes get the registered update message and the view closes.
            // On failure only a message box is shown and the view stays open.
            if (response)
            {
                Wrappers.BroadcastRegisteredMessage("ValvaRo-Configurations-Updated");
                PreferenceCommunicator.NotifyColleagues(MediatorMessage.ClosePreferencesView);
            }
            else
            {
                CustomMessageBox.Show("Unable to save the config file", "ValvaRo", MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Each entry becomes one line. Admin mode prefixes '#' for entries needing an update and
        /// '*' for locked ones, while user mode writes only '*'. Example in admin mode: key Foo
        /// with value 1, needing an update and unlocked, gives "#Foo=1".
        /// </summary>
        private static List<string> BuildSettingsForSave()
        {
            PreferencesLogger.Instance.Log("Started building settings for save", string.Empty, ReportLevelType.Details);
            List<string> itemsList = new List<string>();
            foreach (var keyValuePair in ConfigData.KeyValuePairs)
            {
                string isUpdateNeeded = keyValuePair.Value.IsUpdateNeeded ? "#" : string.Empty;
                string isLocked = keyValuePair.Value.IsLocked ? "*" : string.Empty;

                string value = keyValuePair.Value.Value;
                string key = keyValuePair.Key;
                if (ExeMode.IsAdmin && key.Equals("AdminUpdateDateTime"))
                {
                    // AdminUpdateDateTime is replaced by the current UTC time as Unix time in
                    // whole seconds.
                    value = ((int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds).ToString();
                }
                else if (key.Equals("DropFoldersPrefix"))
                {
                    // DropFoldersPrefix is wrapped in double quotes, so abc is saved as "abc".
                    value = string.Format(CultureInfo.InvariantCulture, "\"{0}\"", value);
                }

                string item = string.Empty;
                if (ExeMode.IsAdmin)
                {
                    item = string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}={3}", isUpdateNeeded, isLocked, key, value);
                }
                else
                {
                    item = string.Format(CultureInfo.InvariantCulture, "{0}{1}={2}", isLocked, key, value);
                }

                if (!string.IsNullOrEmpty(item))
                {
                    itemsList.Add(item);
                }
            }

            return itemsList;
        }

        /// <summary>
        /// Sorts with the default string comparer; the '#' and '*' prefixes are part of each
        /// compared line.
        /// </summary>
        private static void SortListBeforeSaving(List<string> itemsList)
        {
            itemsList.Sort();
        }

        /// <summary>
        /// Only user mode writes the shared config path. Any exception is logged and reported as
        /// false.
        /// </summary>
        private static bool SetSettingsInRegistry()
        {
            bool isSuccess = false;
            try
            {
                // Set Master Config Folder path
                if (!ExeMode.IsAdmin)
                {
                    PreferencesLogger.Instance.Log("Started saving SharedConfigpath in registry", string.Empty, ReportLevelType.Details);
                    RegistrySettings.SetSharedConfigPath();
                }

                isSuccess = true;
            }
            catch (Exception ex)
            {
                PreferencesLogger.Instance.Log("Problem occured while trying to save SharedCongifPath in Registry", ex, ReportLevelType.Error);
            }

            return isSuccess;
        }
    }
}
