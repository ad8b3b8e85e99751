namespace Pellenex.ValvaRo.FilingUI.Model
{
  using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

  /// <summary>
  /// The dialog window's size, kept in the registry between openings.
  /// </summary>
  public class FilingWindowProperties : NotifyChange
  {
    private readonly Communicator communicator;
    private double windowWidth = 720;
    private double windowHeight = 520;

    public FilingWindowProperties(Communicator communicator)
    {
      this.communicator = communicator;
      this.communicator.Messenger.Register(MediatorMessages.SetWindowWidthFromRegistry, value => this.WindowWidth = (double)value);
      this.communicator.Messenger.Register(MediatorMessages.SetWindowHeightFromRegistry, value => this.WindowHeight = (double)value);
      this.communicator.Messenger.Register(MediatorMessages.RaiseSetValuesInRegistry, this.SetValuesInRegistry);
    }

    public double WindowWidth
    {
      get { return this.windowWidth; }
      set { this.windowWidth = value; this.OnPropertyChanged("WindowWidth"); }
    }

    public double WindowHeight
    {
      get { return this.windowHeight; }
      set { this.windowHeight = value; this.OnPropertyChanged("WindowHeight"); }
    }

    private void SetValuesInRegistry(object value)
    {
      this.communicator.Messenger.NotifyColleagues(MediatorMessages.SetWindowWidthInRegistry, this.windowWidth);
      this.communicator.Messenger.NotifyColleagues(MediatorMessages.SetWindowHeightInRegistry, this.windowHeight);
      this.communicator.Messenger.NotifyColleagues(MediatorMessages.RaiseSetOptionsMembersStatusInRegistry, null);
    }
  }
}
