namespace Pellenex.ValvaRo.FilingUI.Model
{
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Xml.Serialization;
    using global::ValvaRo.Search;
    using global::ValvaRo.Search.Utilities;
    using global::ValvaRo.Telemetry;
    using Microsoft.Office.Interop.Outlook;
    using Pellenex.ValvaRo.Collections.Workflow;
    using Pellenex.ValvaRo.FilingUI.ViewModels;
    using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

    /// <summary>
    /// Wraps an Outlook mail item, holding either a stub that reopens it by entry id or a property
    /// accessor that reaches it again.
    /// </summary>
    public class FilingMailItem : FilingOutlookItem
    {
        private bool isEnterpriseVaultItem;
        private readonly MailItemStub mailItemStub;
        private readonly PropertyAccessor propertAccessor;

        public FilingMailItem(MailItem mailItem, Communicator communicator, bool cacheItem = false) : base(mailItem, communicator)
        {
            // Only saved, sent items with an entry id use the stub; cached, unsent or unsaved
            // items keep the live accessor so the item can still be reached.
            if (!cacheItem &&
                 !string.IsNullOrEmpty(mailItem.EntryID) &&
                 mailItem.Sent)
            {
                this.mailItemStub = new MailItemStub(mailItem.EntryID, MessagesProcessor.StoreEntryId);
            }
            else
            {
                // Hold a reference to the item so we can get the proper reference when we filter the item.
                this.propertAccessor = mailItem.PropertyAccessor;
            }
        }

        /// <summary>
        /// Never set in this class, so it always reads false.
        /// </summary>
        public override bool IsEnterpriseVaultItem
        {
            get
            {
                return this.isEnterpriseVaultItem;
            }
        }

        public override Attachments GetAttachments()
        {
            // Each call may yield a new COM reference, released here after its attachments are
            // taken.
            var mailItem = this.GetItem();
            try
            {
                // The attachments collection is returned to the caller, who owns its release.
                return mailItem.Attachments;
            }
            finally
            {
                if (Marshal.IsComObject(mailItem)) Marshal.ReleaseComObject(mailItem);
            }
        }

        /// <summary>
        /// Gets the mail item from the registered MailItemStub or the PropertyAccessor.
        /// The registered item is only adopted if 
        /// 1. An entryId was available and 2. The item is not an unsent outlook email. 
        /// Otherwise we rely on the propertyAccessor which we use to get the item.
        /// </summary>
        /// <remarks>
        /// This is because, if we rely on the MailItemStub the identifier for the item changes,
        /// following shell backup and then an enterprise vault filter. This causes blank emails 
        /// in the outlook client and in our log we have
        /// InternalFilteringAttachmentsProcessor::Filter Failure - Outlook client error. 
        /// Unable to move the item to the specified folder. A move or copy operation cannot 
        /// be performed on an Outlook Item that has never been saved. Try saving the item before 
        /// completing the operation.
        /// </remarks>
        public MailItem GetItem()
        {
            // The accessor's parent is cast with as, so a parent that is not a MailItem yields
            // null.
            return this.mailItemStub != null
                ? this.mailItemStub.GetMailItem()
                : this.propertAccessor.Parent as MailItem;
        }
    }
}
