namespace Common.Utilities
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// A SharePoint location stored as "Json:{"site":..,"library_urn":..,"folder":..}".
    /// </summary>
    public class JsonLocation
    {
        private const string Prefix = "Json:";

        [JsonProperty("protocol")]
        public Protocol Protocol { get; set; }

        [JsonProperty("site")]
        public string Site { get; set; }

        [JsonProperty("library_urn")]
        public string Library_urn { get; set; }

        [JsonProperty("folder")]
        public string Folder { get; set; }

        /// <summary>
        /// Reads a "protocol:path" location. Only Json locations are described here: any other
        /// protocol gives null, and a Json location that is not valid JSON throws.
        /// </summary>
        public static JsonLocation GetLocationFromPath(string path)
        {
            if (path == null || !path.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // Stored locations end with the folder separator, which is not part of the JSON.
            return JsonConvert.DeserializeObject<JsonLocation>(path.Substring(Prefix.Length).TrimEnd('\\'));
        }

        /// <summary>
        /// Joins two parts of a SharePoint address with one '/'. A server-relative second part
        /// (starting with '/') is resolved against the first: the segments the first ends with
        /// and the second starts with are written once, so a site ".../sites/x" and a library
        /// "/sites/x/Docs" give ".../sites/x/Docs".
        /// </summary>
        public static string MergeStrings(string first, string second)
        {
            if (string.IsNullOrEmpty(first))
            {
                return second ?? string.Empty;
            }

            if (string.IsNullOrEmpty(second))
            {
                return first;
            }

            string head = first.TrimEnd('/');
            string tail = second.TrimStart('/');
            if (second.StartsWith("/", StringComparison.Ordinal))
            {
                for (int length = Math.Min(head.Length, tail.Length); length > 0; length--)
                {
                    bool headBoundary = length == head.Length || head[head.Length - length - 1] == '/';
                    bool tailBoundary = length == tail.Length || tail[length] == '/';
                    if (headBoundary && tailBoundary &&
                        string.Compare(head, head.Length - length, tail, 0, length, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return head + tail.Substring(length);
                    }
                }
            }

            return head + "/" + tail;
        }

        /// <summary>
        /// The address of the folder: site, library and folder merged.
        /// </summary>
        public string GetFullPath()
        {
            return MergeStrings(this.Site, MergeStrings(this.Library_urn, this.Folder));
        }
    }
}
