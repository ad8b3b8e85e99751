/*
 * Defines the SharePoint column schema used for ValvaRo message metadata and a node type for setup
 * levels. The LegacyColumnConfig constructor first builds SampleMetadata and then fills
 * ColumnList. SampleMetadata holds one sample value for each of the 23 column names in ColumnList,
 * and each value's type matches its column: strings for text columns, a DateTime for the date
 * column, an int inside the number column's range, and a bool for the boolean column.
 * SetupLevelData is a separate holder for one setup level. It keeps the level's row strings, its
 * flags, a lower-cased copy of its name, and links to the previous and next levels.
 */
using System;
using System.Collections.Generic;

namespace ValvaRo.AutoDiscovery.Implementations.SharePoint
{
    using Microsoft.Graph;
using Microsoft.Graph.Models;
    using System.Collections.Generic;

    /// <summary>
    /// Holds the column definitions and a matching set of sample field values, so that any change
    /// to one should be mirrored in the other.
    /// </summary>
    public class LegacyColumnConfig
    {
        /// <summary>
        /// Stays null until InitialiseColumnList runs in the constructor. Its public setter lets
        /// callers replace the whole list afterwards.
        /// </summary>
        public List<ColumnDefinition> ColumnList { get; set; }
        /// <summary>
        /// Can only be set in the constructor, so the instance keeps one FieldValueSet for its
        /// lifetime, although its AdditionalData dictionary can still be changed.
        /// </summary>
        public FieldValueSet SampleMetadata { get; }

        public LegacyColumnConfig()
        {
            // Every key here names a column in ColumnList, so these values can be written to an
            // item that carries those columns. Text columns get a placeholder string.
            // ValvaRo_SentDate gets DateTime.Now, read once when the object is built, so two
            // instances carry different times. ValvaRo_AttachmentCount gets 42, which lies inside
            // the column's 0 to 100 range. ValvaRo_Encrypted gets true to fit its boolean column.
            SampleMetadata = new FieldValueSet
            {
                AdditionalData = new Dictionary<string, object>
                    {
                        { "ValvaRo_From", "LegacyMetadata" },
                        { "ValvaRo_FromEmail", "LegacyMetadata" },
                        { "ValvaRo_To", "LegacyMetadata" },
                        { "ValvaRo_ToEmail", "LegacyMetadata" },
                        { "ValvaRo_Cc", "LegacyMetadata" },
                        { "ValvaRo_CcEmail", "LegacyMetadata" },
                        { "ValvaRo_Subject", "LegacyMetadata" },
                        { "ValvaRo_CanonicalSubject", "LegacyMetadata" },
                        { "ValvaRo_Title", "LegacyMetadata" },
                        { "ValvaRo_ConversationID", "LegacyMetadata" },
                        { "ValvaRo_ConversationIndex", "LegacyMetadata" },
                        { "ValvaRo_Comment", "LegacyMetadata" },
                        { "ValvaRo_Location", "LegacyMetadata" },
                        { "ValvaRo_AttachmentNames", "LegacyMetadata" },
                        { "ValvaRo_Bcc", "LegacyMetadata" },
                        { "ValvaRo_BccEmail", "LegacyMetadata" },
                        { "ValvaRo_MessageType", "LegacyMetadata" },
                        { "ValvaRo_Categories", "LegacyMetadata" },
                        { "ValvaRo_Importance", "LegacyMetadata" },
                        { "ValvaRo_SentDate", DateTime.Now },
                        { "ValvaRo_AttachmentCount", 42 },
                        { "ValvaRo_Sensitivity", "LegacyMetadata" },
                        { "ValvaRo_Encrypted", true },
                    }
            };

            // SampleMetadata and ColumnList do not depend on each other, so the order of these two
            // steps does not matter. ColumnList is simply null until this call.
            InitialiseColumnList();
        }
        /// <summary>
        /// Rebuilds ColumnList from scratch each time it is called, which drops any list a caller
        /// assigned. Of the 23 columns, 20 are indexed; Importance, Sensitivity and Encrypted are
        /// not. Text limits vary by column: 100 for From and From Email, 50 for Conversation ID and
        /// Message Type, 25 for Importance and Sensitivity, and 255 for the rest.
        /// </summary>
        private void InitialiseColumnList()
        {
            // All columns share one group name and the "ValvaRo_" prefix, so they can be told
            // apart from other library columns.
            ColumnList = new List<ColumnDefinition>
            {
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_From",
                    DisplayName = "From",
                    Indexed = true,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 100 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_FromEmail",
                    DisplayName = "From Email Address",
                    Indexed = true,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 100 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_To",
                    DisplayName = "To",
                    Indexed = true,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 255 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_ToEmail",
                    DisplayName = "To Email Address",
                    Indexed = true,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 255 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_Cc",
                    DisplayName = "Cc",
                    Indexed = true,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 255 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_CcEmail",
                    DisplayName = "Cc Email Address",
                    Indexed = true,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 255 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_Subject",
                    DisplayName = "Subject",
                    Indexed = true,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 255 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_CanonicalSubject",
                    DisplayName = "Canonical Subject",
                    Indexed = true,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 255 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_Title",
                    DisplayName = "Title",
                    Indexed = true,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 255 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_Location",
                    DisplayName = "Location",
                    Indexed = true,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 255 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_ConversationID",
                    DisplayName = "Conversation ID",
                    Indexed = true,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 50 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_ConversationIndex",
                    DisplayName = "Conversation Index",
                    Indexed = true,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 255 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_Comment",
                    DisplayName = "Comment",
                    Indexed = true,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 255 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_AttachmentNames",
                    DisplayName = "Attachment Names",
                    Indexed = true,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 255 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_Bcc",
                    DisplayName = "Bcc",
                    Indexed = true,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 255 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_BccEmail",
                    DisplayName = "Bcc Email Address",
                    Indexed = true,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 255 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_MessageType",
                    DisplayName = "Message Type",
                    Indexed = true,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 50 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_Categories",
                    DisplayName = "Categories",
                    Indexed = true,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 255 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_SentDate",
                    DisplayName = "Sent Date",
                    Indexed = true,
                    DateTime = new DateTimeColumn { DisplayAs = "standard", Format = "dateTime" }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_AttachmentCount",
                    DisplayName = "Attachment Count",
                    Indexed = true,
                    Number = new NumberColumn { DecimalPlaces = "none", DisplayAs = "number", Minimum = 0, Maximum = 100 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_Importance",
                    DisplayName = "Importance",
                    Indexed = false,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 25 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_Sensitivity",
                    DisplayName = "Sensitivity",
                    Indexed = false,
                    Text = new TextColumn { AllowMultipleLines = false, MaxLength = 25 }
                },
                new ColumnDefinition
                {
                    ColumnGroup = "ValvaRo Columns",
                    Name = "ValvaRo_Encrypted",
                    DisplayName = "Encrypted",
                    Indexed = false,
                    Boolean = new BooleanColumn() // Boolean type for encrypted flag
                }
            };
        }
    }

    /// <summary>
    /// One level in a chain of setup levels. Each level has a tag, a type, its raw row strings and
    /// flags that later processing can set.
    /// </summary>
    public class SetupLevelData
    {
        /// <summary>
        /// Readonly so the list object itself is never swapped out. The constructor puts the first
        /// row in it, and AddRowData appends the rest.
        /// </summary>
        private readonly List<string> _rowData = new List<string>();
        private string _name;

        /// <summary>
        /// Starts RowData with exactly one entry. A null rowData is stored as it is.
        /// </summary>
        public SetupLevelData(int tableTag, SetupLevelType setupLevelType, string rowData)
        {
            TableTag = tableTag;
            Type = setupLevelType;
            _rowData.Add(rowData);
        }

        /// <summary>
        /// Returns the internal list itself rather than a copy, so any change a caller makes to it
        /// changes this level's rows.
        /// </summary>
        public List<string> RowData { get { return _rowData; } }

        public int TableTag { get; set; }
        internal SetupLevelType Type { get; set; }

        /// <summary>
        /// Link to the level before this one. It is never assigned here, so it stays null unless
        /// other code sets it.
        /// </summary>
        internal SetupLevelData PreviousSetupLevel { get; set; }

        /// <summary>
        /// Link to the level after this one, with the same rules as PreviousSetupLevel.
        /// </summary>
        internal SetupLevelData NextSetupLevel { get; set; }

        /// <summary>
        /// Normally set by the Name setter. Because its own setter is public, a direct assignment
        /// can make it differ from Name.
        /// </summary>
        public string LIName { get; set; }

        public bool IsDescriptionLevel { get; set; }
        public bool IsDescriptionPartLevel { get; set; }
        public bool IsDescriptionPartPrefix { get; set; }
        public bool IsCollectionLevel { get; set; }
        public bool IsTargetLevel { get; set; }
        public bool Ignore { get; set; }
        public bool HasPartialNameMatch { get; set; }
        public bool HasCaseInsensitiveName { get; set; }
        public bool HasPartialURLMatch { get; set; }
        public bool DiscoverOnlyFollowedSites { get; set; }
        public bool HasSearchOnlyCollections { get; set; }
        public bool HasUnloadedCollections { get; set; }

        public string Name
        {
            get { return _name; }
            // Stores the name and its invariant lower-case form together. For example, "Sites"
            // gives LIName "sites". Assigning null first stores null in _name and then throws a
            // NullReferenceException from ToLowerInvariant, which leaves LIName unchanged.
            set
            {
                _name = value;
                LIName = value.ToLowerInvariant();
            }
        }

        /// <summary>
        /// Appends without checking for duplicates or null, so a level can hold the same row more
        /// than once.
        /// </summary>
        internal void AddRowData(string rowData) => _rowData.Add(rowData);
    }
}
