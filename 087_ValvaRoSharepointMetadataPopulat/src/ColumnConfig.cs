/*
 * Describes the email-metadata site columns as Microsoft Graph ColumnDefinition objects, as plain
 * data that nothing here sends to Graph. One class carries two schemes. The constructor's flag
 * sends control to exactly one private builder, and that builder assigns a brand-new list to
 * ColumnList, the only state the class keeps. Each entry takes its group from one of the two
 * getter-only name properties, which are already set when the builders run. An entry's column kind
 * comes from the single facet it fills in, Text, DateTime, Number or Boolean, and every entry in
 * both lists fills exactly one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace ValvaRo.Sharepoint.MetadataPopulator
{
    /// <summary>
    /// Each instance builds its own list and its own ColumnDefinition objects, so changing an entry
    /// on one instance does not touch another. The constructor is the only entry point and takes no
    /// input besides the flag, so two instances built with the same flag start with equal settings.
    /// ColumnList has a public setter and the list is mutable, so the counts and settings described
    /// below hold only until a caller alters them. Internal Name values are unique within each
    /// scheme, but nothing here checks this, so an added duplicate would pass unnoticed.
    /// </summary>
    public class ColumnConfig
    {
        /// <summary>
        /// Group for every entry of the current scheme. Property initialisers run before the
        /// constructor body, so this value is already in place when InitialiseColumnList reads it.
        /// If it were assigned inside the constructor after the builder call, every entry would
        /// carry a null group. It has no setter, so all 36 current columns share this one group
        /// unless a caller edits the entries afterwards.
        /// </summary>
        public string ColumnGroupName { get; } = "EmColumns";
        /// <summary>
        /// Group for every entry of the older scheme, read by InitialiseLegacyColumnList and set
        /// before it runs for the same initialiser-ordering reason as ColumnGroupName. Each list
        /// uses only its own group name and the two names differ. So a definition's ColumnGroup
        /// alone tells which scheme it came from, independent of the Em or ValvaRo_ prefix on its
        /// Name.
        /// </summary>
        public string LegacyColumnGroupName { get; } = "ValvaRo Columns";
        /// <summary>
        /// Holds 36 definitions after the current builder or 23 after the legacy one, never a mix,
        /// and it is non-null once the constructor returns. Order follows the builders' literals.
        /// The current list runs text, then date-time, then number, then boolean. The legacy list
        /// ends with a date, a number, two text columns and a boolean. Code walking this list must
        /// therefore check each entry's facet rather than assume columns of one kind sit together.
        /// </summary>
        public List<ColumnDefinition> ColumnList { get; set; }

        /// <summary>
        /// The flag picks exactly one scheme; the two lists are never merged. Passing true yields
        /// the older ValvaRo_ names, false yields the current Em names.
        /// </summary>
        public ColumnConfig(bool legacy)
        {
            // There are just two outcomes: true fills the older 23-entry list, false the current
            // 36-entry one. Both branches assign ColumnList, so a caller never sees it null after
            // construction. Any change that adds another scheme needs an assignment on every path
            // to keep that true.
            if (legacy)
            {
                // The older builder leaves Indexed unset on all 23 entries. The Graph model types
                // that property as a nullable bool, so it stays null rather than false. Code
                // comparing Indexed across schemes has to treat null as its own case, since a
                // check for false would miss every legacy entry.
                InitialiseLegacyColumnList();
            }
            else
            {
                // The current builder sets Indexed explicitly on every column, true for 20 and
                // false for 16, so this scheme never leaves the setting null. It also carries
                // column types the legacy list lacks, such as a numeric importance and extra
                // dates. A reader of ColumnList must handle whichever facet each entry fills
                // instead of expecting the same columns from both paths.
                InitialiseColumnList();
            }
        }

        /// <summary>
        /// Builds the current scheme: 36 columns in ColumnGroupName, made up of 29 single-line
        /// text, 3 date-time, 2 whole-number and 2 boolean. The 20 indexed ones are the first 18
        /// text columns, EmFrom through EmCategory, plus EmDateSent and EmAttachCount. Text limits
        /// come in four sizes: 25 for EmSensitivity, and 50 for EmConversationID,
        /// EmConversationIndex and EmType. EmFrom, EmFromSMTPAddress and EmID allow 100, and the
        /// rest allow 255, including EmBody, which is still single-line.
        /// </summary>
        private void InitialiseColumnList()
        {
            // EmAttachCount accepts whole numbers from 0 to 100 and EmImportance from 0 to 10,
            // both with DecimalPlaces set to none. An item with 101 attachments, or an importance
            // of 11, therefore falls outside the range these columns declare. The three date-time
            // columns all use the dateTime format with standard display, so a time of day is held
            // alongside the date. The two BooleanColumn facets carry no settings; the empty object
            // alone is what marks those entries as boolean.
            ColumnList = new List<ColumnDefinition>
            {
                new ColumnDefinition
                {
                    // Each of the 36 entries takes its group from this property rather than a
                    // literal, so editing ColumnGroupName moves the whole current scheme to a new
                    // group in one place. DisplayName is always "Email" followed by the rest of
                    // the Name split into words, as in EmFromSMTPAddress shown as Email From SMTP
                    // Address. There are two exceptions: EmCon is shown as Email Conversation, and
                    // EmAttachCount as Email Attachment Count.
                    ColumnGroup = ColumnGroupName,
                    Name = "EmFrom",
                    DisplayName = "Email From",
                    Indexed = true,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 100
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmFromSMTPAddress",
                    DisplayName = "Email From SMTP Address",
                    Indexed = true,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 100
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmTo",
                    DisplayName = "Email To",
                    Indexed = true,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmToSMTPAddress",
                    DisplayName = "Email To SMTP Address",
                    Indexed = true,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmCC",
                    DisplayName = "Email CC",
                    Indexed = true,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmCCSMTPAddress",
                    DisplayName = "Email CC SMTP Address",
                    Indexed = true,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmSubject",
                    DisplayName = "Email Subject",
                    Indexed = true,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmCanonicalSubject",
                    DisplayName = "Email Canonical Subject",
                    Indexed = true,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmTitle",
                    DisplayName = "Email Title",
                    Indexed = true,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmLocation",
                    DisplayName = "Email Location",
                    Indexed = true,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmConversationID",
                    DisplayName = "Email Conversation ID",
                    Indexed = true,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 50
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmConversationIndex",
                    DisplayName = "Email Conversation Index",
                    Indexed = true,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 50
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmComment",
                    DisplayName = "Email Comment",
                    Indexed = true,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmAttachmentNames",
                    DisplayName = "Email Attachment Names",
                    Indexed = true,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmBCC",
                    DisplayName = "Email BCC",
                    Indexed = true,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmBCCSMTPAddress",
                    DisplayName = "Email BCC SMTP Address",
                    Indexed = true,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmType",
                    DisplayName = "Email Type",
                    Indexed = true,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 50
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmCategory",
                    DisplayName = "Email Category",
                    Indexed = true,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmSensitivity",
                    DisplayName = "Email Sensitivity",
                    Indexed = false,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 25
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmID",
                    DisplayName = "Email ID",
                    Indexed = false,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 100
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmReceivedByName",
                    DisplayName = "Email Received By Name",
                    Indexed = false,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmToAddress",
                    DisplayName = "Email To Address",
                    Indexed = false,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmReplyRecipients",
                    DisplayName = "Email Reply Recipients",
                    Indexed = false,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmCon",
                    DisplayName = "Email Conversation",
                    Indexed = false,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmFromName",
                    DisplayName = "Email From Name",
                    Indexed = false,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmReplyRecipientNames",
                    DisplayName = "Email Reply Recipient Names",
                    Indexed = false,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmSentOnBehalfOfName",
                    DisplayName = "Email Sent On Behalf Of Name",
                    Indexed = false,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmBody",
                    DisplayName = "Email Body",
                    Indexed = false,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmReceivedOnBehalfOfName",
                    DisplayName = "Email Received On Behalf Of Name",
                    Indexed = false,
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmDateSent",
                    DisplayName = "Email Date Sent",
                    Indexed = true,
                    DateTime = new DateTimeColumn
                    {
                        DisplayAs = "standard",
                        Format = "dateTime"
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmDateReceived",
                    DisplayName = "Email Date Received",
                    Indexed = false,
                    DateTime = new DateTimeColumn
                    {
                        DisplayAs = "standard",
                        Format = "dateTime"
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmDate",
                    DisplayName = "Email Date",
                    Indexed = false,
                    DateTime = new DateTimeColumn
                    {
                        DisplayAs = "standard",
                        Format = "dateTime"
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmAttachCount",
                    DisplayName = "Email Attachment Count",
                    Indexed = true,
                    Number = new NumberColumn
                    {
                        DecimalPlaces = "none",
                        DisplayAs = "number",
                        Minimum = 0,
                        Maximum = 100
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmImportance",
                    DisplayName = "Email Importance",
                    Indexed = false,
                    Number = new NumberColumn
                    {
                        DecimalPlaces = "none",
                        DisplayAs = "number",
                        Minimum = 0,
                        Maximum = 10
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmEncrypted",
                    DisplayName = "Email Encrypted",
                    Indexed = false,
                    Boolean = new BooleanColumn()
                },
                new ColumnDefinition
                {
                    ColumnGroup = ColumnGroupName,
                    Name = "EmHasAttachments",
                    DisplayName = "Email Has Attachments",
                    Indexed = false,
                    Boolean = new BooleanColumn()
                }
            };
        }

        /// <summary>
        /// Builds the older scheme: 23 columns in LegacyColumnGroupName, named with the
        /// ValvaRo_ prefix. It differs from the current list in more than names. No entry sets
        /// Indexed. Importance is a text column of up to 25 characters here, whereas the current
        /// EmImportance is a whole number from 0 to 10, so values cannot be copied between the
        /// schemes without converting. Conversation Index allows 255 characters here against 50 in
        /// the current list. Only a sent date exists, with no received or plain date, and there are
        /// no body, ID, has-attachments or on-behalf-of columns. The count column keeps the same 0
        /// to 100 whole-number range as EmAttachCount.
        /// </summary>
        private void InitialiseLegacyColumnList()
        {
            // The first 18 entries follow the same order as the first 18 current ones: From, its
            // address, To, its address, Cc, its address, and so on through message type and
            // categories. After that the lists diverge, with ValvaRo_SentDate at index 18 here but
            // EmSensitivity at index 18 there, so pairing schemes by index holds only for indices
            // 0 to 17. Stripping prefixes does not pair them either. ValvaRo_Cc against EmCC and
            // ValvaRo_Bcc against EmBCC differ in case, and ValvaRo_FromEmail has no EmFromEmail
            // counterpart.
            ColumnList = new List<ColumnDefinition>
            {
                new ColumnDefinition
                {
                    // Display names here carry no Email prefix, just From, Subject, Cc and so on,
                    // so the same label can mean different internal names in the two schemes. For
                    // corresponding fields, text limits mostly match the current list. From and
                    // its address allow 100, Conversation ID and Message Type 50, Sensitivity 25,
                    // and the other text columns 255. The exceptions are the two that the summary
                    // above covers.
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_From",
                    DisplayName = "From",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 100
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_FromEmail",
                    DisplayName = "From Email Address",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 100
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_To",
                    DisplayName = "To",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_ToEmail",
                    DisplayName = "To Email Address",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_Cc",
                    DisplayName = "Cc",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_CcEmail",
                    DisplayName = "Cc Email Address",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_Subject",
                    DisplayName = "Subject",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_CanonicalSubject",
                    DisplayName = "Canonical Subject",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_Title",
                    DisplayName = "Title",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_Location",
                    DisplayName = "Location",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_ConversationID",
                    DisplayName = "Conversation ID",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 50
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_ConversationIndex",
                    DisplayName = "Conversation Index",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_Comment",
                    DisplayName = "Comment",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_AttachmentNames",
                    DisplayName = "Attachment Names",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_Bcc",
                    DisplayName = "Bcc",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_BccEmail",
                    DisplayName = "Bcc Email Address",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_MessageType",
                    DisplayName = "Message Type",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 50
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_Categories",
                    DisplayName = "Categories",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 255
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_SentDate",
                    DisplayName = "Sent Date",
                    DateTime = new DateTimeColumn
                    {
                        DisplayAs = "standard",
                        Format = "dateTime"
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_AttachmentCount",
                    DisplayName = "Attachment Count",
                    Number = new NumberColumn
                    {
                        DecimalPlaces = "none",
                        DisplayAs = "number",
                        Minimum = 0,
                        Maximum = 100
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_Importance",
                    DisplayName = "Importance",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 25
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_Sensitivity",
                    DisplayName = "Sensitivity",
                    Text = new TextColumn
                    {
                        AllowMultipleLines = false,
                        MaxLength = 25
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = LegacyColumnGroupName,
                    Name = "ValvaRo_Encrypted",
                    DisplayName = "Encrypted",
                    Boolean = new BooleanColumn()
                }
            };
        }
    }
}
