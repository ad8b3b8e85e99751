namespace Pellenex.ValvaRo.FilingUI.Model
{
    using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

    /// <summary>
    /// A message sent or read through the Now client, filed from its details (no Outlook item).
    /// </summary>
    public class FilingNowItem : FilingOutlookItem
    {
        public FilingNowItem(NowItem nowItem, Communicator communicator) : base(nowItem, communicator)
        {
            this.IsSentItem = nowItem.SentItem;
            this.SendingItemGuid = nowItem.SendingItemGuid;
            this.GraphMessageId = nowItem.GraphMessageId;
            this.FiledByName = nowItem.FiledByName;
            this.ConversationId = nowItem.ConversationId;
            this.BodyPlainText = nowItem.BodyPlainText;
            this.FromSmtpAddress = nowItem.FromSmtpAddress;
        }

        public bool IsSentItem { get; }

        public string SendingItemGuid { get; }

        public string GraphMessageId { get; }

        public string FiledByName { get; }

        public string ConversationId { get; }

        public string BodyPlainText { get; }

        public string FromSmtpAddress { get; }
    }
}
