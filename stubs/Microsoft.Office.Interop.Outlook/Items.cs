// Stands in for Outlook's items (Microsoft.Office.Interop.Outlook.MailItem, MeetingItem,
// AppointmentItem, ReportItem): each holds its properties, recipients and attachments in memory,
// lives in a folder once saved (or, opened from a message file, is saved back to it), opens in an inspector and raises Reply when replied to.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ItemEvents_10_ReplyEventHandler(object Response, ref bool Cancel);

    public delegate void ItemEvents_10_SendEventHandler(ref bool Cancel);

    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_ReplyEventHandler Reply;

        event ItemEvents_10_SendEventHandler Send;
    }

    public interface _MailItem
    {
        string EntryID { get; }

        string MessageClass { get; set; }

        string Subject { get; set; }

        string Body { get; set; }

        string HTMLBody { get; set; }

        OlBodyFormat BodyFormat { get; set; }

        string To { get; set; }

        string CC { get; set; }

        string BCC { get; set; }

        string SenderName { get; }

        string SenderEmailAddress { get; }

        /// <summary>"SMTP", or "EX" for an Exchange sender.</summary>
        string SenderEmailType { get; }

        string Categories { get; set; }

        bool IsConflict { get; }

        string ConversationID { get; }

        Application Application { get; }

        bool Sent { get; }

        DateTime SentOn { get; }

        DateTime ReceivedTime { get; }

        Recipients Recipients { get; }

        Attachments Attachments { get; }

        PropertyAccessor PropertyAccessor { get; }

        object Parent { get; }

        NameSpace Session { get; }

        void Save();

        void SaveAs(string Path, object Type);

        void Display([System.Runtime.InteropServices.Optional] object Modal);

        object Move(MAPIFolder DestFldr);

        void Delete();

        MailItem Reply();

        void PrintOut();
    }

    public interface MailItem : _MailItem, ItemEvents_10_Event
    {
    }

    public interface _MeetingItem
    {
        string EntryID { get; }

        string MessageClass { get; set; }

        string Subject { get; set; }

        bool Sent { get; }

        DateTime SentOn { get; }

        DateTime ReceivedTime { get; }

        Recipients Recipients { get; }

        PropertyAccessor PropertyAccessor { get; }

        string SenderName { get; }

        string SenderEmailAddress { get; }

        string SenderEmailType { get; }

        Attachments Attachments { get; }

        Application Application { get; }

        void Save();
    }

    public interface MeetingItem : _MeetingItem, ItemEvents_10_Event
    {
    }

    public interface _AppointmentItem
    {
        string EntryID { get; }

        string Subject { get; set; }

        string MessageClass { get; set; }

        Recipients Recipients { get; }

        PropertyAccessor PropertyAccessor { get; }

        Attachments Attachments { get; }

        Application Application { get; }

        void Save();
    }

    public interface AppointmentItem : _AppointmentItem, ItemEvents_10_Event
    {
    }

    public interface _ReportItem
    {
        string EntryID { get; }

        string MessageClass { get; set; }

        string Subject { get; set; }

        bool IsConflict { get; }

        string ConversationID { get; }

        Attachments Attachments { get; }

        PropertyAccessor PropertyAccessor { get; }

        void Save();
    }

    public interface ReportItem : _ReportItem, ItemEvents_10_Event
    {
    }

    /// <summary>What every kind of item holds. Public members are what late-bound callers reach.</summary>
    public abstract class OutlookItem : DispatchObject, ItemEvents_10_Event
    {
        /// <summary>Outlook's value for a date that is not set.</summary>
        internal static readonly DateTime NoDate = new DateTime(4501, 1, 1);

        private readonly Running outlook;

        private FolderClass folder;

        private ItemEvents_10_ReplyEventHandler reply;

        private protected OutlookItem(Running outlook, FolderClass folder, string messageClass)
        {
            this.outlook = outlook;
            this.folder = folder;
            MessageClass = messageClass;
            Recipients = new RecipientsClass(outlook.Session);
            Attachments = new AttachmentsClass();
            PropertyAccessor = new PropertyAccessorClass(new Dictionary<int, (Func<object>, Action<object>)>
            {
                [0x001A] = (() => MessageClass, v => MessageClass = (string)v),
                [0x0037] = (() => Subject, v => Subject = (string)v),
                [0x0E1D] = (() => NormalizedSubject, null),
                [0x1000] = (() => Body, v => Body = (string)v),
                [0x0C1A] = (() => NullIfEmpty(SenderName), null),
                [0x0C1F] = (() => NullIfEmpty(SenderEmailAddress), null),
                [0x0C1E] = (() => SenderEmailAddress.Contains("@") ? "SMTP" : null, null),
                [0x3008] = (() => LastModificationTime.ToUniversalTime(), null),
                [0x0E08] = (() => Size, null),
                [0x0E04] = (() => To, null),
                [0x0E03] = (() => CC, null),
                [0x0E02] = (() => BCC, null),
                [0x0039] = (() => Sent ? (object)SentOn.ToUniversalTime() : null, null),
                [0x0E06] = (() => ReceivedTime == NoDate ? null : (object)ReceivedTime.ToUniversalTime(), null),
                [0x0FFF] = (() => PropertyAccessorClass.HexToBinary(EntryID), null),
                [0x0FFB] = (() => folder == null ? null : PropertyAccessorClass.HexToBinary(folder.StoreID), null),
            });
            ConversationID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            ((PropertyAccessorClass)PropertyAccessor).Parent = this;
        }

        internal static OutlookItem Create(string messageClass, FolderClass folder, Running outlook)
        {
            OutlookItem item;
            if (messageClass.StartsWith("IPM.Schedule.Meeting", StringComparison.OrdinalIgnoreCase))
            {
                item = new MeetingItemClass(outlook, folder);
            }
            else if (messageClass.StartsWith("REPORT.", StringComparison.OrdinalIgnoreCase))
            {
                item = new ReportItemClass(outlook, folder);
            }
            else if (messageClass.StartsWith("IPM.Appointment", StringComparison.OrdinalIgnoreCase))
            {
                item = new AppointmentItemClass(outlook, folder);
            }
            else
            {
                item = new MailItemClass(outlook, folder);
            }
            item.MessageClass = messageClass;
            return item;
        }

        internal static OutlookItem Create(OlItemType type, FolderClass folder, Running outlook)
        {
            switch (type)
            {
                case OlItemType.olMailItem:
                    return new MailItemClass(outlook, folder);
                case OlItemType.olAppointmentItem:
                    return new AppointmentItemClass(outlook, folder);
                default:
                    throw new COMException("Items of type " + type + " are not held by this Outlook.");
            }
        }

        event ItemEvents_10_ReplyEventHandler ItemEvents_10_Event.Reply
        {
            add { reply += value; }
            remove { reply -= value; }
        }

        private ItemEvents_10_SendEventHandler send;

        event ItemEvents_10_SendEventHandler ItemEvents_10_Event.Send
        {
            add { send += value; }
            remove { send -= value; }
        }

        /// <summary>The user sends the item: Send is raised and, unless a handler cancels it, the item is sent; true when sent.</summary>
        public bool Send()
        {
            bool cancel = false;
            send?.Invoke(ref cancel);
            if (!cancel)
            {
                Sent = true;
                SentOn = DateTime.Now;
                Save();
            }
            return !cancel;
        }

        /// <summary>Empty until the item is first saved.</summary>
        public string EntryID { get; private set; } = string.Empty;

        public string MessageClass { get; set; }

        public string Subject { get; set; } = string.Empty;

        public string Body { get; set; } = string.Empty;

        public string HTMLBody { get; set; } = string.Empty;

        public OlBodyFormat BodyFormat { get; set; } = OlBodyFormat.olFormatHTML;

        /// <summary>Set for a delivered item; Outlook gives the sender's display name.</summary>
        public string SenderName { get; set; } = string.Empty;

        public string SenderEmailAddress { get; set; } = string.Empty;

        /// <summary>The item's categories, comma-separated as Outlook gives them.</summary>
        public string Categories { get; set; } = string.Empty;

        public bool Sent { get; set; }

        public DateTime SentOn { get; set; } = NoDate;

        public DateTime ReceivedTime { get; set; } = NoDate;

        public DateTime CreationTime { get; } = DateTime.Now;

        /// <summary>When the item was last saved.</summary>
        public DateTime LastModificationTime { get; private set; } = DateTime.Now;

        /// <summary>The bytes the item takes: its text and its attachments.</summary>
        public int Size => (Subject.Length + Body.Length + HTMLBody.Length) * 2 + AttachmentList.All.Sum(a => a.Data.Length);

        public string ConversationID { get; internal set; }

        public bool IsConflict { get; set; }

        public Recipients Recipients { get; }

        public Attachments Attachments { get; }

        public PropertyAccessor PropertyAccessor { get; }

        /// <summary>Display names of the recipients of each kind, as Outlook shows them.</summary>
        public string To { get => RecipientList.Names(OlMailRecipientType.olTo); set => RecipientList.Replace(OlMailRecipientType.olTo, value); }

        public string CC { get => RecipientList.Names(OlMailRecipientType.olCC); set => RecipientList.Replace(OlMailRecipientType.olCC, value); }

        public string BCC { get => RecipientList.Names(OlMailRecipientType.olBCC); set => RecipientList.Replace(OlMailRecipientType.olBCC, value); }

        /// <summary>The folder the item is in; an item not yet saved has the session as parent.</summary>
        public object Parent => (object)folder ?? outlook.Session;

        public NameSpace Session => outlook.Session;

        public Application Application => outlook.Application;

        public string SenderEmailType => SenderEmailAddress.Length == 0 || SenderEmailAddress.Contains("@") ? "SMTP" : "EX";

        internal RecipientsClass RecipientList => (RecipientsClass)Recipients;

        internal AttachmentsClass AttachmentList => (AttachmentsClass)Attachments;

        internal PropertyAccessorClass Properties => (PropertyAccessorClass)PropertyAccessor;

        internal Running Outlook => outlook;

        /// <summary>The subject without its prefix such as "RE: " or "FW: ".</summary>
        internal string NormalizedSubject
        {
            get
            {
                int colon = Subject.IndexOf(": ", StringComparison.Ordinal);
                return colon > 0 && colon <= 3 && Subject.Substring(0, colon).Trim().Length == colon ? Subject.Substring(colon + 2) : Subject;
            }
        }

        /// <summary>The message file an item opened by OpenSharedItem came from.</summary>
        internal string SharedFile { get; set; }

        /// <summary>Keeps the item in its folder (the Drafts folder of the default store for a new item);
        /// an item opened from a message file is written back to that file.</summary>
        public void Save()
        {
            if (SharedFile != null)
            {
                SavedFile.Write(this, SharedFile, OlSaveAsType.olMSG);
                LastModificationTime = DateTime.Now;
                return;
            }
            if (folder == null)
            {
                folder = (FolderClass)outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);
            }
            if (EntryID.Length == 0)
            {
                EntryID = Ids.New();
            }
            folder.ItemList.Put(this);
            LastModificationTime = DateTime.Now;
        }

        /// <summary>Writes the item to a file of the type (.msg when none is given).</summary>
        public void SaveAs(string Path, object Type)
        {
            var type = Type is OlSaveAsType t ? t : Type is int i ? (OlSaveAsType)i : OlSaveAsType.olMSG;
            SavedFile.Write(this, Path, type);
        }

        public void Display(object Modal) => outlook.Inspectors.Open(this);

        /// <summary>This machine has no printer, so printing fails as it does in Outlook without one.</summary>
        public void PrintOut() => throw new COMException("No printer is installed.", unchecked((int)0x80004005));

        /// <summary>An item opened from a message file leaves the file and goes into the folder.</summary>
        public object Move(MAPIFolder DestFldr)
        {
            SharedFile = null;
            folder?.ItemList.Take(this);
            folder = (FolderClass)DestFldr;
            Save();
            return this;
        }

        /// <summary>Moves the item to Deleted Items; deleting it there removes it.</summary>
        public void Delete()
        {
            var deleted = folder == null ? null : (FolderClass)folder.StoreObject.GetDefaultFolder(OlDefaultFolders.olFolderDeletedItems);
            folder?.ItemList.Take(this);
            if (deleted != null && deleted != folder)
            {
                folder = deleted;
                deleted.ItemList.Put(this);
            }
        }

        /// <summary>Raises Reply for a response made to this item; false when a handler cancelled it.</summary>
        protected bool RaiseReply(object response)
        {
            bool cancel = false;
            reply?.Invoke(response, ref cancel);
            return !cancel;
        }

        private static string NullIfEmpty(string value) => string.IsNullOrEmpty(value) ? null : value;
    }

    public class MailItemClass : OutlookItem, MailItem
    {
        internal MailItemClass(Running outlook, FolderClass folder)
            : base(outlook, folder, "IPM.Note")
        {
        }

        /// <summary>A new unsent reply to the sender, in the same conversation; null when a Reply handler cancels it.</summary>
        public MailItem Reply()
        {
            var response = new MailItemClass(Outlook, null)
            {
                Subject = "RE: " + NormalizedSubject,
                Body = Environment.NewLine + Environment.NewLine + "From: " + SenderName + Environment.NewLine + "Subject: " + Subject + Environment.NewLine + Environment.NewLine + Body,
                ConversationID = ConversationID,
            };
            if (SenderName.Length > 0 || SenderEmailAddress.Length > 0)
            {
                response.RecipientList.Add(SenderName.Length > 0 ? SenderName : SenderEmailAddress, SenderEmailAddress, OlMailRecipientType.olTo);
            }
            return RaiseReply(response) ? response : null;
        }
    }

    public class MeetingItemClass : OutlookItem, MeetingItem
    {
        internal MeetingItemClass(Running outlook, FolderClass folder)
            : base(outlook, folder, "IPM.Schedule.Meeting.Request")
        {
        }
    }

    public class AppointmentItemClass : OutlookItem, AppointmentItem
    {
        internal AppointmentItemClass(Running outlook, FolderClass folder)
            : base(outlook, folder, "IPM.Appointment")
        {
        }
    }

    public class ReportItemClass : OutlookItem, ReportItem
    {
        internal ReportItemClass(Running outlook, FolderClass folder)
            : base(outlook, folder, "REPORT.IPM.Note.NDR")
        {
        }
    }
}
