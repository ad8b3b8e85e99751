/*
 * Records one mailbox folder's id, display name and whether to export it, built from a Graph
 * MailFolder or by JSON deserialization.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace ValvaRo.BatchCloudFiler
{
    internal class MailboxFolder
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Starts true, so folders whose JSON lacks this field count as exported.
        /// </summary>
        public bool Export { get; set; } = true;

        public MailboxFolder()
        {
        }

        public MailboxFolder(MailFolder mailFolder)
        {
            Id = mailFolder.Id;
            Name = mailFolder.DisplayName;
        }
    }
}
