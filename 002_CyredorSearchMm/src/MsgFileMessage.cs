using System;
using System.Collections.Generic;
using System.IO;
using Cyredor.Mapi;
using MsgReader.Outlook;

namespace Cyredor.Search.Mm
{
    /// <summary>
    ///   A MAPI message opened on a .msg file (the structured storage Outlook saves), or a recipient or
    ///   attachment in one.
    /// </summary>
    internal sealed class MsgFileMessage : MAPIProp, IMessage, IDisposable
    {
        private readonly Storage m_storage;

        public MsgFileMessage(string filePath)
            : this(new Storage.Message(filePath, FileAccess.Read))
        {
        }

        private MsgFileMessage(Storage storage)
        {
            m_storage = storage;
        }

        public IEnumerable<IMAPIProp> GetRecipientTable()
        {
            foreach (Storage.Recipient recipient in ((Storage.Message)m_storage).Recipients)
            {
                yield return new MsgFileMessage(recipient);
            }
        }

        public IEnumerable<IMAPIProp> GetAttachmentTable()
        {
            // An attached message is listed as a message, any other attachment as an attachment.
            foreach (object attachment in ((Storage.Message)m_storage).Attachments)
            {
                yield return new MsgFileMessage((Storage)attachment);
            }
        }

        public void Dispose()
        {
            m_storage.Dispose();
        }

        protected override object GetProp(string schemaName)
        {
            // The name ends in "0x0037001F" for a tag, "8208001F" for a named property with an ID,
            // or in the name of a named property with a string name.
            string name = schemaName.Substring(schemaName.LastIndexOf('/') + 1);
            object value;
            if (schemaName.Contains("/proptag/"))
            {
                value = m_storage.GetMapiProperty(name.Substring(2, 4));
            }
            else
            {
                value = m_storage.GetNamedMapiProperty(schemaName.Contains("/id/") ? name.Substring(0, 4) : name);
            }
            // A time is given as MAPI gives it, in UTC.
            return (value is DateTimeOffset) ? ((DateTimeOffset)value).UtcDateTime : value;
        }
    }
}
