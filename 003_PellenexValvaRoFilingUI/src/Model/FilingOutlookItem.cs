/*
 * Wraps an Outlook item or a NowItem for filing, lazily building a collection of FilingAttachment
 * entries from the non-embedded attachments that GetAttachments supplies, and keeps their
 * selection in step with a subject-level grouping and an "include all" switch through the
 * communicator's messenger. The constructor fixes the entry ID and two message IDs derived from
 * it. The first read of FilingAttachments builds the list and registers the three notification
 * handlers, so none of them runs before then. Header changes push one value to every attachment,
 * attachment changes recompute the group's tri-state selection, and both then report to
 * "UpdateIncludeAllStatus".
 */
using System.Runtime.InteropServices;

namespace Pellenex.ValvaRo.FilingUI.Model
{
    using global::Common.Menu;
    using Pellenex.ValvaRo.FilingUI.OutlookMethods;
    using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;

    using Microsoft.Office.Interop.Outlook;


    public class FilingOutlookItem
    {
        private AttachmentGroupingBySubject groupBySubject;

        /// <summary>
        /// Holds subject, To, From, Cc, Bcc, message class and transport headers in that order, and
        /// is filled only for a NowItem.
        /// </summary>
        private (string, string , string , string , string , string, string) nowitemdata;

        private string entryID;

        private string mapiStoreEntryID;

        private string subject;

        private Communicator communicator;

        private string groupMessageID;

        private string attachmentsMessageID;

        private ObservableCollection<FilingAttachment> filingAttachments;

        /// <summary>
        /// A NowItem supplies its MAPI IDs and gets no grouping, so groupBySubject stays null; any
        /// other item is read late-bound through EntryID and Subject, leaves mapiStoreEntryID null
        /// and gets a grouping tied to groupMessageID.
        /// </summary>
        protected FilingOutlookItem(object item, Communicator communicator)
        {
            if(item is NowItem)
            {
                var nowitem = (NowItem)item;

                this.entryID = nowitem.MapiEntryId;
                this.mapiStoreEntryID = nowitem.MapiStoreId;
                this.subject = nowitem.Subject;

                this.Nowitemdata = (nowitem.Subject, nowitem.To, nowitem.From, nowitem.Cc, nowitem.Bcc, nowitem.MessageClass, nowitem.TransportHeaders);

                this.communicator = communicator;

                // Appending the entry ID gives each item its own channels, so entry "AB12" listens
                // on "HeaderModifedAB12" and "ChildModifiedAB12".
                this.groupMessageID = "HeaderModifed" + this.entryID;
                this.attachmentsMessageID = "ChildModified" + this.entryID;

                this.groupBySubject = null;

            }
            else
            {
                this.entryID = ((dynamic)item).EntryID;
                this.subject = ((dynamic)item).Subject;

                this.communicator = communicator;

                this.groupMessageID = "HeaderModifed" + this.entryID;
                this.attachmentsMessageID = "ChildModified" + this.entryID;

                this.groupBySubject = new AttachmentGroupingBySubject(this.subject, this.communicator, this.groupMessageID);
            }


        }

        public string MapiStoreEntryID => this.mapiStoreEntryID;

        public string EntryID => this.entryID;

        public string Subject => this.subject;

        public virtual bool IsEnterpriseVaultItem => false;

        public ObservableCollection<FilingAttachment> FilingAttachments
        {
            get
            {
                // Once built the field is never null again, because GetAttachmentsList always
                // returns a collection, so the handlers are registered only once per instance.
                if(this.filingAttachments is null)
                {
                    this.BuildAttachmentsInformation();
                }

                return this.filingAttachments;
            }
        }

        public (string, string, string, string, string, string, string) Nowitemdata
        {
            get { return this.nowitemdata; }
            set { this.nowitemdata = value; }
        }

        /// <summary>
        /// The base item has no attachments, so its list stays empty unless a subclass overrides
        /// this.
        /// </summary>
        public virtual Attachments GetAttachments()
        {
            return null;
        }

        private void BuildAttachmentsInformation()
        {
            this.filingAttachments = this.GetAttachmentsList();

            this.communicator.Messenger.Register(this.groupMessageID, this.HeaderModifiedNotification);

            this.communicator.Messenger.Register(this.attachmentsMessageID, this.ChildModifiedNotification);

            // This message name carries no entry ID, so every item whose list has been built
            // reacts to it.
            this.communicator.Messenger.Register("IncludeAllModified", this.InculdeAllModifiedNotification);
        }

        private ObservableCollection<FilingAttachment> GetAttachmentsList()
        {
            ObservableCollection<FilingAttachment> attachmentsList = new ObservableCollection<FilingAttachment>();

            Attachments attachments = this.GetAttachments();
            if(attachments is not null)
            {
                try
                {
                    foreach(Attachment attachment in attachments)
                    {
                        try
                        {
                            // Embedded attachments are left out of the list.
                            if(!Message.IsEmbeddedAttachment(attachment))
                            {
                                FilingAttachment eachAttachment = new FilingAttachment(this.EntryID, this.subject, attachment.Index, attachment.FileName, this.groupBySubject, this.communicator, this.attachmentsMessageID);

                                attachmentsList.Add(eachAttachment);
                            }
                        }
                        finally
                        {
                            // Each attachment is released in a finally block, so a failing
                            // FilingAttachment constructor does not keep the COM reference alive;
                            // the collection itself is released after the loop.
                            _ = Marshal.IsComObject(attachment) ? Marshal.ReleaseComObject(attachment) : 0;
                        }
                    }
                }
                finally
                {
                    _ = Marshal.IsComObject(attachments) ? Marshal.ReleaseComObject(attachments) : 0;
                }
            }

            return attachmentsList;
        }

        private void HeaderModifiedNotification(object parameter)
        {
            bool value = (bool)parameter;

            foreach(var eachFilingAttachment in this.FilingAttachments)
            {
                eachFilingAttachment.SetSelectionToFile(value);
            }

            this.RaiseIncludeAllUpdateNeededNotification(value);
        }

        private void ChildModifiedNotification(object parameter)
        {
            bool? newValue;

            // All returns true for an empty list, so an item without attachments reports true.
            if(this.FilingAttachments.All(item => item.IsSelectedToFile))
            {
                newValue = true;
            }
            else if(this.FilingAttachments.All(item => !item.IsSelectedToFile))
            {
                newValue = false;
            }
            else
            {
                newValue = null;
            }

            // Null-conditional because NowItem instances have no grouping.
            this.groupBySubject?.SetSelection(newValue);

            // A null (mixed) selection converts to false, so two selected attachments out of three
            // report false to the include-all status.
            this.RaiseIncludeAllUpdateNeededNotification(Convert.ToBoolean(newValue, CultureInfo.InvariantCulture));
        }

        private void InculdeAllModifiedNotification(object parameter)
        {
            bool value = (bool)parameter;

            this.groupBySubject?.SetSelection(value);

            foreach(var eachFilingAttachment in this.FilingAttachments)
            {
                eachFilingAttachment.SetSelectionToFile(value);
            }
        }
        private void RaiseIncludeAllUpdateNeededNotification(bool value)
        {
            // The result of NotifyColleagues is discarded.
            _ = this.communicator.Messenger.NotifyColleagues("UpdateIncludeAllStatus", value);
        }
    }
}
