using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Cyredor.Mapi;

namespace Cyredor.Search.Mm
{
    /// <summary>
    ///   Reads the properties of the MAPI message, its recipient and attachment tables, and resolves
    ///   addresses through the cached address book.
    /// </summary>
    public abstract partial class EmailMetadata_Message
    {
        /// <summary> PS_PUBLIC_STRINGS: Outlook keeps the categories there, as "Keywords". </summary>
        private static readonly Guid PS_PUBLIC_STRINGS = new Guid("00020329-0000-0000-C000-000000000046");
        /// <summary> PS_INTERNET_HEADERS: filing stamps the "mmfiledby" header there. </summary>
        private static readonly Guid PS_INTERNET_HEADERS = new Guid("00020386-0000-0000-C000-000000000046");
        private static readonly Guid PSETID_Appointment = new Guid("00062002-0000-0000-C000-000000000046");

        private const ushort PT_BOOLEAN = 0x000B;
        private const ushort PT_UNICODE = 0x001F;
        private const ushort PT_SYSTIME = 0x0040;
        private const ushort PT_MV_UNICODE = 0x101F;

        private const uint PR_SENDER_ENTRYID = 0x0C190102;
        private const uint PR_CLIENT_SUBMIT_TIME = 0x00390040;
        private const uint PR_MESSAGE_DELIVERY_TIME = 0x0E060040;
        private const uint PR_TRANSPORT_MESSAGE_HEADERS = 0x007D001F;
        private const uint PR_HTML = 0x10130102;
        private const uint PR_CONVERSATION_ID = 0x30130102;
        private const uint PR_RECIPIENT_TYPE = 0x0C150003;
        private const uint PR_DISPLAY_NAME = 0x3001001F;
        private const uint PR_ADDRTYPE = 0x3002001F;
        private const uint PR_EMAIL_ADDRESS = 0x3003001F;
        private const uint PR_SMTP_ADDRESS = 0x39FE001F;
        private const uint PR_ATTACH_FILENAME = 0x3704001F;
        private const uint PR_ATTACH_LONG_FILENAME = 0x3707001F;
        private const uint PR_ATTACH_CONTENT_ID = 0x3712001F;
        private const uint PR_ATTACHMENT_HIDDEN = 0x7FFE000B;

        /// <summary>
        ///   The string properties that <c>AddProperty</c> handles by fixed tag.
        /// </summary>
        private static readonly uint[] m_stringPropertyTags =
        {
            0x0e02001f, 0x0e03001f, 0x0e04001f, 0x0e1d001f, 0x0037001f, 0x0c1a001f,
            0x0042001f, 0x0c1f001f, 0x0c1e001f, 0x001a001f, 0x1000001f, 0x3004001f
        };

        /// <summary>
        ///   Adds the string, categories and sent date properties of the message and notes the sender's entry ID.
        /// </summary>
        private void AddProperties()
        {
            m_ulCategoriesPropertyTag = m_Message.GetIDFromName(PS_PUBLIC_STRINGS, "Keywords", PT_MV_UNICODE);
            m_ulFiledByPropertyTag = m_Message.GetIDFromName(PS_INTERNET_HEADERS, "mmfiledby", PT_UNICODE);

            foreach (uint tag in m_stringPropertyTags)
            {
                AddStringProperty(tag, m_Message.GetProp(tag) as string);
            }
            AddStringProperty(m_ulFiledByPropertyTag, m_Message.GetProp(m_ulFiledByPropertyTag) as string);

            // A multi-valued property comes as an array (of objects, from Outlook).
            IEnumerable categories = m_Message.GetProp(m_ulCategoriesPropertyTag) as IEnumerable;
            if (categories != null && !(categories is string))
            {
                List<string> values = new List<string>();
                foreach (object category in categories)
                {
                    values.Add(category.ToString());
                }
                AddProperty(m_ulCategoriesPropertyTag, values);
            }

            byte[] senderEntryId = m_Message.GetProp(PR_SENDER_ENTRYID) as byte[];
            if (senderEntryId != null)
            {
                m_senderEntryID = ToHex(senderEntryId);
            }

            // A message that was never sent has no submit time; a received one has its delivery time.
            object sentDate = m_Message.GetProp(PR_CLIENT_SUBMIT_TIME) ?? m_Message.GetProp(PR_MESSAGE_DELIVERY_TIME);
            if (sentDate is DateTime)
            {
                Set("SentDate", ((DateTime)sentDate).ToUniversalTime());
            }
        }

        /// <summary>
        ///   A message without the filed-by property may still carry the "mmfiledby" header in its transport
        ///   headers, as a filed message that was sent on does.
        /// </summary>
        private void BuildFiledByProperty()
        {
            if (!m_bFiledBySet)
            {
                string headers = m_Message.GetProp(PR_TRANSPORT_MESSAGE_HEADERS) as string;
                Match header = Regex.Match(headers ?? string.Empty, @"^mmfiledby:(.*)$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                if (header.Success)
                {
                    AddStringProperty(m_ulFiledByPropertyTag, header.Groups[1].Value);
                }
            }
        }

        /// <summary>
        ///   A message without a plain text body gets the text of its HTML body.
        /// </summary>
        private void VerifyBodyProperty()
        {
            if (!Exists("Body"))
            {
                object html = m_Message.GetProp(PR_HTML);
                string text = (html is byte[]) ? Encoding.UTF8.GetString((byte[])html) : html as string;
                if (!string.IsNullOrEmpty(text))
                {
                    text = Regex.Replace(text, @"<(head|script|style)\b.*?</\1\s*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    Set("Body", WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", " ")).Trim());
                }
            }
        }

        /// <summary>
        ///   Builds the attachment properties by the rule <c>SetMessage(String)</c> keeps for MIME files: hidden
        ///   attachments and those the body shows by content ID are embedded; the others are named.
        /// </summary>
        private void BuildAttachmentProperties()
        {
            StringBuilder attachmentNames = new StringBuilder();
            foreach (IMAPIProp attachment in m_Message.GetAttachmentTable())
            {
                object hidden = attachment.GetProp(PR_ATTACHMENT_HIDDEN);
                if ((hidden != null && Convert.ToBoolean(hidden)) || attachment.GetProp(PR_ATTACH_CONTENT_ID) is string)
                {
                    m_EmbeddedAttachments++;
                }
                else
                {
                    string name = (attachment.GetProp(PR_ATTACH_LONG_FILENAME) ?? attachment.GetProp(PR_ATTACH_FILENAME) ?? attachment.GetProp(PR_DISPLAY_NAME)) as string ?? string.Empty;
                    m_NonEmbeddedAttachments++;
                    m_Attachments.Add(name);
                    attachmentNames.AppendFormat("\"{0}\" ", name);
                }
            }
            if (m_NonEmbeddedAttachments > 0)
            {
                Set("Attachments", attachmentNames.ToString());
                Set("NonEmbeddedAttachments", m_NonEmbeddedAttachments);
            }
            else if (m_EmbeddedAttachments > 0)
            {
                Set("EmbeddedAttachments", m_EmbeddedAttachments);
            }
        }

        /// <summary>
        ///   Builds the appointment properties: start, end, location, recurrence and all-day.
        /// </summary>
        private void BuildCalendarItemProperties()
        {
            object start = GetAppointmentProperty(0x820D, PT_SYSTIME);
            object end = GetAppointmentProperty(0x820E, PT_SYSTIME);
            if (start is DateTime)
            {
                Set("AppointmentStartTime", ((DateTime)start).ToUniversalTime());
            }
            if (end is DateTime)
            {
                Set("AppointmentEndTime", ((DateTime)end).ToUniversalTime());
            }
            Set("AppointmentLocation", GetAppointmentProperty(0x8208, PT_UNICODE) as string ?? string.Empty);
            Set("RecurrencePattern", GetAppointmentProperty(0x8232, PT_UNICODE) as string ?? string.Empty);
            object recurring = GetAppointmentProperty(0x8223, PT_BOOLEAN);
            object allDay = GetAppointmentProperty(0x8215, PT_BOOLEAN);
            Set("Recurring", (recurring != null && Convert.ToBoolean(recurring)) ? 1 : 0);
            Set("AllDayEvent", (allDay != null && Convert.ToBoolean(allDay)) ? 1 : 0);
        }

        /// <summary>
        ///   Builds the conversation ID property, the hex text of PR_CONVERSATION_ID as Outlook shows it.
        /// </summary>
        private void BuildConversationIDProperty()
        {
            byte[] conversationId = m_Message.GetProp(PR_CONVERSATION_ID) as byte[];
            if (conversationId != null && conversationId.Length > 0)
            {
                Set("ConversationID", ToHex(conversationId));
            }
        }

        /// <summary>
        ///   Determines if the message is protected by rights management: its class is "IPM.Note.rpmsg..." or
        ///   its protected content is attached as "message.rpmsg".
        /// </summary>
        /// <returns> Is the message rights protected? </returns>
        private bool IsRightsProtected()
        {
            return (m_messageClass != null && m_messageClass.StartsWith("IPM.Note.rpmsg", StringComparison.OrdinalIgnoreCase)) ||
                m_Attachments.Exists(name => string.Equals(name, "message.rpmsg", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        ///   The SMTP address of an address, or of a display name written "=name"; empty when unresolved.
        /// </summary>
        private string getSmtpEmailAddress(string address)
        {
            return m_addressBook.GetSmtpAddress(address);
        }

        private string getSmtpEmailAddressFromEntryId(string entryId)
        {
            return m_addressBook.GetSmtpAddressFromEntryId(entryId);
        }

        /// <summary>
        ///   The rows of the recipient table by recipient type (MAPI_TO, MAPI_CC, MAPI_BCC).
        /// </summary>
        private static Dictionary<uint, List<EmailRecipient>> getRecipients(IMessage message)
        {
            Dictionary<uint, List<EmailRecipient>> recipients = new Dictionary<uint, List<EmailRecipient>>();
            foreach (IMAPIProp row in message.GetRecipientTable())
            {
                uint type = Convert.ToUInt32(row.GetProp(PR_RECIPIENT_TYPE) ?? 0);
                List<EmailRecipient> ofType;
                if (!recipients.TryGetValue(type, out ofType))
                {
                    ofType = new List<EmailRecipient>();
                    recipients.Add(type, ofType);
                }
                ofType.Add(new EmailRecipient(GetText(row, PR_DISPLAY_NAME), GetText(row, PR_ADDRTYPE), GetText(row, PR_EMAIL_ADDRESS), GetText(row, PR_SMTP_ADDRESS)));
            }
            return recipients;
        }

        private object GetAppointmentProperty(int id, ushort type)
        {
            return m_Message.GetProp(m_Message.GetIDFromName(PSETID_Appointment, id, type));
        }

        private unsafe void AddStringProperty(uint tag, string value)
        {
            if (value != null)
            {
                fixed (char* szValue = value)
                {
                    AddProperty(tag, szValue);
                }
            }
        }

        private static string GetText(IMAPIProp row, uint tag)
        {
            return row.GetProp(tag) as string ?? string.Empty;
        }

        private static string ToHex(byte[] value)
        {
            return BitConverter.ToString(value).Replace("-", string.Empty);
        }
    }
}
