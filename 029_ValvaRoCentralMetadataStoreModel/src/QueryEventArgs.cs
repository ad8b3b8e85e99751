/*
 * Describes the search filters a query can carry: text and address fields, size bounds, attachment
 * and encryption choices, and a message type. The constructor gives every filter the same value as
 * its DefaultValue attribute. An object built in code therefore starts from the same settings that
 * the attributes declare. DocumentsQueryRequestFields derives from this class and adds date
 * bounds. Each of the three enums puts its neutral member first, so that member has the numeric
 * value 0.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace ValvaRo.CentralMetadataStore.Models
{
  public class QueryEventArgs : EventArgs
  {
    /// <summary>
    /// Strings start empty rather than null, so every text filter begins as an empty string, not as
    /// a missing value.
    /// </summary>
    public QueryEventArgs()
    {
      ResetTimer = true;
    
      Subject = string.Empty;
      Body = string.Empty;
      From = string.Empty;
      To = string.Empty;
      Cc = string.Empty;
      Comments = string.Empty;
      BetweenFirst = string.Empty;
      BetweenSecond = string.Empty;
      Attachments = string.Empty;
      FileName = string.Empty;
      AttachmentsContains = AttachmentsType.Blank;
      MinSize = 0;
      MaxSize = long.MaxValue;
      RawQuery = string.Empty;
      MessageType = MessageType.AllTypes;
      AppointmentLocation = string.Empty;
      ConversationID = string.Empty;
      Encrypted = EncryptedType.Blank;
      Categories = string.Empty;
    }

    /// <summary>
    /// ResetTimer has no JsonProperty settings, so the key is optional in JSON and keeps the
    /// constructor's true when it is absent.
    /// </summary>
    public bool ResetTimer { get; set; }

    [DefaultValue("")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public string ConversationID { get; set; }

    /// <summary>
    /// Without a StringEnumConverter, Newtonsoft.Json writes these enums as numbers, for example
    /// MessageType.Report as 6. SortOrder, by contrast, is written by name.
    /// </summary>
    [DefaultValue(MessageType.AllTypes)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public MessageType MessageType { get; set; }

    [DefaultValue("")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public string AppointmentLocation { get; set; }

    [DefaultValue("")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public string Subject { get; set; }

    [DefaultValue("")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public string Body { get; set; }

    [DefaultValue("")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public string From { get; set; }

    [DefaultValue("")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public string To { get; set; }

    [DefaultValue("")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public string Cc { get; set; }

    [DefaultValue("")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public string Comments { get; set; }

    [DefaultValue("")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public string BetweenFirst { get; set; }

    [DefaultValue("")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public string BetweenSecond { get; set; }

    /// <summary>
    /// Attachments is a free string, separate from AttachmentsContains, which holds one of the
    /// Blank, Yes or No members.
    /// </summary>
    [DefaultValue("")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public string Attachments { get; set; }

    [DefaultValue("")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public string FileName { get; set; }

    [DefaultValue(AttachmentsType.Blank)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public AttachmentsType AttachmentsContains { get; set; }

    /// <summary>
    /// The starting bounds of 0 and long.MaxValue cover every non-negative size, so a fresh object
    /// sets no size limit.
    /// </summary>
    [DefaultValue(0)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public long MinSize { get; set; }

    [DefaultValue(long.MaxValue)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public long MaxSize { get; set; }

    [DefaultValue("")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public string RawQuery { get; set; }

    [DefaultValue(EncryptedType.Blank)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public EncryptedType Encrypted { get; set; }

    [DefaultValue("")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public string Categories { get; set; }
  }

  /// <summary>
  /// Blank, Yes and No have the values 0, 1 and 2, so a default AttachmentsType reads as Blank.
  /// </summary>
  public enum AttachmentsType
  {
    Blank,
    Yes,
    No
  }

  /// <summary>
  /// Numbered the same way, so a default EncryptedType is Blank.
  /// </summary>
  public enum EncryptedType
  {
    Blank,
    Yes,
    No
  }

  /// <summary>
  /// The Description attributes give readable labels, such as "Calendar Items - All" for
  /// CalendarItemsAll. The values run from 0 for AllTypes to 6 for Report.
  /// </summary>
  public enum MessageType
  {
    [Description("All Types")]
    AllTypes,
    [Description("Message")]
    Message,
    [Description("Calendar Items - All")]
    CalendarItemsAll,
    [Description("Appointment")]
    Appointment,
    [Description("Meeting Request")]
    MeetingRequest,
    [Description("Meeting Response")]
    MeetingResponse,
    [Description("Report")]
    Report
  }
}
