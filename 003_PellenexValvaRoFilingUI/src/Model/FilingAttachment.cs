namespace Pellenex.ValvaRo.FilingUI.Model
{
  using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

  /// <summary>
  ///   Represents an attachment to be used in the FCNF.
  /// </summary>
  /// <remarks>
  ///   This object provides binding for the FCNF XAML, and provides
  ///   commuication between the attachment's parent message and
  ///   other messages, as is required for certain features (such
  ///   as 'file separately').
  /// </remarks>
  public class FilingAttachment : NotifyChange
  {
    /// <summary>
    /// EntryID of the Parent message - for the purpose of Debug only.
    /// </summary>
    private readonly string parentMessageEntryId;

    /// <summary>
    /// Subject of the Parent message - for the purpose of Debug only.
    /// </summary>
    private readonly string parentMessageSubject;

    /// <summary>
    ///   The filing location of the attachment.
    /// </summary>
    private FilingDialogLocation attachmentFilingLocation;

    /// <summary>
    ///   Whether the attachment is checked for filing. 
    /// </summary>
    private bool isSelectedToFile = true;

    /// <summary>
    ///   Whether the attachment is highlighted for renaming.
    /// </summary>
    private bool isSelected = true;

    /// <summary>
    ///   Notification flag for the state of IsSeletedToFile.
    /// </summary>
    private bool selectedToFileModifiedNotification = true;

    /// <summary>
    ///   Notification flag for the state of IsSeleted.
    /// </summary>
    private bool selectionModifiedNotification = true;

    /// <summary>
    ///   The id of the parent mail message's attachment collection.
    /// </summary>
    private string attachmentsMessageID;

    /// <summary>
    /// Whether to group by subject or not in the attachments list
    /// </summary>
    private AttachmentGroupingBySubject groupBySubject;

    /// <summary>
    /// backend.
    /// </summary>
    private Communicator communicator;

    /// <summary>
    ///   Initialises a new instance of the <see cref="FilingAttachment" /> class.
    /// </summary>
    /// <param name="parentMessageEntryId">
    ///   The identifier for the item in outlook containing the attachment.
    /// </param>
    /// <param name="parentMessageSubject">
    ///   The subject of the item in outlook containing the attachment
    /// </param>
    /// <param name="attachmentIndex">
    ///   The index of the attachment in the parent messages's attachment collection.
    /// </param>
    /// <param name="attachmentName">
    ///   The name of the attachment.
    /// </param>
    /// <param name="groupBySubject">
    ///   Indicates whether grouping by subject is on.
    /// </param>
    /// <param name="communicator">
    ///   Message passing object.
    /// </param>
    /// <param name="attachmentsMessageId">
    ///   The message ID that would be registered for attachment checkbox
    /// </param>
    public FilingAttachment(
      string parentMessageEntryId,
      string parentMessageSubject, 
      int attachmentIndex,
      string attachmentName,
      AttachmentGroupingBySubject groupBySubject,
      Communicator communicator,
      string attachmentsMessageId)
    {
      this.communicator = communicator;
      this.parentMessageEntryId = parentMessageEntryId;
      this.parentMessageSubject = parentMessageSubject;
      this.AttachmentIndex = attachmentIndex;
      this.AttachmentName = attachmentName;
      this.GroupBySubject = groupBySubject;
      // The message ID is stored last; the GroupBySubject setter above raises a change but does
      // not send any messenger message, so the order does not matter.
      this.attachmentsMessageID = attachmentsMessageId;
    }

    /// <summary>
    ///   Gets the name of the attachment.
    /// </summary>
    public string AttachmentName { get; private set; }

    /// <summary>
    ///   Gets or sets the filing location of the attachment.
    /// </summary>
    public FilingDialogLocation AttachmentFilingLocation
    {
      get
      {
        return this.attachmentFilingLocation;
      }

      set
      {
        this.attachmentFilingLocation = value;
        this.OnPropertyChanged("AttachmentFilingLocation");
      }
    }

    /// <summary>
    ///   Gets the index of the attachment in the parent messages's attachment collection.
    /// </summary>
    public int AttachmentIndex { get; private set; }

    /// <summary>
    ///   Gets whether the attachment is checked for filing.
    /// </summary>
    public bool IsSelectedToFile
    {
      get
      {
        return this.isSelectedToFile;
      }

      set
      {
        // Setting the current value again does nothing, so no duplicate message is sent to the
        // other attachments.
        if (this.isSelectedToFile != value)
        {
          this.isSelectedToFile = value;
          this.OnPropertyChanged("IsSelectedToFile");

          if (this.selectedToFileModifiedNotification)
          {
            // Other attachments of the same message listen on this per-message ID;
            // SetSelectionToFile suppresses the message so that relaying a state does not echo it
            // back.
            this.communicator.Messenger.NotifyColleagues(
              this.attachmentsMessageID,
              value);
          }
        }
      }
    }

    /// <summary>
    ///   Gets whether the attachment is selected
    /// </summary>
    public bool IsSelected
    {
      get
      {
        return this.isSelected;
      }

      set
      {
        // Unlike IsSelectedToFile, this raises the change and the message even when the value is
        // unchanged.
        this.isSelected = value;
        this.OnPropertyChanged("IsSelected");

        if (this.selectionModifiedNotification)
        {
          // All attachments share this single fixed message name rather than a per-message ID.
          this.communicator.Messenger.NotifyColleagues(
            "AttachmentSelectionUpdate", 
            value);
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to group by subject or not in the attachments list.
    /// </summary>
    public AttachmentGroupingBySubject GroupBySubject
    {
      get
      {
        return this.groupBySubject;
      }

      set
      {
        this.groupBySubject = value;
        this.OnPropertyChanged("GroupBySubject");
      }
    }

    /// <summary>
    /// Gets the EntryID of the parent message - only for Debug 
    /// </summary>
    public string ParentMessageEntryId
    {
      get
      {
        return this.parentMessageEntryId;
      }
    }

    /// <summary>
    /// Gets the Subject of the parent message - only for Debug - Used to be compared with the subject of the message displayed in preview section
    /// </summary>
    public string ParentMessageSubject
    {
      get
      {
        return this.parentMessageSubject;
      }
    }

    /// <summary>
    ///   Sets whether the attachment is included in the filing process.
    /// </summary>
    /// <param name="value">
    ///   Whether to include the attachment.
    /// </param>
    public void SetSelectionToFile(bool value)
    {
      // The flag stops the setter from broadcasting, which is used when a state is applied from
      // outside. This is not exception-safe: if a change handler throws, notifications stay turned
      // off.
      this.selectedToFileModifiedNotification = false;
      this.IsSelectedToFile = value;
      this.selectedToFileModifiedNotification = true;
    }

    /// <summary>
    ///   Sets the selection state of the attachment.
    /// </summary>
    /// <param name="value">
    ///   True if the attachment is selected.
    /// </param>
    public void SetSelection(bool value)
    {
      // The flag stops the setter from broadcasting "AttachmentSelectionUpdate" while the state is
      // applied from outside; it is turned back on afterwards.
      this.selectionModifiedNotification = false;
      this.IsSelected = value;
      this.selectionModifiedNotification = true;
    }
  }
}
