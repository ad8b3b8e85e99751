/*
 * Declares the option sets used by the cache-filing code: what happens to an item after filing,
 * how attachments are filed, which folders apply, extra flag options, and the progress, status and
 * filing-method states. Several members are aliases that share one underlying value, so
 * comparisons treat them as equal.
 */
using System;

namespace Pellenex.ValvaRo.CacheFiler
{
  public enum AfterFilingOptions
  {
    AF_AddToSubjectLine,
    AF_DeleteAfterFiling,
    AF_MoveAfterFiling,
    AF_MoveToFiledFolders,
    // The names the filing dialog and the mobile/agent requests use, on the values above:
    // SubjectAppend = 0, DeleteItem = 1, MoveItem = 2.
    SubjectAppend = AF_AddToSubjectLine,
    DeleteItem = AF_DeleteAfterFiling,
    MoveItem = AF_MoveAfterFiling,
    MoveToFiledMessagesFolder = AF_MoveAfterFiling,
    MoveToDeletedMessagesFolder = AF_DeleteAfterFiling,
    MoveToFiledFoldersFolder = AF_MoveToFiledFolders,
    /// <summary>
    /// None follows the alias before it, which is 3, so None is 3 + 1 = 4, and
    /// LeaveInFilingLocation is also 4.
    /// </summary>
    None,
    LeaveInFilingLocation = None
  }

  public enum FileAttachmentOptions
  {
    FA_MessageWithAttachments,
    FA_MessageAndCopyAttachments,
    FA_MessageAndMoveAttachments,
    FA_MessageWithoutAttachments,
    FA_AttachmentsOnly,
    AttachmentsOnly = FA_AttachmentsOnly,
    /// <summary>
    /// Values continue from the alias above. AttachmentsOnly is 4, so None is 5, All is 6, and so
    /// on up to LinkToDocument at 14.
    /// </summary>
    None,
    All,
    DoNotFile,
    DoNotDefault,
    AttachmentsAndMailItem,
    MailItemAndAttachments,
    SelectedAttachments,
    NotToFileAnyAttachment,
    FileAllAttachment,
    LinkToDocument
  }

  public enum FolderType
  {
    [System.ComponentModel.Description("All")]
    All,

    [System.ComponentModel.Description("Inbox")]
    Inbox,

    [System.ComponentModel.Description("Sent Items")]
    SentItems
  }

  [Flags]
  public enum ExtraOptions
  {
    /// <summary>
    /// Each value is a power of two, so options combine bitwise. For example, SendLink |
    /// AddInitials is 5.
    /// </summary>
    None = 0,
    SendLink = 1,
    SendTaskRequest = 2,
    AddInitials = 4,
    RemoveAttachments = 8,
    FileAttachmentsOnly = 16,
    FilingChangesItem = 32,
    SendAttachmentsSeparately = 64,
    StoreAttachments = 128
  }

  public enum ProgressType
  {
    INVALID,
    Pending,
    Filed,
    Cancelled
  }

  public enum StatusType
  {
    INVALID,
    SendQueued,
    Marked,
    Cached,
    Uploaded,
    Notify,
    Completed,
    Cancel,
    Cancelled
  }

  public enum FilingMethod
  {
    Default,
    AutoFiling,
    MobileFiling,
    MobileFilingApp = MobileFiling,
    /// <summary>
    /// Drag is 3 because MobileFilingApp, the alias before it, is 2.
    /// </summary>
    Drag,
    FileToSentFolder
  }
}
