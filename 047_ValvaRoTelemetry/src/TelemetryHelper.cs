using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace ValvaRo.Telemetry
{
    public static class TelemetryHelper
    {
        /// <summary>Accounts that route to the internal GainsightPX product.</summary>
        private static readonly HashSet<string> InternalAccountIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "19000001",
            "64665566"
        };

        public const string InternalProductTag = "<internal-product-tag>";
        public const string ProductionProductTag = "<production-product-tag>";

        /// <summary>Picks the GainsightPX product tag for the given account.</summary>
        public static string ResolveProductTag(string accountId)
        {
            // Null becomes empty and whitespace is trimmed, so " 19000001 " matches. The
            // comparison ignores case.
            var normalised = (accountId ?? string.Empty).Trim();
            return InternalAccountIds.Contains(normalised) ? InternalProductTag : ProductionProductTag;
        }

        // ------------------------------------------------------------------
        // QuickFile tag encoding
        //
        // Pipe-delimited so a single tag carries every analytics field.
        // ------------------------------------------------------------------

        private const string QuickFileTagVersion = "v1";
        private const char QuickFileTagSeparator = '|';
        /// <summary>
        /// The version plus five fields. A Protocol or Guid that contains '|' raises the count, and
        /// the tag then decodes as legacy.
        /// </summary>
        private const int QuickFileTagFieldCount = 6;

        // Encodes the version and the five QuickFile analytics facts into one pipe-delimited tag.
        public static string EncodeQuickFileTag(QuickFileTelemetryContext context)
        {
            // Example: suggested, rank 2, 5 suggestions, protocol "Box" encodes as
            // "v1|1|2|5|Box|<guid>".
            return string.Join(Convert.ToString(QuickFileTagSeparator),
                new[]
                {
                    QuickFileTagVersion,
                    context.IsSuggested ? "1" : "0",
                    context.Rank.ToString(CultureInfo.InvariantCulture),
                    context.SuggestionsCount.ToString(CultureInfo.InvariantCulture),
                    context.Protocol,
                    context.Guid
                });
        }

        // Decodes a QuickFile tag. A legacy plain-GUID tag decodes to inert defaults
        // with IsSuggested = false — suggestion state is never inferred.
        public static QuickFileTelemetryContext DecodeQuickFileTag(string tag)
        {
            if (!string.IsNullOrEmpty(tag))
            {
                string[] parts = tag.Split(QuickFileTagSeparator);
                // Both the exact field count and the "v1" prefix are required. Anything else falls
                // through to the inert defaults below.
                if (parts.Length == QuickFileTagFieldCount && parts[0] == QuickFileTagVersion)
                {
                    bool isSuggested = parts[1] == "1";
                    // A malformed rank becomes -1, the not-a-suggestion value. A malformed count
                    // becomes 0.
                    int rank = ParseInt(parts[2], -1);
                    int suggestionsCount = ParseInt(parts[3], 0);
                    return new QuickFileTelemetryContext(
                        parts[5], // Guid
                        isSuggested,
                        rank,
                        suggestionsCount,
                        parts[4]  // Protocol
                    );
                }
            }

            // Legacy plain-GUID tag or malformed tag — inert defaults, no inference.
            return new QuickFileTelemetryContext(tag ?? string.Empty, false, -1, 0, string.Empty);
        }

        // Parses an int, returning the supplied fallback when the value is missing or malformed.
        private static int ParseInt(string value, int fallback)
        {
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result)
                ? result
                : fallback;
        }

        // ------------------------------------------------------------------
        // MSI upgrade-code enumeration — resolves product name and code via
        // the Windows Installer API
        // ------------------------------------------------------------------

        private const string UpgradeCodePerMachine = "{D3C4DF2A-ACAC-4658-B6DC-C42BDDC45BD0}";
        private const string UpgradeCodePerUser    = "{29fb29c7-aca4-4576-b598-2ae6aec941c5}";

        /// <summary>Returns version, product name, and product code for this installation.</summary>
        public static InstalledProductInfo GetInstalledProductInfo()
        {
            var info = new InstalledProductInfo { Version = "unknown", Product = "unknown", ProductCode = "unknown" };

            // 39 characters holds a braced GUID (38) plus the terminator.
            var sbVersion = new StringBuilder(39);
            // Index 0 takes the first related product, trying per-machine first and then per-user.
            // A non-zero result means failure, so if both fail everything stays "unknown".
            try
            {
                if (MsiEnumRelatedProducts(UpgradeCodePerMachine, 0, 0, sbVersion) != 0 &&
                    MsiEnumRelatedProducts(UpgradeCodePerUser,    0, 0, sbVersion) != 0)
                    return info;
            }
            catch (DllNotFoundException)
            {
                // No Windows Installer on this system, so there is no installation to look up.
                return info;
            }

            var productCode = sbVersion.ToString();
            var productCodeChars = new[] { '{', '}', ' ' };

            // The size is reset before each call because MsiGetProductInfo writes the returned
            // length back into it. Return codes are ignored, and an empty buffer maps to
            // "unknown".
            int size = 127;
            var sbVer = new StringBuilder(size);
            MsiGetProductInfo(productCode, "VersionString", sbVer, ref size);

            size = 127;
            var sbName = new StringBuilder(size);
            MsiGetProductInfo(productCode, "InstalledProductName", sbName, ref size);

            return new InstalledProductInfo
            {
                Version     = sbVer.Length  > 0 ? sbVer.ToString()  : "unknown",
                Product     = sbName.Length > 0 ? sbName.ToString() : "unknown",
                ProductCode = productCode.Trim(productCodeChars)
            };
        }

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiEnumRelatedProducts(
            string upgradeCode, int reserved, int index, StringBuilder productBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern int MsiGetProductInfo(
            string product, string property, StringBuilder valueBuf, ref int len);
    }

    /// <summary>
    /// QuickFile analytics facts carried inside a single pipe-delimited tag.
    /// </summary>
    public readonly struct QuickFileTelemetryContext
    {
        /// <summary>The folder GUID the user selected.</summary>
        public string Guid { get; }

        /// <summary>True when the selection came from the suggestion list.</summary>
        public bool IsSuggested { get; }

        /// <summary>Position in the suggestion list; -1 when not a suggestion.</summary>
        public int Rank { get; }

        /// <summary>Total suggestions offered.</summary>
        public int SuggestionsCount { get; }

        /// <summary>Resolved folder protocol, e.g. MAPI1, SharePoint, Box.</summary>
        public string Protocol { get; }

        /// <summary>
        /// Null strings become empty, so Guid and Protocol are never null.
        /// </summary>
        public QuickFileTelemetryContext(
            string guid, bool isSuggested, int rank, int suggestionsCount, string protocol)
        {
            Guid = guid ?? string.Empty;
            IsSuggested = isSuggested;
            Rank = rank;
            SuggestionsCount = suggestionsCount;
            Protocol = protocol ?? string.Empty;
        }
    }
}
