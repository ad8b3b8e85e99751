using System;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

namespace Pellenex.ValvaRo.EnterpriseVault
{
    /// <summary>
    /// The Enterprise Vault settings of a mail profile.
    /// </summary>
    public interface ISettings
    {
        /// <summary>The vault's web application, or null when the profile has no vault.</summary>
        Uri UrlBase { get; }
    }

    /// <summary>
    /// The settings the Enterprise Vault client keeps for the user (HKCU\Software\KVS\Enterprise Vault\Client
    /// "WebAppURL").
    /// </summary>
    public class Settings : ISettings
    {
        public Settings(NameSpace session)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\KVS\Enterprise Vault\Client"))
            {
                var url = key?.GetValue("WebAppURL") as string;
                if (!string.IsNullOrEmpty(url))
                {
                    UrlBase = new Uri(url.EndsWith("/", StringComparison.Ordinal) ? url : url + "/");
                }
            }
        }

        public Uri UrlBase { get; }
    }
}
