using System.ComponentModel;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Base of the page models: notifies bindings that a property value has changed.
    /// </summary>
    public class NotifyChange : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
