namespace Common.Utilities
{
    using System;
    using System.Linq;
    using Microsoft.Win32;

    /// <summary>
    /// What the installed licence allows, read from the licence details the key manager keeps
    /// under HKCU\Software\Pellenex\ValvaRo\Info.
    /// </summary>
    public static class Features
    {
        private const string ProductKeyPath = @"Software\Pellenex\ValvaRo";
        private const string InfoKeyPath = ProductKeyPath + @"\Info";
        private const string Unlicensed = "unlicensed";

        /// <summary>
        /// True only when a licence is installed and its feature list names the feature.
        /// With no licence nothing is allowed.
        /// </summary>
        public static bool IsFeatureAllowed(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || string.IsNullOrEmpty(ReadInfo("LicType")))
            {
                return false;
            }

            string features = ReadInfo("Features");
            return !string.IsNullOrEmpty(features) &&
                   features.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                           .Any(feature => string.Equals(feature.Trim(), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The licence type, or "unlicensed" when no licence is installed.</summary>
        public static string GetLicenseType()
        {
            string type = ReadInfo("LicType");
            return string.IsNullOrEmpty(type) ? Unlicensed : type;
        }

        public static string GetAccountId()
        {
            return ReadInfo("AccountId");
        }

        public static string GetCustomerName()
        {
            return ReadInfo("Licensee");
        }

        public static string GetInstallationType()
        {
            return ReadInfo("InstallationType");
        }

        /// <summary>The installed version; where none is recorded, this assembly's version.</summary>
        public static string GetAppVersion()
        {
            return Read(ProductKeyPath, "Version") ?? typeof(Features).Assembly.GetName().Version.ToString();
        }

        public static string GetPrimaryEmailAddress()
        {
            return Read(ProductKeyPath, "PrimaryEmailAddress");
        }

        public static void SetPrimaryEmailAddress(string address)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ProductKeyPath))
            {
                key.SetValue("PrimaryEmailAddress", address ?? string.Empty, RegistryValueKind.String);
            }
        }

        private static string ReadInfo(string name)
        {
            return Read(InfoKeyPath, name);
        }

        private static string Read(string keyPath, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, false))
            {
                return key?.GetValue(name) as string;
            }
        }
    }
}
