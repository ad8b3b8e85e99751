namespace Pellenex.ValvaRo.Filing
{
    public enum RowDeleteType
    {
        /// <summary>
        /// Normal leaves moved messages in the deleted-items folder; Permanent also deletes them
        /// from there.
        /// </summary>
        [System.ComponentModel.Description( "Send messages to \"Deleted Items\"" )]
        Normal,
        [System.ComponentModel.Description( "Permanently delete" )]
        Permanent
    }

    public enum FolderFilingType
    {
        /// <summary>
        /// Copy files the message and leaves the original untouched.
        /// </summary>
        [System.ComponentModel.Description("Move messages")]
        Move,
        [System.ComponentModel.Description("Copy messages")]
        Copy
    }

    public enum FolderDescentType
    {
        Recursive,
        Flat
    }

    public enum FilingStatus
    {
        Scanning,
        Filing,
        Stopped
    }
}
