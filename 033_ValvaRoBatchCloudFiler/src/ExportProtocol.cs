/*
 * Batch source kinds with display text, stored and read back by integer position.
 */
using System.ComponentModel;

namespace ValvaRo.BatchCloudFiler
{
    public enum ExportProtocol
    {
        [Description("PST file")]
        LocalMailbox,

        [Description("Shared Mailbox")]
        ExchangeSharedMailboxGraph
    }
}
