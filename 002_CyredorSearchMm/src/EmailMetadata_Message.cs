using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Cyredor.Mapi;
using Pellenex.Diagnostics;
using InternetAddressList = MimeKit.InternetAddressList;
using MimeMessage = MimeKit.MimeMessage;
using MailboxAddress = MimeKit.MailboxAddress;


namespace Cyredor.Search.Mm
{
    /// <summary>
    ///   Provides storage for data extracted from e-mail messages.
    /// </summary>
    /// <remarks>
    ///   This class will be updated sporadically when new e-mail leave messages 
    ///   are encountered.
    /// </remarks>
    [DefaultMember("Item")]
    public abstract partial class EmailMetadata_Message : Metadata
    {
        private uint m_ulCategoriesPropertyTag;
        private uint m_ulFiledByPropertyTag;
        private bool m_bFiledBySet;
        private IMessage m_Message;
        private CCachedAddressBook m_addressBook;
        private readonly List<string> m_Attachments;
        private long m_EmbeddedAttachments;
        private long m_NonEmbeddedAttachments;
        private string m_senderEntryID;
        private string m_senderEmailAddress;
        private string m_senderAddressType;
        private string m_senderName;
        private string m_senderRepresentingName;
        private string m_messageClass;
        private string m_signingAttachment;

        /// <summary>
        ///   Initialises a new <c>EmailMetadata</c> instance.
        /// </summary>
        /// <param name="indexData"> The index data instance that provides storage for the extracted data. </param>
        /// <param name="addressBook"> A reference to the cached address book instance that should be used to resolve addresses. </param>
        /// <param name="message"> An optional reference to an unmanaged <c>IMessage</c> instance that should be used to read the message properties. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="addressBook"/> is <b>nullptr</b>. </exception>
        protected EmailMetadata_Message(Index indexData, CCachedAddressBook addressBook,
            IMessage message)
            : base(indexData)
        {
            m_ulCategoriesPropertyTag = 0;
            m_ulFiledByPropertyTag = 0;
            m_bFiledBySet = false;
            // The message pointer may be null here; the Outlook and file subclasses pass null and
            // set it later through SetMessage(IMessage*).
            m_Message = message;
            m_addressBook = addressBook;
            m_Attachments = new List<string>();
            // Fields are assigned before this check, so the exception leaves a partly initialised
            // object; nothing else reads it since construction fails.
            if (addressBook == null)
            {
                throw new ArgumentNullException("addressBook");
            }
        }

        protected void SetMessage(String filePath)
        {
            // Reads the whole file with MimeKit; a missing or malformed file throws out of this
            // method before any property is set.
            MimeMessage message = MimeMessage.Load(filePath);
            IEnumerator<MailboxAddress> imailBoxList = message.From.Mailboxes.GetEnumerator();
            InternetAddressList mbTo = message.To;

            IEnumerable<MailboxAddress> mailboxesTo = mbTo.Mailboxes;
            InternetAddressList mbCc = message.Cc;
            IEnumerable<MailboxAddress> mailboxesCc = mbCc.Mailboxes;
            InternetAddressList mbBcc = message.Bcc;

            IEnumerable<MailboxAddress> mailboxesBcc = mbBcc.Mailboxes;
            IEnumerator<MailboxAddress> eToEnumerator = mailboxesTo.GetEnumerator();
            IEnumerator<MailboxAddress> eCcEnumerator = mailboxesCc.GetEnumerator();
            IEnumerator<MailboxAddress> eBccEnumerator = mailboxesBcc.GetEnumerator();

            // Each accumulator starts as a single space so that IsNullOrWhiteSpace treats it as
            // empty on the first mailbox; an address list with no mailboxes therefore stores " ",
            // not an empty string.
            string senderEmailAddress = " ";
            string from = " ";
            string to_Email = " ";
            string to_Name = " ";
            string cc_Email = " ";
            string cc_Name = " ";
            string bcc_Email = " ";
            string bcc_Name = " ";
            string email;
            // With several From mailboxes only the last one is kept, because each pass overwrites
            // both values.
            if (imailBoxList.MoveNext())
            {
                do
                {
                    MimeKit.MailboxAddress mailbox = imailBoxList.Current;
                    senderEmailAddress = mailbox.Address;
                    if (!string.IsNullOrWhiteSpace(mailbox.Name))
                        from = mailbox.Name;
                    else
                        from = mailbox.Address;

                } while (imailBoxList.MoveNext());
            }
            if (eToEnumerator.MoveNext())
            {
                do
                {
                    MimeKit.MailboxAddress mbTmp = eToEnumerator.Current;
                    if (string.IsNullOrWhiteSpace(to_Email))
                    {
                        to_Email = mbTmp.Address;
                        // A mailbox with no display name falls back to its address, so the name
                        // list keeps one entry per recipient.
                        if (!string.IsNullOrWhiteSpace(mbTmp.Name))
                            to_Name = mbTmp.Name;
                        else
                            to_Name = mbTmp.Address;
                    }
                    else
                    {
                        to_Email = to_Email + "; " + mbTmp.Address;

                        if (!string.IsNullOrWhiteSpace(mbTmp.Name))
                            to_Name = to_Name + "; " + mbTmp.Name;
                        else
                            to_Name = to_Name + "; " + mbTmp.Address;

                    }
                } while (eToEnumerator.MoveNext());
            }
            if (eCcEnumerator.MoveNext())
            {
                do
                {
                    MimeKit.MailboxAddress mbTmp = eCcEnumerator.Current;
                    if (string.IsNullOrWhiteSpace(cc_Email))
                    {
                        cc_Email = mbTmp.Address;
                        if (!string.IsNullOrWhiteSpace(mbTmp.Name))
                            cc_Name = mbTmp.Name;
                        else
                            cc_Name = mbTmp.Address;
                    }
                    else
                    {
                        cc_Email = cc_Email + "; " + mbTmp.Address;

                        if (!string.IsNullOrWhiteSpace(mbTmp.Name))
                            cc_Name = cc_Name + "; " + mbTmp.Name;
                        else
                            cc_Name = cc_Name + "; " + mbTmp.Address;

                    }
                } while (eCcEnumerator.MoveNext());
            }
            if (eBccEnumerator.MoveNext())
            {
                do
                {
                    MimeKit.MailboxAddress mbTmp = eBccEnumerator.Current;
                    if (string.IsNullOrWhiteSpace(bcc_Email))
                    {
                        bcc_Email = mbTmp.Address;
                        if (!string.IsNullOrWhiteSpace(mbTmp.Name))
                            bcc_Name = mbTmp.Name;
                        else
                            bcc_Name = mbTmp.Address;
                    }
                    else
                    {
                        bcc_Email = bcc_Email + "; " + mbTmp.Address;

                        if (!string.IsNullOrWhiteSpace(mbTmp.Name))
                            bcc_Name = bcc_Name + "; " + mbTmp.Name;
                        else
                            bcc_Name = bcc_Name + "; " + mbTmp.Address;

                    }
                } while (eBccEnumerator.MoveNext());
            }
            Set("From", from);
            Set("SenderEmailAddress", senderEmailAddress);
            Set("To", to_Name);
            Set("ToEmailAddresses", to_Email);
            Set("Cc", cc_Name);
            Set("CcEmailAddresses", cc_Email);
            Set("Bcc", bcc_Name);
            Set("BccEmailAddresses", bcc_Email);
            Set("Subject", message.Subject);
            email = string.Empty;
            // Only the upper-case "FW:" and "RE:" are removed, wherever they occur; "Re:" or
            // "Fwd:" stay. A null subject becomes an empty string first so Replace cannot throw.
            Set("Normalised_Subject", (message.Subject ?? string.Empty).Replace("FW:", email).Replace("RE:", email));
            
            // The first plain-text part that is not an attachment is the one stored in "Body";
            // without one, the last other text part (such as the HTML body) is stored.
            foreach (MimeKit.MimeEntity mimeEn in message.BodyParts)
            {
                if (mimeEn is MimeKit.TextPart && !mimeEn.IsAttachment)
                {
                    var bp = (mimeEn as MimeKit.TextPart);
                    Set("Body", bp.Text);
                    if (bp.IsPlain)
                        break;
                }
            }
            Set("MessageClass", "IPM.Note");
            // Stored in UTC so sent dates from different time zones compare correctly in range
            // queries.
            DateTime date = message.Date.UtcDateTime;
            Set("SentDate", date);
            long embeddedCounter = 0, counter = 0;
            // Counts body parts that carry a file name in their disposition; these are treated as
            // embedded items such as inline images.
            foreach (MimeKit.MimeEntity mm in message.BodyParts)
            {
                if (mm.ContentDisposition != null && mm.ContentDisposition.FileName != null)
                {
                    embeddedCounter++;
                }
            }
            var attachments = message.Attachments;
            StringBuilder attachmentNames = new StringBuilder();
            foreach (MimeKit.MimeEntity enity in attachments)
            {
                if (enity != null && enity.ContentDisposition != null)
                {
                    counter++;
                    // Each name is quoted and followed by a space, e.g. "a.pdf" "b.doc" , so names
                    // containing spaces stay intact.
                    attachmentNames.AppendFormat("\"{0}\" ", enity.ContentDisposition.FileName);
                }
            }
            // Embedded attachments are recorded only when there are no regular attachments; a
            // message with both reports only the non-embedded count.
            if (counter > 0)
            {
                Set("Attachments", attachmentNames.ToString());
                Set("NonEmbeddedAttachments", counter);
            }
            else if (embeddedCounter > 0)
            {
                Set("EmbeddedAttachments", embeddedCounter);
            }
        }

        /// <summary>
        ///   Sets the IMessage instance to use to build metadata.
        /// </summary>
        /// <remarks>
        ///   This method should be used to set the message instance that should be used for extracting metadata
        ///   only when it is known.  In some circumstances address list information (represented by an IAddrBook
        ///   instance) must be accessed before the IMessage instance is known.  In that case the address list
        ///   information can be accessed through AddAddrInfoProperties and this method can then be used to set
        ///   the IMessage instance to access for other purposes.
        /// </remarks>
        /// <exception cref="ArgumentNullException"> <paramref name="message"/> is <b>nullptr</b>. </exception>
        protected void SetMessage(IMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            m_Message = message;
        }

        /// <summary>
        ///   Adds all properties that can be extracted, either from an <c>IMsgStore</c>, <c>IMAPIFolder</c> or a <c>SBinary</c> entry.
        /// </summary>
        protected void AddAllProperties()
        {
            OnAnnounce(new Report(ReportLevelType.Info, this, "Extracting data"));

            // Order matters: AddProperties fills the sender, message class and filed-by fields
            // that the later Build steps read, and IsCalendarItem needs the message class.
            AddProperties();
            BuildFiledByProperty();
            VerifyBodyProperty();
            BuildAttachmentProperties();
            BuildSenderProperties();
            BuildRecipientProperties();
            if (IsCalendarItem())
            {
                BuildCalendarItemProperties();
            }

            BuildConversationIDProperty();
        }

        /// <summary>
        ///   Determines if the message is encrypted by S/MIME.
        /// </summary>
        /// <returns> Is the message encrypted by S/MIME? </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool IsSMIMEEncrypted()
        {
            bool returnValue;

            // The message class must be set before this runs; a null class throws on StartsWith
            // when the first comparison fails.
            if (string.Compare(m_messageClass, "IPM.Note.SMIME", true) == 0 ||
                (m_messageClass.StartsWith("IPM.InfoPathForm.", StringComparison.OrdinalIgnoreCase) &&
                 m_messageClass.EndsWith(".SMIME", StringComparison.OrdinalIgnoreCase)))
            {
                returnValue = true;
            }
            else
            {
                returnValue = false;
            }

            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>
        ///   Builds the encrypted property from the rights protected property and the message class.
        /// </summary>
        protected void BuildEncryptedProperty()
        {
            // The non-short-circuit | evaluates both checks every time.
            SetEncryptedProperty(IsSMIMEEncrypted() | IsRightsProtected());
        }

        /// <summary>
        ///   Sets the encrypted metadata property to the specified value.
        /// </summary>
        /// <param name="bEncrypted"> Is the message encrypted? </param>
        protected void SetEncryptedProperty([MarshalAs(UnmanagedType.U1)] bool bEncrypted)
        {
            int nEncrypted = bEncrypted ? 1 : 0; // 1 or 0

            Set("Encrypted", nEncrypted);
        }

        /// <summary>
        ///   Adds the specified multi-value string property, that has an associated <i>tag</i>, to this <c>EmailMetadata</c> instance.
        /// </summary>
        /// <remarks>
        ///   This method handles <c>PR_CATEGORIES</c>.
        /// </remarks>
        /// <param name="tag"> The tags value. </param>
        /// <param name="values"> The collection of metadata values. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="values"/> is <b>nullptr</b>. </exception>
        private void AddProperty(uint tag, List<string> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            // Only the categories tag is handled here; any other multi-valued tag throws.
            if (tag == m_ulCategoriesPropertyTag)
            {
                // An empty list sets nothing, so an existing "Categories" value is kept.
                int nValues = values.Count;
                if (nValues > 0)
                {
                    int nLowerBound = 0;
                    int nUpperBound = nValues - 1;

                    StringBuilder categoriesBuilder = new StringBuilder();
                    int i = nLowerBound;
                    if (nLowerBound != nValues)
                    {
                        do
                        {
                            // Values are joined with ", " and no trailing separator, e.g.
                            // {"Red","Blue"} gives "Red, Blue".
                            categoriesBuilder.Append(values[i]);
                            if (i != nUpperBound)
                            {
                                categoriesBuilder.Append(", ");
                            }
                            ++i;
                        }
                        while (i != nValues);
                    }
                    Set("Categories", categoriesBuilder.ToString());
                }
                GC.KeepAlive(this);
            }
            else
            {
                throw new ArgumentOutOfRangeException("tag", tag, "Unhandled multi-valued string property tag");
            }
        }

        /// <summary>
        ///   Adds the specified long property, that has an associated <i>tag</i>, to this <c>EmailMetadata</c> instance.
        /// </summary>
        /// <remarks>
        ///   This method handles nothing.
        /// </remarks>
        /// <param name="tag"> The <i>tag</i> value. </param>
        /// <param name="value"> The metadata value. </param>
        private void AddProperty(uint tag, int value)
        {
            // No long-valued tag is handled, so every call throws.
            throw new ArgumentOutOfRangeException("tag", tag, "Unhandled long value property tag");
        }

        /// <summary>
        ///   Adds the specified string property, that has an associated <i>tag</i>, to this <c>EmailMetadata</c> instance.
        /// </summary>
        /// <remarks>
        ///   This method handles <c>PR_DISPLAY_BCC</c>, <c>PR_DISPLAY_CC</c>, <c>PR_DISPLAY_TO</c>, <c>PR_FILED_BY</c>,
        ///   <c> PR_NORMALIZED_SUBJECT</c>, <c>PR_SENDER_ADDRTYPE</c>, <c>PR_SENDER_EMAIL_ADDRESS</c>, <c>PR_SENDER_NAME</c>,
        ///   <c>PR_SENT_REPRESENTING_NAME</c>, <c>PR_SUBJECT</c>, <c>PR_MESSAGE_CLASS</c>, <c>PR_BODY</c> and <c>PR_COMMENT</c>.
        /// </remarks>
        /// <param name="tag"> The <i>tag</i> value. </param>
        /// <param name="szValue"> The metadata value. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="szValue"/> is <b>nullptr</b>. </exception>
        private unsafe void AddProperty(uint tag, char* szValue)
        {
            if (szValue == null)
            {
                throw new ArgumentNullException("szValue");
            }

            // Copies the null-terminated wide string into managed memory; the unmanaged buffer is
            // not kept.
            String value = new string(szValue);
            if ((tag == 0x0e02001f) /* PR_DISPLAY_BCC */)
            {
                Set("Bcc", value);
            }
            else if ((tag == 0x0e03001f) /*PR_DISPLAY_CC*/)
            {
                Set("Cc", value);
            }
            else if ((tag == 0x0e1d001f) /*PR_NORMALIZED_SUBJECT*/)
            {
                Set("Normalised_Subject", value);
            }
            else if ((tag == 0x0037001f) /*PR_SUBJECT*/)
            {
                Set("Subject", value);
            }
            else if ((tag == 0x0c1a001f) /*PR_SENDER_NAME*/)
            {
                // The sender fields are only stored here and are turned into "From" and
                // "SenderEmailAddress" later by BuildSenderProperties.
                m_senderName = value;
            }
            else if ((tag == 0x0042001f) /*PR_SENT_REPRESENTING_NAME*/)
            {
                m_senderRepresentingName = value;
            }
            else if ((tag == 0x1000001f) /*PR_BODY*/)
            {
                Set("Body", value);
            }
            else if ((tag == 0x3004001f) /*PR_COMMENT*/)
            {
                Set("Comment", value);
            }
            else if ((tag == 0x0e04001f) /*PR_DISPLAY_TO*/)
            {
                Set("To", value);
            }
            else if ((tag == 0x0c1f001f) /*PR_SENDER_EMAIL_ADDRESS*/)
            {
                m_senderEmailAddress = value;
            }
            else if ((tag == 0x0c1e001f) /*PR_SENDER_ADDRTYPE*/)
            {
                m_senderAddressType = value;
            }
            else if ((tag == 0x001a001f) /*PR_MESSAGE_CLASS*/)
            {
                // Kept in a field as well as stored, because the encryption and calendar checks
                // read it.
                m_messageClass = value;
                Set("MessageClass", value);
            }
            else if (tag == m_ulFiledByPropertyTag)
            {
                // A filed-by value that is empty after trimming is ignored and m_bFiledBySet stays
                // false.
                string fileBy = value.Trim();
                if (fileBy.Length > 0)
                {
                    Set("FiledBy", fileBy);
                    m_bFiledBySet = true;
                }
            }
            else
            {
                throw new ArgumentOutOfRangeException("tag", tag, "Unhandled string property tag");
            }
        }

        /// <summary>
        ///   Builds the sender properties from the sender name, sender email address and representing name properties.
        /// </summary>
        private void BuildSenderProperties()
        {
            string senderName = (m_senderName != null) ? m_senderName : string.Empty;
            string representingName = (m_senderRepresentingName != null)
                ? m_senderRepresentingName : string.Empty;
            string addressType = (m_senderAddressType != null) ? m_senderAddressType : string.Empty;
            string emailAddress = (m_senderEmailAddress != null) ? m_senderEmailAddress : string.Empty;

            // The represented sender's name wins over the actual sender name, so mail sent on
            // behalf of someone is filed under that person.
            Set("From", (representingName.Length > 0) ? representingName : senderName);

            // Lookups go from cheapest to most expensive: an SMTP address already present, then
            // the sender entry ID, then the Exchange address, then a display-name lookup; each
            // runs only if the earlier ones gave nothing.
            string smtpAddress = null;
            if (addressType == "SMTP" && emailAddress.Contains("@"))
            {
                smtpAddress = emailAddress;
            }
            if ((smtpAddress == null || smtpAddress.Length == 0) && m_senderEntryID != null)
            {
                smtpAddress = getSmtpEmailAddressFromEntryId(m_senderEntryID);
            }
            if ((smtpAddress == null || smtpAddress.Length == 0) && addressType == "EX")
            {
                smtpAddress = getSmtpEmailAddress(emailAddress);
            }
            string nameForQuery = (string)this["From"];
            if ((smtpAddress == null || smtpAddress.Length == 0) && nameForQuery.Length > 0)
            {
                // The leading "=" asks the address book to resolve by display name rather than by
                // address.
                smtpAddress = getSmtpEmailAddress("=" + nameForQuery);
            }
            // If no SMTP address can be found, "SenderEmailAddress" is left as it was.
            if (smtpAddress != null && smtpAddress.Length > 0)
            {
                Set("SenderEmailAddress", smtpAddress);
            }
        }

        /// <summary>
        ///   Builds the recipient properties from the recipient data.
        /// </summary>
        private void BuildRecipientProperties()
        {
            StringBuilder toBuilder = new StringBuilder();
            StringBuilder ccBuilder = new StringBuilder();
            StringBuilder bccBuilder = new StringBuilder();

            foreach (KeyValuePair<uint, List<EmailRecipient>> kvp in getRecipients())
            {
                uint type = kvp.Key;

                foreach (EmailRecipient recipient in kvp.Value)
                {
                    String recipientEmail;
                    // A resolved SMTP address is used directly; otherwise the address type decides
                    // how to resolve it.
                    if (recipient.SmtpAddress.Contains("@"))
                    {
                        recipientEmail = recipient.SmtpAddress;
                    }
                    else
                    {
                        var addressType = recipient.AddressType;
                        var emailAddress = recipient.EmailAddress;
                        if (addressType == "SMTP")
                        {
                            recipientEmail = emailAddress;
                        }
                        else if (addressType == "EX")
                        {
                            recipientEmail = getSmtpEmailAddress(emailAddress);
                        }
                        else
                        {
                            recipientEmail = getSmtpEmailAddress("=" + recipient.DisplayName);
                        }
                    }

                    switch (type)
                    {
                        case 1: // MAPI_TO
                            toBuilder.AppendFormat("{0} ", recipientEmail);
                            break;
                        case 2: // MAPI_CC
                            ccBuilder.AppendFormat("{0} ", recipientEmail);
                            break;
                        case 3: // MAPI_BCC
                            bccBuilder.AppendFormat("{0} ", recipientEmail);
                            break;
                        // Recipient types other than To, Cc and Bcc are skipped.
                        default:
                            continue;
                    }
                }
            }

            string toEmailAddresses = toBuilder.ToString();
            string ccEmailAddresses = ccBuilder.ToString();
            string bccEmailAddresses = bccBuilder.ToString();

            // Empty lists are not written, so values set earlier are kept.
            if (toEmailAddresses.Length > 0)
            {
                Set("ToEmailAddresses", toEmailAddresses);
            }
            if (ccEmailAddresses.Length > 0)
            {
                Set("CcEmailAddresses", ccEmailAddresses);
            }
            if (bccEmailAddresses.Length > 0)
            {
                Set("BccEmailAddresses", bccEmailAddresses);
            }
        }

        /// <summary>
        ///   Determines if the item is a calendar item.
        /// </summary>
        /// <returns> Is the item a calendar item? </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool IsCalendarItem()
        {
            bool returnValue = false;
            // Matching is exact and case-sensitive, so sub-classes not listed here are not treated
            // as calendar items.
            if (m_messageClass == "IPM.Appointment" ||
                m_messageClass == "IPM.Appointment.MP" ||
                m_messageClass == "IPM.Schedule.Meeting.Canceled" ||
                m_messageClass == "IPM.Schedule.Meeting.Request" ||
                m_messageClass == "IPM.Schedule.Meeting.Resp.Neg" ||
                m_messageClass == "IPM.Schedule.Meeting.Resp.Pos" ||
                m_messageClass == "IPM.Schedule.Meeting.Resp.Tent")
            {
                returnValue = true;
            }
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>
        ///   Gets a class that stores recipient data.
        /// </summary>
        /// <returns> The class that stores recipient data. </returns>
        private Dictionary<uint, List<EmailRecipient>> getRecipients()
        {
            Dictionary<uint, List<EmailRecipient>> returnValue = getRecipients(m_Message);
            GC.KeepAlive(this);
            return returnValue;
        }
    }
}
