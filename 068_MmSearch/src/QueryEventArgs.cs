/*
 * Carries the search criteria of one query as an event payload that can also round-trip through
 * Json.NET. The constructor and the DefaultValue attributes give each criterion the same starting
 * value, so an object built in code matches one read from JSON that leaves fields out. Strings
 * start empty, the enums start at Blank or AllTypes, and the size range runs from 0 to
 * long.MaxValue. Each JSON-mapped property rejects an explicit null, so deserializing never leaves
 * one of them null.
 */
using System;
using Newtonsoft.Json;
using System.ComponentModel;

namespace MmSearch
{
    public class QueryEventArgs : EventArgs
    {
        /// <summary>
        /// Keep these assignments in step with the DefaultValue attributes below. Populate writes
        /// the attribute value for a member missing from the JSON, while this constructor sets the
        /// value for objects built in code and for members Json.NET never touches.
        /// </summary>
        public QueryEventArgs()
        {
            ResetTimer = true;
            this.Subject = string.Empty;
            this.Body = string.Empty;
            this.From = string.Empty;
            this.To = string.Empty;
            this.Cc = string.Empty;
            this.Comments = string.Empty;
            this.BetweenFirst = string.Empty;
            this.BetweenSecond = string.Empty;
            this.Attachments = string.Empty;
            this.FileName = string.Empty;
            this.AttachmentsContains = AttachmentsType.Blank;
            // Together with MaxSize at long.MaxValue, this starts the size range as wide as a long
            // allows above zero, so the defaults exclude no non-negative value.
            this.MinSize = 0;
            this.MaxSize = long.MaxValue;
            this.RawQuery = string.Empty;
            this.MessageType = MessageType.AllTypes;
            this.AppointmentLocation = string.Empty;
            this.ConversationID = string.Empty;
            this.Encrypted = EncryptedType.Blank;
            this.Categories = string.Empty;
            this.FiledBy = string.Empty;
        }

        /// <summary>
        /// This property has no JsonProperty or DefaultValue attribute, so its only default is the
        /// true set in the constructor; on deserialization it stays true unless the JSON names it.
        /// </summary>
        public bool ResetTimer { get; set; }

        /// <summary>
        /// Populate makes a ConversationID missing from the JSON come back as the empty string, and
        /// DisallowNull makes an explicit null fail with a JsonSerializationException. Because the
        /// Ignore flag is not part of this setting, a value equal to its default is still written
        /// when serializing. The same pair of settings repeats on every property below.
        /// </summary>
        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public string ConversationID { get; set; }

        /// <summary>
        /// Enum defaults in these attributes have to name the same member that the constructor
        /// assigns, here AllTypes.
        /// </summary>
        [DefaultValue(MessageType.AllTypes)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public MessageType MessageType { get; set; }

        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public string AppointmentLocation { get; set; }

        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public string Subject { get; set; }

        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public string Body { get; set; }

        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public string From { get; set; }

        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public string To { get; set; }

        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public string Cc { get; set; }

        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public string Comments { get; set; }

        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public string BetweenFirst { get; set; }

        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public string BetweenSecond { get; set; }

        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public string Attachments { get; set; }

        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public string FileName { get; set; }

        [DefaultValue(AttachmentsType.Blank)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public AttachmentsType AttachmentsContains { get; set; }

        [DefaultValue(0)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public long MinSize { get; set; }

        /// <summary>
        /// With MinSize at 0, this upper default leaves the range open for any non-negative long.
        /// </summary>
        [DefaultValue(long.MaxValue)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public long MaxSize { get; set; }

        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public string RawQuery { get; set; }

        [DefaultValue(MmSearch.EncryptedType.Blank)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public EncryptedType Encrypted { get; set; }

        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public string Categories { get; set; }

        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
        public string FiledBy { get; set; }
    }
}
