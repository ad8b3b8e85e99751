namespace Pellenex.ValvaRo.FilingUI.Model
{
  using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

  /// <summary>
  /// Individual tag item class
  /// </summary>
  public class TagItem : NotifyChange
  {
    private bool isChecked;

    private string title;

    private Communicator communicator;

    /// <summary>
    /// Initializes a new instance of the <see cref="TagItem" /> class.
    /// </summary>
    /// <param name="communicator">The communicator.</param>
    /// <param name="title">The title.</param>
    /// <param name="checkedStatus">Whether to check this item.</param>
    public TagItem(Communicator communicator, string title, bool checkedStatus)
    {
      this.communicator = communicator;
      this.title = title;
      this.isChecked = checkedStatus;
    }

    /// <summary>
    /// Gets or sets the title.
    /// </summary>
    public string Title
    {
      get
      {
        // The title is trimmed on both read and write, so a title passed to the constructor with
        // spaces still reads back trimmed.
        return this.title.Trim();
      }

      set
      {
        this.title = value.Trim();
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is checked.
    /// </summary>
    public bool IsChecked
    {
      get
      {
        return this.isChecked;
      }

      set
      {
        // Every set, even one that leaves the value unchanged, asks the tag list to rebuild its
        // text before the change is announced.
        this.isChecked = value;

        this.communicator.Messenger.NotifyColleagues(
                  MediatorMessages.PopulateTagItems, null);
        this.OnPropertyChanged("IsChecked");
      }
    }
  }
}
