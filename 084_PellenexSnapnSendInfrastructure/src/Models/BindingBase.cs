/*
 * Raises change notifications for bound model objects and routes them to the undo/redo manager;
 * with no PropertyChanged subscriber, neither overload records or announces anything.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using Pellenex.SnapnSend.Infrastructure.UndoRedo;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    public abstract class BindingBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName, object oldValue, object newValue)
        {
            if (PropertyChanged != null)
            {
                // Records the old and new values so the change can be undone.
                UndoRedoManager.Add(new UndoRedoPropertyItem(this, propertyName, oldValue, newValue));
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                // Only signals that undo/redo state changed; no undo item is recorded.
                UndoRedoManager.RaiseUndoRedoChanged();
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
