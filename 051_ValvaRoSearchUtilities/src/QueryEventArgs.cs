using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace ValvaRo.Search.Utilities {
  /// <summary>
  /// Blank means the criterion is unset and no clause is added. Yes and No add an attachment-count
  /// range clause.
  /// </summary>
  public enum AttachmentsType {
    Blank,
    Yes,
    No
  }

  /// <summary>
  /// Blank means the criterion is unset. Yes and No restrict the Encrypted field to 1 or 0.
  /// </summary>
  public enum EncryptedType {
    Blank,
    Yes,
    No
  }

  /// <summary>
  /// Encapsulates search fields.
  /// </summary>
  public class QueryEventArgs : EventArgs {

    #region Constructors

    /// <summary>
    /// Every string starts empty instead of null, because QueryBuilder reads .Length and .Trim() on
    /// them without null checks.
    /// </summary>
    public QueryEventArgs() {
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
      // The MaxSize default of Int64.MaxValue and the MinSize default of 0 are the values
      // QueryBuilder treats as "no size limit".
      MaxSize = Int64.MaxValue;
      RawQuery = string.Empty;
      MessageType = MessageType.AllTypes;
      AppointmentLocation = string.Empty;
      ConversationID = string.Empty;
      Encrypted = EncryptedType.Blank;
      Categories = string.Empty;
    }

    #endregion

    #region Properties

    /// <summary>
    /// True if the query timer should be reset and restarted.
    /// </summary>
    public bool ResetTimer { get; set; }

    /// <summary>
    /// Gets or sets the conversation id.
    /// </summary>
    [DefaultValue("")]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public string ConversationID { get; set; }

    /// <summary>
    /// Gets or sets the MessageType.
    /// </summary>
    [DefaultValue(MessageType.AllTypes)]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public MessageType MessageType { get; set; }

    /// <summary>
    /// Gets or sets the Appointment location.
    /// </summary>
    [DefaultValue("")]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public string AppointmentLocation { get; set; }

    /// <summary>
    /// Gets or sets the subject contents.
    /// </summary>
    [DefaultValue("")]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public string Subject { get; set; }

    /// <summary>
    /// Gets or sets the body contents.
    /// </summary>
    [DefaultValue("")]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public string Body { get; set; }

    /// <summary>
    /// Gets or sets the from contents.
    /// </summary>
    [DefaultValue("")]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public string From { get; set; }

    /// <summary>
    /// Gets or sets the to contents.
    /// </summary>
    [DefaultValue("")]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public string To { get; set; }

    /// <summary>
    /// Gets or sets the copied contents.
    /// </summary>
    [DefaultValue("")]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public string Cc { get; set; }

    /// <summary>
    /// Gets or sets the comments contents.
    /// </summary>
    [DefaultValue("")]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public string Comments { get; set; }

    /// <summary>
    /// Gets or sets the between contents for the first field.
    /// </summary>
    [DefaultValue("")]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public string BetweenFirst { get; set; }

    /// <summary>
    /// Gets or sets the between contents for the second field.
    /// </summary>
    [DefaultValue("")]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public string BetweenSecond { get; set; }

    /// <summary>
    /// Gets or sets the attachments filename contents.
    /// </summary>
    [DefaultValue("")]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public string Attachments { get; set; }

    /// <summary>
    /// Gets or sets the .oft filename contents.
    /// </summary>
    [DefaultValue("")]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public string FileName { get; set; }

    /// <summary>
    /// Gets or sets the types of document that must be attached.
    /// </summary>
    [DefaultValue(AttachmentsType.Blank)]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public AttachmentsType AttachmentsContains { get; set; }

    /// <summary>
    /// Gets or sets the minimum size.
    /// </summary>
    [DefaultValue(0)]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public long MinSize { get; set; }

    /// <summary>
    /// Gets or sets the maximum size.
    /// </summary>
    [DefaultValue(Int64.MaxValue)]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public long MaxSize { get; set; }

    /// <summary>
    /// Gets or sets the raw query.
    /// </summary>
    [DefaultValue("")]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public string RawQuery { get; set; }

    /// <summary>
    /// Gets or sets the types of document that must be encrypted.
    /// </summary>
    [DefaultValue(EncryptedType.Blank)]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public EncryptedType Encrypted { get; set; }

    /// <summary>
    /// Gets or sets the categories.
    /// </summary>
    [DefaultValue("")]
    [JsonProperty(Required = Required.DisallowNull, DefaultValueHandling = DefaultValueHandling.Populate)]
    public string Categories { get; set; }

    #endregion
  }
}
