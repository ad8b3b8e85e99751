/*
 * A SharePoint target for filing, identified by site, library URN, folder and path, with display
 * and bookkeeping fields. Json.NET attributes map the library properties to snake-case keys.
 * Explicit code turns six of the fields into compact JSON and reads them back.
 */
using Common.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValvaRo.BatchCloudFiler
{
    public class SharePointImportLocation : ImportLocation
    {
        public int Sequence { get; set; }
        public string Id { get; set; }
        public string Description { get; set; }
        public string Site { get; set; }

        /// <summary>
        /// Sets the snake-case key used when Json.NET serializes or deserializes the object through
        /// its properties.
        /// </summary>
        [JsonProperty("library_urn")]
        public string LibraryUrn { get; set; }
        public string Folder { get; set; }

        [JsonProperty("library_title")]
        public string LibraryTitle { get; set; }
        public string Path { get; set; }
        public string Collection { get; set; }
        public bool Used { get; set; }

        /// <summary>
        /// Creates an empty instance whose properties are filled by assignment.
        /// </summary>
        public SharePointImportLocation() { }

        /// <summary>
        /// Reads the same six keys that GetJsonData writes. Sequence, Id, LibraryTitle and Used
        /// keep their defaults.
        /// </summary>
        public SharePointImportLocation(string importLocationJson)
        {
            JObject jObject = JObject.Parse(importLocationJson);
            Description = jObject["description"].Value<string>();
            Site = jObject["site"].Value<string>();
            LibraryUrn = jObject["library_urn"].Value<string>();
            Folder = jObject["folder"].Value<string>();
            Path = jObject["path"].Value<string>();
            Collection = jObject["collection"].Value<string>();
        }

        /// <summary>
        /// Stores only the fields needed to locate the target again, so Sequence, Id, LibraryTitle
        /// and Used are not kept.
        /// </summary>
        public override string GetJsonData()
        {
            JObject jObject = new JObject
            {
                { "description", Description },
                { "site", Site },
                { "library_urn", LibraryUrn },
                { "folder", Folder },
                { "path", Path },
                { "collection", Collection }
            };

            return jObject.ToString(Formatting.None, null);
        }
    }
}
