/*
 * Holds one searchable item: message headers and addresses, attachment counts, calendar details
 * and where the stored item lives. It has no behaviour. Values come in through settable properties
 * and go out unchanged when serialized.
 */
using System;

namespace ValvaRo.CentralMetadataStore.Models
{
  [Serializable]
  public class IndexDocument
  {
    public string Id { get; set; }
    public string From { get; set; }
    public string To { get; set; }
    public string Cc { get; set; }
    public string Bcc { get; set; }

    /// <summary>
    /// A DateTime property that is never set holds DateTime.MinValue.
    /// </summary>
    public DateTime SentDate { get; set; }

    public string Subject { get; set; }
    public string Normalised_Subject { get; set; }
    public string SenderEmailAddress { get; set; }
    public string ToEmailAddresses { get; set; }
    public string CcEmailAddresses { get; set; }
    public string BccEmailAddresses { get; set; }
    public string Comment { get; set; }
    public long EmbeddedAttachments { get; set; }
    public long NonEmbeddedAttachments { get; set; }
    public string Attachments { get; set; }

    // Outlook categories list (csv)
    public string Categories { get; set; }

    public string MessageClass { get; set; }
    public DateTime AppointmentStartTime { get; set; }
    public DateTime AppointmentEndTime { get; set; }
    public string AppointmentLocation { get; set; }
    public string RecurrencePattern { get; set; }
    /// <summary>
    /// Recurring, AllDayEvent and Encrypted are ints, not bools, so the type itself allows values
    /// other than 0 and 1.
    /// </summary>
    public int Recurring { get; set; }
    public int AllDayEvent { get; set; }

    public int Encrypted { get; set; }
    public string ConversationID { get; set; }
    public string FiledBy { get; set; }

    // Storage details for the document

    public DateTime LastWriteTime { get; set; }
    public string Body { get; set; }

    public string Protocol { get; set; } // file scheme or EDB

    public string Location { get; set; } // Path or EDB GUID

    public string LocationFolderName { get; set; } // Folder or Outlook change number

    /// <summary>
    /// Size is a long, the same type as the MinSize and MaxSize bounds in the query fields.
    /// </summary>
    public long Size { get; set; }
  }
}
