namespace Pellenex.ValvaRo.FilingUI.Model
{
    using System.Runtime.InteropServices;
    using Microsoft.Office.Interop.Outlook;
    using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

    /// <summary>
    /// Wraps an Outlook meeting item; a saved one is looked up again by entry id, an unsaved one
    /// through its property accessor.
    /// </summary>
    public class FilingMeetingItem : FilingOutlookItem
    {
        private readonly MeetingItemStub meetingItemStub;
        private readonly PropertyAccessor propertAccessor;

        public FilingMeetingItem(MeetingItem meetingItem, Communicator communicator) : base(meetingItem, communicator)
        {
            if (!string.IsNullOrEmpty(meetingItem.EntryID))
            {
                this.meetingItemStub = new MeetingItemStub(meetingItem.EntryID, MessagesProcessor.StoreEntryId);
            }
            else
            {
                this.propertAccessor = meetingItem.PropertyAccessor;
            }
        }

        public override Attachments GetAttachments()
        {
            var meetingItem = this.GetItem();
            try
            {
                return meetingItem.Attachments;
            }
            finally
            {
                if (Marshal.IsComObject(meetingItem)) Marshal.ReleaseComObject(meetingItem);
            }
        }

        public MeetingItem GetItem()
        {
            return this.meetingItemStub != null
                ? this.meetingItemStub.GetItem()
                : this.propertAccessor.Parent as MeetingItem;
        }
    }
}
