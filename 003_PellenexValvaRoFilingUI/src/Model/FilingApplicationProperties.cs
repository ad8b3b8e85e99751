namespace Pellenex.ValvaRo.FilingUI.Model
{
  using System.Collections.ObjectModel;
  using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

  /// <summary>
  /// The state of one filing dialog: how it was opened (on send, a conversation), the location
  /// filter and the locations chosen. Changing the filter or the selection mode tells the
  /// dialog's other parts through the mediator.
  /// </summary>
  public class FilingApplicationProperties : NotifyChange
  {
    private readonly Communicator communicator;
    private string fileButtonText = "File";
    private string filterText = string.Empty;
    private string locationsFilterSelectedItem = "All locations";
    private bool isMultiSelectMode;
    private bool isFilingOnSend;
    private FilingDialogLocation selectedLocationItem;

    public FilingApplicationProperties(Communicator communicator)
    {
      this.communicator = communicator;
      this.SelectedLocationItems = new ObservableCollection<FilingDialogLocation>();
      this.communicator.Messenger.Register(MediatorMessages.InvokeSetFilingMode, this.SetFilingMode);
      this.communicator.Messenger.Register(MediatorMessages.InvokeSetIsNowSentItem, value => this.IsFilingOnSend |= (bool)value);
      this.communicator.Messenger.Register(MediatorMessages.RaiseDisableFiling, value => this.IsFilingDisabled = (bool)value);
    }

    public string FileButtonText
    {
      get { return this.fileButtonText; }
      set { this.fileButtonText = value; this.OnPropertyChanged("FileButtonText"); }
    }

    /// <summary>
    /// The words the locations list is filtered by.
    /// </summary>
    public string FilterText
    {
      get { return this.filterText; }
      set
      {
        this.filterText = value ?? string.Empty;
        this.OnPropertyChanged("FilterText");
        this.communicator.Messenger.NotifyColleagues(MediatorMessages.InvokeFilterLocations, true);
      }
    }

    /// <summary>
    /// "All locations" or "Used locations".
    /// </summary>
    public string LocationsFilterSelectedItem
    {
      get { return this.locationsFilterSelectedItem; }
      set
      {
        this.locationsFilterSelectedItem = value;
        this.OnPropertyChanged("LocationsFilterSelectedItem");
        this.communicator.Messenger.NotifyColleagues(MediatorMessages.LocationsFilterChanged, value);
      }
    }

    public bool IsMultiSelectMode
    {
      get { return this.isMultiSelectMode; }
      set
      {
        this.isMultiSelectMode = value;
        this.OnPropertyChanged("IsMultiSelectMode");
        this.communicator.Messenger.NotifyColleagues(MediatorMessages.MultiSelectModeChanged, value);
      }
    }

    public bool IsFilingOnSend
    {
      get { return this.isFilingOnSend; }
      set { this.isFilingOnSend = value; this.OnPropertyChanged("IsFilingOnSend"); }
    }

    public bool IsFilingOnConversation { get; private set; }

    public bool IsFilingDisabled { get; private set; }

    /// <summary>
    /// Location statuses are looked up while the dialog is open unless the status scanner does it.
    /// </summary>
    public bool IsLocationsStatusEnabled => !Common.Registry.UserSettings.AllowLocationStatusScanner;

    public bool MessagesFiled { get; set; }

    public FilingDialogLocation SelectedLocationItem
    {
      get { return this.selectedLocationItem; }
      set { this.selectedLocationItem = value; this.OnPropertyChanged("SelectedLocationItem"); }
    }

    /// <summary>
    /// The locations ticked in multi-select mode.
    /// </summary>
    public ObservableCollection<FilingDialogLocation> SelectedLocationItems { get; }

    private void SetFilingMode(object value)
    {
      var filingMode = (FilingMode)value;
      this.IsFilingOnSend = filingMode == FilingMode.SendAndFile;
      this.IsFilingOnConversation = filingMode == FilingMode.ConversationFiling;
    }
  }
}
