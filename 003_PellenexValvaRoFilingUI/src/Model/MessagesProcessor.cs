namespace Pellenex.ValvaRo.FilingUI.Model
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Cyredor.DmLib.Clr;
    using Microsoft.Office.Interop.Outlook;
    using Pellenex.ValvaRo.FilingUI.OutlookMethods;
    using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

    /// <summary>
    /// The items selected for filing, sorted by type, with what the dialog and the menus show for
    /// them: their attachments, the subject, comment and categories of a single item, and the
    /// locations suggested for the first of them.
    /// </summary>
    public class MessagesProcessor
    {
        private readonly ObservableCollection<FilingMailItem> filingMailItems;
        private readonly ObservableCollection<FilingMeetingItem> filingMeetingItems;
        private readonly ObservableCollection<FilingReportItem> filingReportItems;
        private readonly ObservableCollection<FilingAppointmentItem> filingAppointmentItems;
        private readonly ObservableCollection<FilingNowItem> filingNowItems = new ObservableCollection<FilingNowItem>();
        private readonly object firstItem;
        private HashSet<string> contactsForSuggestedLocations;
        private FilingDialogLocationManager filingDialogLocationManager;
        private SearchMenuLocationManager searchMenuLocationManager;

        /// <summary>
        /// isItemFiled: the items are to be filed (the filing locations are offered), else searched
        /// for (the search locations). allowedMailItemOnly: items from other mailboxes than the
        /// allowed one are left out.
        /// </summary>
        public MessagesProcessor(ObservableCollection<object> items, Communicator communicator, bool isItemFiled, bool allowedMailItemOnly)
        {
            this.ItemsFromAllowedMailBox = true;
            var selected = new ObservableCollection<object>();
            foreach (object item in items)
            {
                if (allowedMailItemOnly && !(item is NowItem) && !Utilities.IsItemFromAllowedMailBox(item))
                {
                    this.ItemsFromAllowedMailBox = false;
                    continue;
                }
                selected.Add(item);
            }

            this.firstItem = selected.FirstOrDefault();
            StoreEntryId = this.firstItem is NowItem nowItem ? nowItem.MapiStoreId : this.firstItem == null ? StoreEntryId : GetStoreEntryId(this.firstItem);
            SeggregateMessages(selected, communicator, out this.filingMailItems, out this.filingMeetingItems, out this.filingReportItems, out this.filingAppointmentItems);
            foreach (NowItem item in selected.OfType<NowItem>())
            {
                this.filingNowItems.Add(new FilingNowItem(item, communicator));
            }

            this.FilingAttachments = new ObservableCollection<FilingAttachment>(this.AllItems.SelectMany(item => item.FilingAttachments));
            this.Subject = this.MessagesCount == 1 ? MMUtils.StripSubjectTags(this.AllItems.First().Subject ?? string.Empty) : string.Empty;
            this.Comment = string.Empty;
            this.CategoryTags = string.Empty;
            if (this.MessagesCount == 1 && !(this.firstItem is NowItem))
            {
                PropertyAccessor propertyAccessor = ((dynamic)this.firstItem).PropertyAccessor;
                this.Comment = Message.GetComment(propertyAccessor) ?? string.Empty;
                this.CategoryTags = Message.GetCategories(propertyAccessor) ?? string.Empty;
            }
        }

        /// <summary>
        /// The store of the items being filed; items are looked up again in it by entry id.
        /// </summary>
        public static string StoreEntryId { get; private set; }

        public ObservableCollection<FilingMailItem> FilingMailItems => this.filingMailItems;

        public ObservableCollection<FilingMeetingItem> FilingMeetingItems => this.filingMeetingItems;

        public ObservableCollection<FilingReportItem> FilingReportItems => this.filingReportItems;

        public ObservableCollection<FilingAppointmentItem> FilingAppointmentItems => this.filingAppointmentItems;

        public ObservableCollection<FilingNowItem> FilingNowItems => this.filingNowItems;

        public int MessagesCount => this.AllItems.Count();

        /// <summary>
        /// False when an item was left out for coming from a mailbox that may not be filed from.
        /// </summary>
        public bool ItemsFromAllowedMailBox { get; }

        public ObservableCollection<FilingAttachment> FilingAttachments { get; }

        public bool AttachmentFound => this.FilingAttachments.Count > 0;

        /// <summary>
        /// The subject, comment and categories of a single item (empty for several): what the
        /// dialog shows and writes back to the item when changed.
        /// </summary>
        public string Subject { get; set; }

        public string Comment { get; set; }

        public string CategoryTags { get; set; }

        public bool IsNowSentItem => this.filingNowItems.Any(item => item.IsSentItem);

        /// <summary>
        /// The addresses the filed location is suggested for next time.
        /// </summary>
        public HashSet<string> ContactsForSuggestedLocations
        {
            get
            {
                return this.contactsForSuggestedLocations ?? (this.contactsForSuggestedLocations = FilingHelper.GetRecipientsForSuggestedLocations(this.filingMailItems, this.filingMeetingItems, this.filingAppointmentItems));
            }
        }

        /// <summary>
        /// Loaded for the items on first use.
        /// </summary>
        public FilingDialogLocationManager FilingDialogLocationManager => this.filingDialogLocationManager ?? (this.filingDialogLocationManager = this.LoadLocations(FilingDialogLocationManager.Instance));

        public SearchMenuLocationManager SearchMenuLocationManager => this.searchMenuLocationManager ?? (this.searchMenuLocationManager = this.LoadLocations(SearchMenuLocationManager.Instance));

        private IEnumerable<FilingOutlookItem> AllItems => this.filingMailItems.Cast<FilingOutlookItem>().Concat(this.filingMeetingItems).Concat(this.filingReportItems).Concat(this.filingAppointmentItems).Concat(this.filingNowItems);

        /// <summary>
        /// Whether a single mail is a reply: it holds the "mmRepliedToItem" header ("entryId|storeId"
        /// of the mail it replies to).
        /// </summary>
        public bool RepliedToItemCustomHeader()
        {
            if (this.MessagesCount != 1 || this.filingMailItems.Count != 1)
            {
                return false;
            }
            PropertyAccessor propertyAccessor = ((dynamic)this.firstItem).PropertyAccessor;
            return !string.IsNullOrEmpty(Message.GetCustomHeader(propertyAccessor, "mmRepliedToItem", false));
        }

        /// <summary>
        /// Sorts the items into mail, meeting, report and appointment items; others are left out.
        /// </summary>
        public static void SeggregateMessages(ObservableCollection<object> items, out ObservableCollection<FilingMailItem> filingMailItems, out ObservableCollection<FilingMeetingItem> filingMeetingItems, out ObservableCollection<FilingReportItem> filingReportItems, out ObservableCollection<FilingAppointmentItem> filingAppointmentItems)
        {
            SeggregateMessages(items, new Communicator(), out filingMailItems, out filingMeetingItems, out filingReportItems, out filingAppointmentItems);
        }

        private static void SeggregateMessages(ObservableCollection<object> items, Communicator communicator, out ObservableCollection<FilingMailItem> filingMailItems, out ObservableCollection<FilingMeetingItem> filingMeetingItems, out ObservableCollection<FilingReportItem> filingReportItems, out ObservableCollection<FilingAppointmentItem> filingAppointmentItems)
        {
            filingMailItems = new ObservableCollection<FilingMailItem>();
            filingMeetingItems = new ObservableCollection<FilingMeetingItem>();
            filingReportItems = new ObservableCollection<FilingReportItem>();
            filingAppointmentItems = new ObservableCollection<FilingAppointmentItem>();
            foreach (object item in items)
            {
                if (item is MailItem mailItem)
                {
                    filingMailItems.Add(new FilingMailItem(mailItem, communicator));
                }
                else if (item is MeetingItem meetingItem)
                {
                    filingMeetingItems.Add(new FilingMeetingItem(meetingItem, communicator));
                }
                else if (item is ReportItem reportItem)
                {
                    filingReportItems.Add(new FilingReportItem(reportItem, communicator));
                }
                else if (item is AppointmentItem appointmentItem)
                {
                    filingAppointmentItems.Add(new FilingAppointmentItem(appointmentItem, communicator));
                }
            }
        }

        /// <summary>
        /// A message downloaded from the vault (opened from a shortcut): it names its parent
        /// message in its "mmparentitementryid" header.
        /// </summary>
        public static bool IsDownloadedVaultItem(MailItem item)
        {
            if (item == null)
            {
                return false;
            }
            PropertyAccessor propertyAccessor = item.PropertyAccessor;
            try
            {
                return !string.IsNullOrEmpty(Message.GetCustomHeader(propertyAccessor, "mmparentitementryid", false));
            }
            finally
            {
                if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
            }
        }

        private static string GetStoreEntryId(object item)
        {
            PropertyAccessor propertyAccessor = ((dynamic)item).PropertyAccessor;
            return Message.GetStoreEntryId(propertyAccessor);
        }

        /// <summary>
        /// Loads the manager's suggestions for the first item: by its sender's chosen location,
        /// recipients, conversation and content.
        /// </summary>
        private T LoadLocations<T>(T manager) where T : MenuLocationManager
        {
            var mailItem = this.filingMailItems.FirstOrDefault()?.GetItem();
            if (mailItem == null)
            {
                manager.Load(string.Empty, string.Empty, this.Subject, new HashSet<string>(), string.Empty, string.Empty);
                return manager;
            }
            // A sender who filed on send names the location in the message's "mmsuggestedguid" header.
            string senderLocationGuid = Message.GetCustomHeader(mailItem.PropertyAccessor, "mmsuggestedguid", false);
            manager.Load(mailItem.EntryID, mailItem.ConversationID, mailItem.Subject, this.ContactsForSuggestedLocations, senderLocationGuid, mailItem.Body);
            return manager;
        }
    }
}
