using System;
using System.ComponentModel;

namespace ValvaRo.BatchCloudFiler
{
    public enum ImportProtocol
    {
        SharePoint,
    }

    public enum ExportProtocol
    {
        [Description("Public Folder")]
        ExchangePublicFolderEWS,
        [Description("Shared Mailbox")]
        ExchangeSharedMailboxGraph
    }

    /// <summary>
    /// Members are numbered by position, so inserting or reordering changes their integer values.
    /// </summary>
    public enum BatchStatus
    {
        [Description("New")]
        New,
        [Description("In Progress")]
        InProgress,
        [Description("Complete")]
        Complete,
        [Description("Paused")]
        Cancelled,
        [Description("Incomplete")]
        Incomplete,
        [Description("Queued")]
        Queued
    }
    
    /// <summary>
    /// New is zero, the default, so an unassigned MigrationStatus reads as New. Stored as integers
    /// in Migrations.Status (0-2 are matched by number in the batch count query), so new members go
    /// at the end.
    /// </summary>
    public enum MigrationStatus
    {
        [Description("New")]
        New,
        [Description("Complete")]
        Succeeded,
        [Description("Failed")]
        Failed,
        None,
    }
}
