/*
 * Immutable record of one mail item's identifiers, addressing, headers and optional body and
 * filing details, set once through the constructor and exposed only through getters.
 */
namespace Pellenex.ValvaRo.FilingUI
{
  public class NowItem
  {
    public NowItem(bool sentitem, string mapiEntryId, string mapiStoreId, string subject, string to, string from,
        string cc, string bcc, string messageclass, string transpoortheaders, string sendingItemGuid,
        string conversationId = null, string bodyPlainText = null, string fromSmtpAddress = null,
        string graphMessageId = null, string filedByName = null)
    {
      this.SentItem = sentitem;
      this.MapiEntryId = mapiEntryId;
      this.MapiStoreId = mapiStoreId;
      this.To = to;
      this.From = from;
      this.Cc = cc;
      this.Bcc = bcc;
      this.MessageClass = messageclass;
      this.TransportHeaders = transpoortheaders;
      this.Subject = subject;
      this.SendingItemGuid = sendingItemGuid;
      // Conversation id, plain body and sender SMTP address become empty strings when omitted or
      // null, so readers of these three need no null check.
      this.ConversationId = conversationId ?? string.Empty;
      this.BodyPlainText = bodyPlainText ?? string.Empty;
      this.FromSmtpAddress = fromSmtpAddress ?? string.Empty;
      // Unlike the three above, the Graph message id and filer name stay null when not supplied;
      // the required strings are stored as given, including null.
      this.GraphMessageId = graphMessageId;
      this.FiledByName = filedByName;
    }

    public bool SentItem { get; }
    public string MapiEntryId { get; }
    public string MapiStoreId { get; }
    public string Subject { get; }
    public string To { get; }
    public string From { get; }
    public string Cc { get; }
    public string Bcc { get; }
    public string MessageClass { get; }
    public string TransportHeaders { get; }
    public string SendingItemGuid { get; }
    public string ConversationId { get; }
    public string BodyPlainText { get; }
    public string FromSmtpAddress { get; }
    public string GraphMessageId { get; }
    public string FiledByName { get; }
  }
}
