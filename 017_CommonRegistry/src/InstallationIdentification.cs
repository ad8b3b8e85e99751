using System.IO;
using Microsoft.Win32;

namespace Common.Registry
{
    /// <summary>
    /// Identifies this copy of ValvaRo from the product key: the per-user installation's key
    /// (HKCU) when present, else the per-machine one (HKLM, 32-bit view).
    /// </summary>
    public class InstallationIdentification : RegistryData
    {
        private const string KeyPath = @"Software\Pellenex\ValvaRo";

        public InstallationIdentification()
            : base(Open(OpenProductKey, KeyPath))
        {
        }

        /// <summary>
        /// The installation folder; where none is recorded, the folder this assembly runs from.
        /// </summary>
        public string Directory => this.ReadString("Installation Folder") ?? Path.GetDirectoryName(typeof(InstallationIdentification).Assembly.Location);

        /// <summary>
        /// The installed version; where none is recorded, this assembly's version.
        /// </summary>
        public string ProductVersion => this.ReadString("Version") ?? typeof(InstallationIdentification).Assembly.GetName().Version.ToString();

        /// <summary>
        /// The version as shown in web links, e.g. "4.30.3984.34082".
        /// </summary>
        public string VersionLabel => this.ProductVersion;

        /// <summary>
        /// An internal copy is one licensed to Cyredor itself (the Licensee check the usage
        /// statistics make, case-sensitive).
        /// </summary>
        public bool InstallationInternal
        {
            get
            {
                using (var info = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(KeyPath + @"\Info"))
                {
                    return string.Equals(info?.GetValue("Licensee")?.ToString(), "Cyredor");
                }
            }
        }

        public bool InstallationExternal => !this.InstallationInternal;

        private static RegistryKey OpenProductKey()
        {
            var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(KeyPath);
            if (key != null)
                return key;

            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                return machine.OpenSubKey(KeyPath);
            }
        }
    }
}
