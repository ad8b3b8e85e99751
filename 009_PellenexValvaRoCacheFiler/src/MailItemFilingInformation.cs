/*
 * Carries what is known about one mail item when it is offered for filing. This covers its store
 * and entry ids, addressing fields, body, transport headers, conversation, recipients and sent
 * time. It also holds the best suggested location, the folder type and what to do after filing. It
 * is a plain set of properties with no checks.
 */
using System;
using System.Collections.Generic;

namespace Pellenex.ValvaRo.CacheFiler
{
    public class MailItemFilingInformation
    {
        public string EntryID { get; set; }
        public string StoreEntryID { get; set; }
        public string Subject { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }
        public string Source { get; set; }
        public string TransportHeaders { get; set; }
        public string Body { get; set; }

        public bool FilingOnSend { get; set; }
        public string MessageClass { get; set; }
        public string ConversationID { get; set; }
        public List<string> Recipients { get; set; }
        public DateTime SentTime { get; set; }

        public string BestSuggestedLocationDescription { get; set; }
        public string BestSuggestedLocationGuid { get; set; }
        public string FolderType { get; set; }
        
        public AfterFilingOptions AfterFilingOptions { get; set; }
    }
}
