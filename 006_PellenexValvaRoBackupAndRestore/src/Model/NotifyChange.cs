using System.ComponentModel;

namespace Pellenex.ValvaRo.BackupAndRestore.Model
{
    /// <summary>
    /// Base of the wizard's models: notifies bindings that a property value has changed.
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
