/*
 * Reads and writes the application's registry settings: a per-user key under the brineLix path, a
 * per-user Pellenex key, and a Pellenex key in the 32-bit machine view. Initialize opens the two
 * per-user keys and resolves the shared configuration folder, locking it when the machine key
 * supplies one. The shared path is written back only by SetSharedConfigPath, after the setter
 * records a change. Helpers wrap each registry read or write, log it, and turn missing keys into
 * empty or default results.
 */
namespace Pellenex.ValvaRo.Preferences.IO
{
    using System;
    using System.Globalization;
    using System.IO;

    using Microsoft.Win32;
    using Pellenex.Diagnostics;
    using Pellenex.ValvaRo.Preferences.Logger;
    using Pellenex.ValvaRo.Preferences.Model;

    /// <summary>
    /// Reads and writes this app's per-user and machine registry values. Initialize must run before
    /// any property that uses key or pellenexKey.
    /// </summary>
    public static class RegistrySettings
    {
        private static string registryKeyPath = @"Software\brineLix\ValvaRo";

        private static string pellenexRegistryKeyPath = @"Software\Pellenex\ValvaRo";
        private static string lastUsedKey = "last used Admin Preferences file";
        private static string sharedConfigKey = "Master Config Folder";
        private static string outlookVersionKey = "Outlook Major Version";
        /// <summary>
        /// Fallback shared folder for internal builds when no registry value exists; IsDefaultPath
        /// also compares against it.
        /// </summary>
        private static string internalSharedPath = @"SharePoint:https://config.example/sites/ValvaRoConfiguration/Shared%20Documents/General";

        /// <summary>
        /// Set by the SharedConfigPath setter; SetSharedConfigPath writes the path to the registry
        /// only when this is true.
        /// </summary>
        private static bool sharedConfigKeyModified = false;

        /// <summary>
        /// Both keys are null until Initialize. pellenexKey also stays null when that per-user key
        /// is missing, and reads through it then return empty strings.
        /// </summary>
        private static RegistryKey key;
        private static RegistryKey pellenexKey;

        private static string sharedConfigPath;
        private static string lastUsedAdminPreferencesPath;

        private static string preferencesKey = "Preferences";
        private static string licenseTypeKey = "LicType";
        private static string virtualMachineKey = "VE";
        private static string remoteSessionKey = "RS";

        public static string PreferencesRegistryPath
        {
            get
            {
                // Yields "Software\brineLix\ValvaRo\Preferences".
                return string.Format("{0}\\{1}", registryKeyPath, preferencesKey);
            }
        }

        /// <summary>
        /// A change is written straight to the registry under the HKCU key, which Initialize opens
        /// and creates when it is missing.
        /// </summary>
        public static string LastUsedAdminPreferencesPath
        {  
            get
            {
                return lastUsedAdminPreferencesPath;
            }

            set
            {
                // Writes only on change. The field starts null, so the first assignment in
                // Initialize always writes, even when the stored value was missing and the read
                // returned an empty string.
                if(lastUsedAdminPreferencesPath != value)
                {
                    lastUsedAdminPreferencesPath = value;
                    SetKeyValue(key, lastUsedKey, value, RegistryValueKind.String);
                }
            }
        }

        // Use this to fetch any settings to do with file paths for the config file etc
        public static string SharedConfigPath
        {
            get
            {
                return sharedConfigPath;
            }

            set
            {
                // Ignores the internal default path and unchanged values, and only records the
                // change; the registry is not touched until SetSharedConfigPath. A null value
                // throws inside IsDefaultPath.
                if (!IsDefaultPath(value) && sharedConfigPath != value)
                {
                    sharedConfigPath = value;
                    sharedConfigKeyModified = true;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance HKLM has a shared config path key (in which case it is locked)
        /// </summary>
        public static bool SharedConfigPathLock { get; private set; }
        
        public static string OutlookVersion
        {
            get
            {
                // Read from pellenexKey on every access; empty when the key or the value is
                // missing.
                return GetKeyValueString(pellenexKey, outlookVersionKey);
            }
        }

        public static string LicenseType
        {
            get
            {
                // The license type comes from the Info subkey under the Pellenex path, while
                // VirtualMachine and RemoteSession use Info under the brineLix path. Each access
                // opens the subkey read-only, and a missing subkey yields an empty string or 0.
                var infoKey = Registry.CurrentUser.OpenSubKey(string.Format("{0}\\Info", pellenexRegistryKeyPath), false);
                return GetKeyValueString(infoKey, licenseTypeKey);
            }
        }

        public static int VirtualMachine
        {
            get
            {
                var infoKey = Registry.CurrentUser.OpenSubKey(string.Format("{0}\\Info", registryKeyPath), false);
                return GetKeyValueInteger(infoKey, virtualMachineKey, 0);
            }
        }

        public static int RemoteSession
        {
            get
            {
                var infoKey = Registry.CurrentUser.OpenSubKey(string.Format("{0}\\Info", registryKeyPath), false);
                return GetKeyValueInteger(infoKey, remoteSessionKey, 0);
            }
        }

        public static void Initialize()
        {
            PreferencesLogger.Instance.Log("Started loading Registry settings", string.Empty, ReportLevelType.Details);

            // CreateSubKey opens the per-user key writable and creates it if needed. The Pellenex
            // key is only opened, for writing, and may be null.
            key = Registry.CurrentUser.CreateSubKey(registryKeyPath);
            pellenexKey = Registry.CurrentUser.OpenSubKey(pellenexRegistryKeyPath, true);

            // Reads the 32-bit registry view, so the same machine value is found from both 32-bit
            // and 64-bit processes.
            bool force32Bit = true;
            sharedConfigPath = GetLocalMachineKeyValue(sharedConfigKey, force32Bit);
            // Lookup order is the machine value, then the per-user Pellenex value, then the
            // internal default on internal builds. Only a non-empty machine value locks the path.
            if (string.IsNullOrEmpty(sharedConfigPath))
            {
                sharedConfigPath = GetKeyValueString(pellenexKey, sharedConfigKey);

                // Check if internal build and no registry value was found
                if (BuildDetails.IsInternal() && string.IsNullOrEmpty(sharedConfigPath))
                {
                    sharedConfigPath = internalSharedPath;
                }

                SharedConfigPathLock = false;
            }
            else
            {
                SharedConfigPathLock = true;
            }

            // Goes through the property setter, so the value just read is written back to the
            // per-user key.
            LastUsedAdminPreferencesPath = GetKeyValueString(key, lastUsedKey);
        }

        /// <summary>
        /// Persists the shared path to the per-user Pellenex key if the setter recorded a change.
        /// </summary>
        public static void SetSharedConfigPath()
        {
            if (sharedConfigKeyModified)
            {
                SetKeyValue(pellenexKey, sharedConfigKey, SharedConfigPath, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Any failure, a missing key or a missing value returns an empty string; exceptions are
        /// logged, not thrown.
        /// </summary>
        private static string GetLocalMachineKeyValue(string name, bool force32Bit = false)
        {
            var value = string.Empty;
            try
            {
                RegistryKey localMachineKey;
                if (force32Bit)
                {
                    localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                }
                else
                {
                    localMachineKey = Registry.LocalMachine;
                }

                var pellenexKey32Bit = localMachineKey.OpenSubKey(pellenexRegistryKeyPath);
                if (pellenexKey32Bit != null)
                {
                    var valueObj = pellenexKey32Bit.GetValue(name);
                    if (valueObj != null)
                    {
                        value = valueObj.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                PreferencesLogger.Instance.Log("Exception while retrieving local machine registry key: " + name, ex, ReportLevelType.Error);
            }

            return value;
        }

        private static string GetKeyValueString(RegistryKey registryKey, string name)
        {
            string value = string.Empty;
            try
            {
                PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "Getting key {0} in regsitry", name), string.Empty, ReportLevelType.Details);
                // A missing value makes GetValue return null. The resulting NullReferenceException
                // is caught, so an empty string is returned.
                value = registryKey.GetValue(name).ToString();
            }
            catch (NullReferenceException ex)
            {
                PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "NullReferenceException while trying to get {0} key in registry", name), ex, ReportLevelType.Error);
            }
            catch (IOException ex)
            {
                PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "IOException while trying to get {0} key in registry", name), ex, ReportLevelType.Error);
            }

            return value;
        }

        private static bool GetKeyValueBoolean(RegistryKey registryKey, string name)
        {
            bool value = false;
            try
            {
                PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "Getting key {0} in regsitry", name), string.Empty, ReportLevelType.Details);
                // Convert.ToBoolean maps a missing value to false and a DWORD by a nonzero test,
                // so 1 gives true. A string converts only if it reads "True" or "False"; any other
                // string throws a FormatException that is not caught here.
                value = Convert.ToBoolean(registryKey.GetValue(name));
            }
            catch (NullReferenceException ex)
            {
                PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "NullReferenceException while trying to get {0} key in registry", name), ex, ReportLevelType.Error);
            }
            catch (IOException ex)
            {
                PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "IOException while trying to get {0} key in registry", name), ex, ReportLevelType.Error);
            }

            return value;
        }

        private static int GetKeyValueInteger(RegistryKey registryKey, string name, int defaultValue)
        {
            int value = defaultValue;
            try
            {
                PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "Getting key {0} in regsitry", name), string.Empty, ReportLevelType.Details);
                // A null key hits the catch and keeps defaultValue, but a missing value converts
                // from null to 0, not to defaultValue. Only null-reference and I/O errors are
                // caught.
                value = Convert.ToInt32(registryKey.GetValue(name));
            }
            catch (NullReferenceException ex)
            {
                PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "NullReferenceException while trying to get {0} key in registry", name), ex, ReportLevelType.Error);
            }
            catch (IOException ex)
            {
                PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "IOException while trying to get {0} key in registry", name), ex, ReportLevelType.Error);
            }

            return value;
        }

        /// <summary>
        /// Returns false after logging when the write fails with an argument, I/O or access error.
        /// </summary>
        private static bool SetKeyValue(RegistryKey registryKey, string name, object value, RegistryValueKind registryValueKind)
        {
            bool isSuccess = false;
            try
            {
                PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "Setting key {0} in regsitry", name), string.Empty, ReportLevelType.Details);
                registryKey.SetValue(name, value, registryValueKind);
                isSuccess = true;
            }
            catch (ArgumentException ex)
            {
                PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "ArgumentException while trying to save {0} key in registry", name), ex, ReportLevelType.Error);
            }
            catch (IOException ex)
            {
                PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "IOException while trying to save {0} key in registry", name), ex, ReportLevelType.Error);
            }
            catch (UnauthorizedAccessException ex)
            {
                PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "UnauthorizedAccessException while trying to save {0} key in registry", name), ex, ReportLevelType.Error);
            }

            return isSuccess;
        }

        /// <summary>
        /// Only internal builds have a default path. Spaces are trimmed from both ends and the
        /// match ignores case, so a padded or differently cased copy of internalSharedPath still
        /// counts.
        /// </summary>
        private static bool IsDefaultPath(string path)
        {
            bool isDefaultPath = false;
            path = path.TrimStart(' ');
            path = path.TrimEnd(' ');

            if (BuildDetails.IsInternal())
            {
                isDefaultPath = path.Equals(internalSharedPath, StringComparison.InvariantCultureIgnoreCase);
            }

            return isDefaultPath;
        }
    }
}
