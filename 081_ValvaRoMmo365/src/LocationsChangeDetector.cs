using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValvaRo.Mmo365
{
    /// <summary>
    /// How each uploaded surface differs from the last uploaded payload.
    /// </summary>
    public sealed class LocationsChangeResult
    {
        public LocationsChangeResult(SurfaceChangeKind settings, SurfaceChangeKind sharePointLocations, SurfaceChangeKind nonSharePointLocations)
        {
            Settings = settings;
            SharePointLocations = sharePointLocations;
            NonSharePointLocations = nonSharePointLocations;
        }

        public SurfaceChangeKind Settings { get; }

        public SurfaceChangeKind SharePointLocations { get; }

        public SurfaceChangeKind NonSharePointLocations { get; }
    }

    /// <summary>
    /// Compares a locations payload with the fingerprint of the last uploaded one. A location's
    /// "used" and "lastusedtime" are its usage; everything else in it is structure. The payload's
    /// "comment" (its write time) is neither.
    /// </summary>
    public static class LocationsChangeDetector
    {
        private static readonly string[] UsageFields = { "used", "lastusedtime" };

        /// <summary>
        /// Without a baseline fingerprint every surface counts as a structural change.
        /// </summary>
        public static LocationsChangeResult Classify(string baselineFingerprint, string payloadJson)
        {
            string[] now = PayloadFingerprint(payloadJson).Split('|');
            string[] before = (baselineFingerprint ?? string.Empty).Split('|');
            if (before.Length != now.Length)
            {
                return new LocationsChangeResult(SurfaceChangeKind.Structural, SurfaceChangeKind.Structural, SurfaceChangeKind.Structural);
            }

            return new LocationsChangeResult(
                Kind(before[0], now[0], null, null),
                Kind(before[1], now[1], before[2], now[2]),
                Kind(before[3], now[3], before[4], now[4]));
        }

        /// <summary>
        /// The usage of every location in the payload, whichever surface it belongs to.
        /// </summary>
        public static string UsageStateFingerprint(string payloadJson)
        {
            var locations = JObject.Parse(payloadJson)["locations"] as JArray ?? new JArray();
            return Hash(new JArray(locations.Select(Usage)));
        }

        /// <summary>
        /// Settings, SharePoint structure and usage, non-SharePoint structure and usage, joined by "|".
        /// </summary>
        internal static string PayloadFingerprint(string payloadJson)
        {
            LocationsSplitResult split = LocationsSplitter.Split(payloadJson);
            var sharePoint = JObject.Parse(split.SharePointLocationsJson)["locations"] as JArray;
            var nonSharePoint = JObject.Parse(split.NonSharePointLocationsJson)["locations"] as JArray;
            return string.Join("|",
                Hash(split.SettingsJson ?? string.Empty),
                Hash(new JArray(sharePoint.Select(Structure))),
                Hash(new JArray(sharePoint.Select(Usage))),
                Hash(new JArray(nonSharePoint.Select(Structure))),
                Hash(new JArray(nonSharePoint.Select(Usage))));
        }

        private static SurfaceChangeKind Kind(string structureBefore, string structureNow, string usageBefore, string usageNow)
        {
            if (structureBefore != structureNow)
            {
                return SurfaceChangeKind.Structural;
            }

            return usageBefore != usageNow ? SurfaceChangeKind.UsageOnly : SurfaceChangeKind.None;
        }

        private static JToken Structure(JToken location)
        {
            if (!(location is JObject entry))
            {
                return location;
            }

            var copy = (JObject)entry.DeepClone();
            foreach (string field in UsageFields)
            {
                copy.Remove(field);
            }

            return copy;
        }

        private static JToken Usage(JToken location)
        {
            var usage = new JObject();
            if (location is JObject entry)
            {
                foreach (string field in UsageFields)
                {
                    usage[field] = entry[field];
                }
            }

            return usage;
        }

        private static string Hash(JToken token)
        {
            return Hash(token.ToString(Formatting.None));
        }

        private static string Hash(string text)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }
    }
}
