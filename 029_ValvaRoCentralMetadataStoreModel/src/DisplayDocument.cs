/*
 * Extends the indexed document with fields for showing a search hit, such as a tenant, a score and
 * UTC times. Properties marked JsonIgnore are skipped when Newtonsoft.Json writes or reads the
 * object. They exist only in memory and must be filled in after a result is deserialized.
 */
using System;
using Newtonsoft.Json;

namespace ValvaRo.CentralMetadataStore.Models
{
  [Serializable]
  public class DisplayDocument : IndexDocument
  {
    public string TenantId { get; set; }
    public float Score { get; set; }

    // UTC date and time
    public DateTime SentDateUtc { get; set; }

    public string ToEmailAddress { get; set; }
    public string CcEmailAddress { get; set; }

    [JsonIgnore]
    public string FolderName { get; set; }

    [JsonIgnore]
    public string ItemName { get; set; }

    [JsonIgnore]
    public DisplayDocumentLocation DocumentLocation { get; set; }

    [JsonIgnore]
    public string FilingLocationDescription { get; set; }

    [JsonIgnore]
    public string FilingLocationCollection { get; set; }

    public bool Cached { get; set; }

    // UTC date and time
    public DateTime AppointmentStartTimeUtc { get; set; }

    // UTC date and time
    public DateTime AppointmentEndTimeUtc { get; set; }

    /// <summary>
    /// MessageType here is a plain string, unlike the MessageType enum used in the query fields.
    /// </summary>
    public string MessageType { get; set; }

    [JsonIgnore]
    public string AttachmentNames { get; set; }

    [JsonIgnore]
    public string WebUrl { get; set; }
  }
}
