/*
 * Each public string property is one column entry, and CustomColumnSettingsManager finds them by
 * reflection. With no settings file, each property is given its own name as its value; when a file
 * is read, JSON keys fill these properties by name, and null or empty ones become empty strings. A
 * property of any type other than string is ignored by both of those reflection passes, so only
 * string properties take part in the mapping.
 */
namespace ValvaRo.Sharepoint.MetadataPopulator.Models
{
    public class CustomColumnSettings
    {
        public string EmAttachCount { get; set; }
        public string EmAttachmentNames { get; set; }
        public string EmBCC { get; set; }
        public string EmBCCSMTPAddress { get; set; }
        public string EmBody { get; set; }
        public string EmCategory { get; set; }
        public string EmCC { get; set; }
        public string EmCCSMTPAddress { get; set; }
        public string EmCompanies { get; set; }
        public string EmCon { get; set; }
        public string EmConversationID { get; set; }
        public string EmConversationIndex { get; set; }
        public string EmDate { get; set; }
        public string EmDateReceived { get; set; }
        public string EmDateSent { get; set; }
        public string EmFrom { get; set; }
        public string EmFromName { get; set; }
        public string EmFromSMTPAddress { get; set; }
        public string EmHasAttachments { get; set; }
        public string EmID { get; set; }
        public string EmImportance { get; set; }
        public string EmReceivedByName { get; set; }
        public string EmReceivedOnBehalfOfName { get; set; }
        public string EmReplyRecipientNames { get; set; }
        public string EmReplyRecipients { get; set; }
        public string EmRetentionPolicyName { get; set; }
        public string EmSensitivity { get; set; }
        public string EmSentOnBehalfOfName { get; set; }
        public string EmSubject { get; set; }
        public string EmTo { get; set; }
        public string EmToAddress { get; set; }
        public string EmToSMTPAddress { get; set; }
    }
}
