using Microsoft.Win32;

namespace Common.Registry
{
    /// <summary>
    /// The shared (administrator) configuration folder, e.g. "SharePoint:https://.../Shared%20Documents".
    /// </summary>
    public static class SharedConfig
    {
        private const string KeyPath = @"Software\Pellenex\ValvaRo";
        private const string ValueName = "Master Config Folder";

        /// <summary>
        /// The machine value (32-bit view) wins over the user's; empty when neither is set.
        /// </summary>
        public static string Path
        {
            get
            {
                using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    var path = ReadPath(machine);
                    return string.IsNullOrEmpty(path) ? ReadPath(Microsoft.Win32.Registry.CurrentUser) : path;
                }
            }
        }

        private static string ReadPath(RegistryKey hive)
        {
            using (var key = hive.OpenSubKey(KeyPath))
            {
                return key?.GetValue(ValueName)?.ToString() ?? string.Empty;
            }
        }
    }
}
