using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValvaRo.Mmo365
{
    /// <summary>
    /// A licence for one user, signed with the installation's licence signing key.
    /// </summary>
    public sealed class MintedLicense
    {
        internal MintedLicense(string upn, DateTime issued, DateTime expiry, string signature)
        {
            Upn = upn;
            Issued = issued;
            Expiry = expiry;
            Signature = signature;
        }

        public string Upn { get; }

        public DateTime Issued { get; }

        public DateTime Expiry { get; }

        public string Signature { get; }

        internal static string SignedText(string upn, DateTime issued, DateTime expiry)
        {
            return new JObject
            {
                ["upn"] = upn,
                ["issued"] = issued.ToString("o", CultureInfo.InvariantCulture),
                ["expiry"] = expiry.ToString("o", CultureInfo.InvariantCulture),
            }.ToString(Formatting.None);
        }

        public string ToJson()
        {
            var json = JObject.Parse(SignedText(Upn, Issued, Expiry));
            json["signature"] = Signature;
            return json.ToString(Formatting.None);
        }
    }

    /// <summary>
    /// Mints the licence the mobile service reads from the user's OneDrive. The signing key is the
    /// installation's own (an RSA key in XML form under HKLM\Software\ValvaRo\Cloud, value
    /// "License Signing Key"); nothing here makes one, and without it no licence is minted.
    /// </summary>
    public sealed class LicenseMinter
    {
        private const string KeyPath = @"Software\ValvaRo\Cloud";
        private const string KeyValueName = "License Signing Key";

        /// <summary>How long a minted licence lasts.</summary>
        public static readonly TimeSpan Validity = TimeSpan.FromDays(30);

        /// <summary>A licence is renewed once its expiry is this close.</summary>
        public static readonly TimeSpan RenewalWindow = TimeSpan.FromDays(7);

        public MintedLicense Mint(string upn, DateTime issuedUtc)
        {
            string keyXml;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath))
            {
                keyXml = key?.GetValue(KeyValueName) as string;
            }

            if (string.IsNullOrEmpty(keyXml))
            {
                throw new InvalidOperationException("No licence signing key is installed; the licence was not minted.");
            }

            DateTime expiry = issuedUtc + Validity;
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(keyXml);
                if (rsa.PublicOnly)
                {
                    throw new InvalidOperationException("The installed licence signing key cannot sign; the licence was not minted.");
                }

                byte[] signature = rsa.SignData(Encoding.UTF8.GetBytes(MintedLicense.SignedText(upn, issuedUtc, expiry)), CryptoConfig.MapNameToOID("SHA256"));
                return new MintedLicense(upn, issuedUtc, expiry, Convert.ToBase64String(signature));
            }
        }
    }
}
