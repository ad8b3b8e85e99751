/*
 * Describes one location entry as read and written with Newtonsoft.Json, where attributes and
 * ShouldSerialize methods decide which members are left out of the output. Most string members are
 * dropped when empty, and some are also dropped when null. The folder, used and sequence members
 * carry no such rules.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace ValvaRo.Mmo365
{
    public class LocationItem
    {
        /// <summary>
        /// An empty string equals the declared default and is skipped. A null is skipped by
        /// ShouldSerializeid, so id appears only when it has text.
        /// </summary>
        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string id { get; set; }
        /// <summary>
        /// A null description is not caught by these attributes and is written as null; only an
        /// empty string is skipped. The same holds for collection.
        /// </summary>
        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string description { get; set; }
        public string folder { get; set; }
        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string site { get; set; }
        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string library_urn { get; set; }
        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string library_title { get; set; }
        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string path { get; set; }
        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string collection { get; set; }
        /// <summary>
        /// This is a public field rather than a property, which Newtonsoft still serializes by
        /// default.
        /// </summary>
        public long sequence;
        public bool used { get; set; }
        /// <summary>
        /// DefaultValue has no effect here because this JsonProperty sets only null handling. A
        /// null is omitted, but an empty string is written.
        /// </summary>
        [DefaultValue("")]
        [JsonProperty("lastusedtime", NullValueHandling = NullValueHandling.Ignore)]
        public string lastusedtime { get; set; }
        /// <summary>
        /// Capable of Sharepoint Search Service
        /// </summary>
        [JsonProperty("advancedSearch", NullValueHandling = NullValueHandling.Ignore)]
        public bool? advancedSearch { get; set; }
        /// <summary>
        /// Filed Outlook Items and Attachments in local drive can be searchable. No backend search attempted. 
        /// </summary>
        [JsonProperty("searchable", NullValueHandling = NullValueHandling.Ignore)]
        public bool? searchable { get; set; }
        /// <summary>
        /// If property value is null, property is ignored, does not return.
        /// </summary>
        public bool ShouldSerializepath()
        {
            // Newtonsoft finds these methods by the name ShouldSerialize plus the exact property
            // name, so renaming a property without its method silently drops the null check.
            return path != null;
        }
        public bool ShouldSerializesite()
        {
            return site != null;
        }
        public bool ShouldSerializeid()
        {
            return id != null;
        }
        public bool ShouldSerializelibrary_urn()
        {
            return library_urn != null;
        }
        public bool ShouldSerializelibrary_title()
        {
            return library_title != null;
        }

    }
}
