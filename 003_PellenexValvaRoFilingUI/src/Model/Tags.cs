namespace Pellenex.ValvaRo.FilingUI.Model
{
  using System.Collections.ObjectModel;
  using System.Linq;
  using System.Windows;
  using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

  /// <summary>
  /// Represents the model for the tags ComboBox
  /// </summary>
  public class Tags : NotifyChange
  {
    private string selectedTagsAsText;

    private Communicator communicator;

    private MessagesProcessor messageProcessor;

    private ObservableCollection<TagItem> items = new ObservableCollection<TagItem>();

    /// <summary>
    /// Initializes a new instance of the <see cref="Tags" /> class.
    /// </summary>
    /// <param name="communicator">The communicator.</param>
    /// <param name="messageProcessor">The message processor.</param>
    public Tags(Communicator communicator, MessagesProcessor messageProcessor)
    {
      this.communicator = communicator;
      this.messageProcessor = messageProcessor;
      // The saved tags are copied before Initialise runs, because SetCheckedTags reads this field
      // to decide which items start checked.
      this.selectedTagsAsText = messageProcessor.CategoryTags;

      this.Initialise();

      // This is registered after Initialise, so the text is rebuilt once there and then again
      // whenever a tag item broadcasts a change.
      this.communicator.Messenger.Register(
        MediatorMessages.PopulateTagItems, this.SetTagsText);
    }

    /// <summary>
    /// Gets the items.
    /// </summary>
    public ObservableCollection<TagItem> Items
    {
      get
      {
        return this.items;
      }
    }

    /// <summary>
    /// Gets the selected items.
    /// </summary>
    public ObservableCollection<TagItem> SelectedItems
    {
      get
      {
        // A new collection is built on every read, so bindings to it do not see later check
        // changes.
        return this.GetSelectedItems();
      }
    }

    /// <summary>
    /// Gets or sets the selected tags as text.
    /// </summary>
    public string SelectedTagsAsText
    {
      get
      {
        return this.selectedTagsAsText;
      }

      set
      {
        this.selectedTagsAsText = value;
        this.OnPropertyChanged("SelectedTagsAsText");
      }
    }

    /// <summary>
    /// Gets Visibility.
    /// </summary>
    public Visibility IsVisible
    {
      get
      {
        if (this.Items.Count > 0)
        {
          return Visibility.Visible;
        }

        return Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Initialises the object.
    /// </summary>
    private void Initialise()
    {
      this.GenerateTagItems();
      this.SetCheckedTags();
      this.SetTagsText(null);
    }

    /// <summary>
    /// Generates the tag items we require
    /// </summary>
    private void GenerateTagItems()
    {
      // Categories come from a comma list with empty entries dropped; for example "A,,B" gives two
      // items.
      foreach (string title in Common.Registry.UserSettings.Categories.Split(",".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries))
      {
        this.Items.Add(new TagItem(this.communicator, title, false));
      }
    }

    /// <summary>
    /// Returns a list of the selected tag items.
    /// </summary>
    private ObservableCollection<TagItem> GetSelectedItems()
    {
      var selectedTags = new ObservableCollection<TagItem>();

      foreach (TagItem item in this.Items)
      {
        if (item.IsChecked)
        {
          selectedTags.Add(item);
        }
      }

      return selectedTags;
    }

    /// <summary>
    /// Collects the titles of each tag item and concatenate them into a comma-delimited string
    /// </summary>
    /// <param name="parameter">
    /// Unused.
    /// </param>
    private void SetTagsText(object parameter)
    {
      var selectedTagItems = from x in this.SelectedItems
                             select x.Title;

      this.SelectedTagsAsText = string.Join(",", selectedTagItems);
      // The joined text is written back to the message processor, so the processor always holds
      // the current selection.
      this.messageProcessor.CategoryTags = this.SelectedTagsAsText;
    }

    /// <summary>
    /// Updates the check status of the specified tag items
    /// </summary>
    private void SetCheckedTags()
    {
      // Matching ignores case and surrounding spaces, so a saved " a" checks the item "A". Each
      // match sets IsChecked and raises a change message, although the text is rebuilt after this
      // loop in any case.
      foreach (string tag in this.selectedTagsAsText.Split(','))
      {
        foreach (TagItem item in this.Items)
        {
          if (tag.Trim().ToLower() == item.Title.Trim().ToLower())
          {
            item.IsChecked = true;
          }
        }
      }
    }
  }
}
