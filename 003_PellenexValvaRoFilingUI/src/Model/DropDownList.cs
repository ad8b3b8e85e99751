namespace Pellenex.ValvaRo.FilingUI.Model
{
  using Pellenex.ValvaRo.CacheFiler;
  using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

  using System.Collections.Generic;
  
  /// <summary>
  /// Represents the base view model for a drop down list
  /// </summary>
  public class DropDownList : NotifyChange
  {
    /// <summary>
    /// Container communicator class for the UI
    /// </summary>
    private Communicator communicator;

    private Dictionary<FileAttachmentOptions, string> attachmentFilingDropDownItems;

    private FileAttachmentOptions attachmentFilingSelectedValue;

    private bool attachmentFound;

    /// <summary>
    /// Initializes a new instance of the <see cref="DropDownList" /> class.
    /// </summary>
    /// <param name="communicator">The Communicator.</param>
    /// <param name="attachmentFound">Indicate whether attachment is found for the email.</param>
    public DropDownList(Communicator communicator, bool attachmentFound)
    {
      this.communicator = communicator;
      this.attachmentFound = attachmentFound;
      this.attachmentFilingDropDownItems = new Dictionary<FileAttachmentOptions, string>();

      this.InitialiseAttachmentFilingDropDown();

      this.communicator.Messenger.Register(
        MediatorMessages.RaiseSetDefaultAttachmentOption,
        this.SetDefaultAttachmentOption);
    }

    /// <summary>
    /// Gets the attachment filing drop down items.
    /// </summary>
    public Dictionary<FileAttachmentOptions, string> AttachmentFilingDropDownItems
    {
      get
      {
        return this.attachmentFilingDropDownItems;
      }
    }

    /// <summary>
    /// Gets or sets AttachmentFilingSelectedValue.
    /// </summary>
    public FileAttachmentOptions AttachmentFilingSelectedValue
    {
      get
      {
        return this.attachmentFilingSelectedValue;
      }

      set
      {
        // The change notification and the button-text message are sent only when the value
        // actually changes.
        if (this.attachmentFilingSelectedValue != value)
        {
          this.attachmentFilingSelectedValue = value;
          this.OnPropertyChanged("AttachmentFilingSelectedValue");
          this.communicator.Messenger.NotifyColleagues(MediatorMessages.SetFileButtonText, value);
        }

        // This message is sent on every set, even an unchanged one, so listeners always learn
        // whether attachments will be filed.
        this.communicator.Messenger.NotifyColleagues(MediatorMessages.RaiseAttachmentOptionChange, this.attachmentFilingSelectedValue != FileAttachmentOptions.DoNotFile);
      }
    }

    /// <summary>
    /// Initialises the attachment filing drop down.
    /// </summary>
    public void InitialiseAttachmentFilingDropDown()
    {
      AttachmentOptions attachmentOptions = new AttachmentOptions();
      List<FileAttachmentOptions> options = attachmentOptions.GenerateAttachmentOptions();
      this.attachmentFilingDropDownItems.Clear();

      foreach (FileAttachmentOptions option in options)
      {
        // Add would throw if GenerateAttachmentOptions returned the same option twice; the
        // dictionary is cleared first so that a refresh can rebuild it.
        this.attachmentFilingDropDownItems.Add(option, AttachmentOptions.StringifyAttachmentOption(option));
      }

      FileAttachmentOptions newValue = attachmentOptions.DefaultFileAttachmentOption;
      // When the default is not to file and the message has no attachments, DoNotDefault is shown
      // instead of DoNotFile.
      if (newValue == FileAttachmentOptions.DoNotFile && !this.attachmentFound)
      {
        newValue = FileAttachmentOptions.DoNotDefault;
      }

      this.AttachmentFilingSelectedValue = newValue;
    }

    /// <summary>
    /// Called when the attachment options needs to be refreshed
    /// </summary>
    public void RefreshAttachmentOptions()
    {
      this.InitialiseAttachmentFilingDropDown();
    }

    /// <summary>
    /// Handler in response to a message being raised by a colleague.
    /// </summary>
    /// <param name="value">attachment found or not</param>
    private void SetDefaultAttachmentOption(object value)
    {
      // The payload must be a boxed bool; any other type makes this cast throw. A false value
      // leaves the selection as it is.
      if ((bool)value)
      {
        this.AttachmentFilingSelectedValue = FileAttachmentOptions.DoNotDefault;
      }
    }
  }
}
