// Stands in for Outlook's attachments (Microsoft.Office.Interop.Outlook.Attachments, Attachment): the
// files attached to an item, copied in when added.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface Attachments : IEnumerable
    {
        int Count { get; }

        Attachment this[object Index] { get; }

        Attachment Add(object Source, object Type, object Position, object DisplayName);

        /// <summary>By 1-based position.</summary>
        void Remove(int Index);
    }

    public interface Attachment
    {
        string FileName { get; }

        string DisplayName { get; set; }

        PropertyAccessor PropertyAccessor { get; }

        OlAttachmentType Type { get; }

        /// <summary>The 1-based position in the item's attachments.</summary>
        int Index { get; }

        void SaveAsFile(string Path);
    }

    public class AttachmentsClass : Attachments
    {
        private readonly List<AttachmentClass> attachments = new List<AttachmentClass>();

        public int Count => attachments.Count;

        /// <summary>By 1-based position.</summary>
        public Attachment this[object Index] => attachments[Convert.ToInt32(Index) - 1];

        /// <summary>Source is the path of the file to attach; its content is copied now.</summary>
        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            string path = Source as string ?? throw new COMException("An attachment is added from the path of a file.", unchecked((int)0x80070057));
            var attachment = new AttachmentClass(Path.GetFileName(path), File.ReadAllBytes(path));
            if (DisplayName is string name && name.Length > 0)
            {
                attachment.DisplayName = name;
            }
            if (Position is int position && position >= 1 && position <= attachments.Count)
            {
                attachments.Insert(position - 1, attachment);
            }
            else
            {
                attachments.Add(attachment);
            }
            attachment.Owner = this;
            return attachment;
        }

        internal IReadOnlyList<AttachmentClass> All => attachments;

        internal int IndexOf(AttachmentClass attachment) => attachments.IndexOf(attachment) + 1;

        public void Remove(int Index) => attachments.RemoveAt(Index - 1);

        public IEnumerator GetEnumerator() => attachments.ToArray().GetEnumerator();
    }

    public class AttachmentClass : Attachment
    {
        internal AttachmentClass(string fileName, byte[] data)
        {
            FileName = fileName;
            DisplayName = fileName;
            Data = data;
            PropertyAccessor = new PropertyAccessorClass(new Dictionary<int, (Func<object>, Action<object>)>
            {
                [0x3707] = (() => FileName, null),
                [0x3001] = (() => DisplayName, v => DisplayName = (string)v),
                [0x3701] = (() => Data, null),
            });
        }

        public string FileName { get; }

        public string DisplayName { get; set; }

        public PropertyAccessor PropertyAccessor { get; }

        internal byte[] Data { get; }

        internal AttachmentsClass Owner { get; set; }

        /// <summary>Files attached by value only are held.</summary>
        public OlAttachmentType Type => OlAttachmentType.olByValue;

        public int Index => Owner == null ? 0 : Owner.IndexOf(this);

        public void SaveAsFile(string Path) => File.WriteAllBytes(Path, Data);

        internal PropertyAccessorClass Properties => (PropertyAccessorClass)PropertyAccessor;
    }
}
