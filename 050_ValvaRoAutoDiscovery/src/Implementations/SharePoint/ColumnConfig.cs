/*
 * Holds the fixed set of email metadata columns that the iterator adds to each document library,
 * along with one set of sample field values that it writes onto an uploaded test item. The
 * constructor sets the two group names first. It then builds the sample values and finally fills
 * the column list, whose definitions copy the current group name. The iterator uses the legacy
 * group name to find columns to delete. It uses the list to decide by Name which columns to post,
 * and the sample set to patch an item's fields. For that reason, the sample keys and the Name of
 * each definition must stay aligned.
 */
using System;
using System.Collections.Generic;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace ValvaRo.AutoDiscovery.Implementations.SharePoint
{
    /// <summary>
    /// This class stores all the member variables relating to the new email metadata columns that will be added to a SharePoint doc lib.
    /// </summary>
    public class ColumnConfig
    {
        /// <summary>
        /// Group stamped on every definition built by InitialiseColumnList. The iterator treats
        /// indexed columns in this group as its own, so they do not count against its
        /// indexed-column check. If this value changes, columns already created under the old value
        /// would count as other indexed columns, and the iterator would skip that library.
        /// </summary>
        public string ColumnGroupName { get; }
        /// <summary>
        /// Name of an older column group, never stamped on a definition here. Before adding the new
        /// columns, the iterator deletes every column of a library whose group equals this string.
        /// </summary>
        public string LegacyColumnGroupName { get; }
        /// <summary>
        /// Definitions sent as request bodies to a list's columns endpoint, one request each. Each
        /// entry sets exactly one type facet: Text, DateTime, Number or Boolean. Of the 36 entries,
        /// 20 have Indexed set to true: the 18 text columns from EmFrom to EmCategory, plus
        /// EmDateSent and EmAttachCount. That fills SharePoint's well-known limit of 20 indexed
        /// columns per list, which fits with the iterator refusing a library that already holds any
        /// indexed column from another group. The setter is public, so a caller can replace the
        /// list after construction.
        /// </summary>
        public List<ColumnDefinition> ColumnList { get; set; }
        /// <summary>
        /// The sample values are built once per instance, so their three DateTime.Now entries hold
        /// the time of construction, not the time of the later patch.
        /// </summary>
        public ColumnConfig()
        {
            ColumnGroupName = "EmColumns";
            LegacyColumnGroupName = "ValvaRo Columns";
            // One value per column, keyed by the column's internal Name, so the iterator's patch
            // addresses the columns this class defines. The 36 keys match the 36 definitions one
            // to one and in the same order. Every text column gets the 14-character string
            // "SampleMetadata", which fits even the shortest MaxLength of 25 (EmSensitivity). The
            // numbers stay inside their column ranges: 42 lies within 0 to 100 for EmAttachCount,
            // and 2 within 0 to 10 for EmImportance.
            this.SampleMetadata = new FieldValueSet
            {
                AdditionalData = new Dictionary<string, object>
                {
                    {"EmFrom", "SampleMetadata"},
                    {"EmFromSMTPAddress", "SampleMetadata"},
                    {"EmTo", "SampleMetadata"},
                    {"EmToSMTPAddress", "SampleMetadata"},
                    {"EmCC", "SampleMetadata"},
                    {"EmCCSMTPAddress", "SampleMetadata"},
                    {"EmSubject", "SampleMetadata"},
                    {"EmCanonicalSubject", "SampleMetadata"},
                    {"EmTitle", "SampleMetadata"},
                    {"EmLocation", "SampleMetadata"},
                    {"EmConversationID", "SampleMetadata"},
                    {"EmConversationIndex", "SampleMetadata"},
                    {"EmComment", "SampleMetadata"},
                    {"EmAttachmentNames", "SampleMetadata"},
                    {"EmBCC", "SampleMetadata"},
                    {"EmBCCSMTPAddress", "SampleMetadata"},
                    {"EmType", "SampleMetadata"},
                    {"EmCategory", "SampleMetadata"},
                    {"EmSensitivity", "SampleMetadata"},
                    {"EmID", "SampleMetadata"},
                    {"EmReceivedByName", "SampleMetadata"},
                    {"EmToAddress", "SampleMetadata"},
                    {"EmReplyRecipients", "SampleMetadata"},
                    {"EmCon", "SampleMetadata"},
                    {"EmFromName", "SampleMetadata"},
                    {"EmReplyRecipientNames", "SampleMetadata"},
                    {"EmSentOnBehalfOfName", "SampleMetadata"},
                    {"EmBody", "SampleMetadata"},
                    {"EmReceivedOnBehalfOfName", "SampleMetadata"},
                    {"EmDateSent", DateTime.Now},
                    {"EmDateReceived", DateTime.Now},
                    {"EmDate", DateTime.Now},
                    {"EmAttachCount", 42},
                    {"EmImportance", 2},
                    {"EmEncrypted", true},
                    {"EmHasAttachments", true},
                }
            };
            this.InitialiseColumnList();
        }

        /// <summary>
        /// Replaces ColumnList with a new list on every call, so anything set through the public
        /// setter is lost if this runs again; here it is only called from the constructor. Entry
        /// order is the order the iterator posts them in, and the iterator stops at the first
        /// failed post. On a partly provisioned library, the earlier entries are therefore the ones
        /// that exist.
        /// </summary>
        private void InitialiseColumnList()
        {
            // All text entries are single-line, which SharePoint caps at 255 characters. Most use
            // 255. EmFrom, EmFromSMTPAddress and EmID use 100; EmConversationID,
            // EmConversationIndex and EmType use 50; EmSensitivity uses 25. The three date entries
            // use Format "dateTime", so the time is kept along with the date. The two number
            // entries use DecimalPlaces "none", with bounds of 0 to 100 and 0 to 10.
            this.ColumnList = new List<ColumnDefinition>
            {
                new ColumnDefinition
                {
                    // Reads the property rather than a literal, so the group follows
                    // ColumnGroupName. The iterator's existence check compares Name only, so
                    // changing the group does not cause an existing column to be posted again.
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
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
                    ColumnGroup = this.ColumnGroupName,
                    Name = "EmAttachCount",
                    DisplayName = "Email Attachment Count",
                    Indexed = true,
                    Number = new NumberColumn
                    {
                        DecimalPlaces = "none",
                        DisplayAs = "number",
                        Minimum = 0,
                        Maximum = 100,
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = this.ColumnGroupName,
                    Name = "EmImportance",
                    DisplayName = "Email Importance",
                    Indexed = false,
                    Number = new NumberColumn
                    {
                        DecimalPlaces = "none",
                        DisplayAs = "number",
                        Minimum = 0,
                        Maximum = 10,
                    }
                },
                new ColumnDefinition
                {
                    ColumnGroup = this.ColumnGroupName,
                    Name = "EmEncrypted",
                    DisplayName = "Email Encrypted",
                    Indexed = false,
                    Boolean = new BooleanColumn()
                },
                new ColumnDefinition
                {
                    ColumnGroup = this.ColumnGroupName,
                    Name = "EmHasAttachments",
                    DisplayName = "Email Has Attachments",
                    Indexed = false,
                    Boolean = new BooleanColumn()
                }
            };
        }

        /// <summary>
        /// Getter-only and assigned in the constructor. The iterator patches it onto the fields of
        /// the uploaded sample item, so each key must be a Name from ColumnList. The date, number
        /// and Boolean values line up with the DateTimeColumn, NumberColumn and BooleanColumn
        /// entries from EmDateSent to EmHasAttachments.
        /// </summary>
        public FieldValueSet SampleMetadata { get; }
    }
}
