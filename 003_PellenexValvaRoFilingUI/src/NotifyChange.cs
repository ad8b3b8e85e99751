/*
 * Base implementation of INotifyPropertyChanged; OnPropertyChanged raises the event with the given
 * property name.
 */
using System.ComponentModel;

namespace Pellenex.ValvaRo.FilingUI
{
  public class NotifyChange : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    public void OnPropertyChanged(string propertyName)
    {
      // Read once so the check and call use one delegate.
      PropertyChangedEventHandler handler = this.PropertyChanged;
      if (handler != null)
        handler(this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
