using System;
using System.ComponentModel;

namespace Pellenex.SnapnSendLib.ViewModel
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for a property name, and is disposed when its view goes.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void Dispose()
        {
            OnDispose();
        }

        /// <summary>Releases what the view model holds; nothing in the base.</summary>
        protected virtual void OnDispose()
        {
        }
    }
}
