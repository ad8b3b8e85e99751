namespace Pellenex.ValvaRo.BackupAndRestore.Model
{
    using Microsoft.Win32;

    /// <summary>
    /// Reads and writes the wizard's values under HKEY_CURRENT_USER.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// True and the value when it is there; otherwise false and the value is left as given.
        /// </summary>
        public static bool GetCurrentUserRegistryValue(string registryPath, string key, ref string value)
        {
            using (RegistryKey resultKey = Registry.CurrentUser.OpenSubKey(registryPath))
            {
                object readValue = resultKey?.GetValue(key);
                if (readValue == null)
                {
                    return false;
                }

                value = readValue.ToString();
                return true;
            }
        }

        public static void SetCurrentUserRegistryValue(string registryPath, string key, string value)
        {
            using (RegistryKey resultKey = Registry.CurrentUser.CreateSubKey(registryPath))
            {
                resultKey.SetValue(key, value, RegistryValueKind.String);
            }
        }
    }
}
