/*
 * Enumerations for filing options and status; RowFiler removes originals only for
 * FolderFilingType.Move, and only then consults RowDeleteType.
 */
namespace Pellenex.ValvaRo.Filing
{
    public enum RowDeleteType
    {
        /// <summary>
        /// MoveToDeletedItems leaves moved messages in the deleted-items folder; Permanent also deletes them
        /// from there.
        /// </summary>
        [System.ComponentModel.Description( "Send messages to \"Deleted Items\"" )]
        MoveToDeletedItems,
        [System.ComponentModel.Description( "Permanently delete" )]
        Permanent
    }

    public enum FolderFilingType
    {
        [System.ComponentModel.Description("Move messages")]
        Move,
        [System.ComponentModel.Description("Copy messages")]
        Copy
    }

    public enum FolderDescentType
    {
        FileCurrent,
        FileCurrentAndSubFolder,
        /// <summary>
        /// Deep is an alias with the same underlying value as FileCurrentAndSubFolder, so the two
        /// compare equal.
        /// </summary>
        Deep = FileCurrentAndSubFolder
    }

    public enum FilingStatus
    {
        Idle,
        Scanning,
        Filing,
        Stopped
    }
}
