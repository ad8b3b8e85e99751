/*
 * Base for bindable objects: subclasses call RaisePropertyChanged with a property name to tell WPF
 * bindings that its value changed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Pellenex.Wpf
{
  public abstract class BindableObject : INotifyPropertyChanged
  {
    protected BindableObject()
    {
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void RaisePropertyChanged(string propertyName)
    {
      // The local copy keeps the null check and the call on the same handler list.
      PropertyChangedEventHandler propertyChangedEventHandler = this.PropertyChanged;
      if (propertyChangedEventHandler == null)
        return;
      propertyChangedEventHandler((object) this, new PropertyChangedEventArgs(propertyName));
    }
  }
}
