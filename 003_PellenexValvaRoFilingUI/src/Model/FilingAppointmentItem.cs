namespace Pellenex.ValvaRo.FilingUI.Model
{
    using System.Runtime.InteropServices;
    using Microsoft.Office.Interop.Outlook;
    using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

    /// <summary>
    /// Wraps an Outlook appointment; a saved one is looked up again by entry id, an unsaved one
    /// through its property accessor.
    /// </summary>
    public class FilingAppointmentItem : FilingOutlookItem
    {
        private readonly string entryId;
        private readonly string storeId;
        private readonly PropertyAccessor propertAccessor;

        public FilingAppointmentItem(AppointmentItem appointmentItem, Communicator communicator) : base(appointmentItem, communicator)
        {
            if (!string.IsNullOrEmpty(appointmentItem.EntryID))
            {
                this.entryId = appointmentItem.EntryID;
                this.storeId = MessagesProcessor.StoreEntryId;
            }
            else
            {
                this.propertAccessor = appointmentItem.PropertyAccessor;
            }
        }

        public override Attachments GetAttachments()
        {
            var appointmentItem = this.GetItem();
            try
            {
                return appointmentItem.Attachments;
            }
            finally
            {
                if (Marshal.IsComObject(appointmentItem)) Marshal.ReleaseComObject(appointmentItem);
            }
        }

        public AppointmentItem GetItem()
        {
            return this.entryId != null
                ? Utilities.GetItemByEntryId(this.entryId, this.storeId) as AppointmentItem
                : this.propertAccessor.Parent as AppointmentItem;
        }
    }
}
