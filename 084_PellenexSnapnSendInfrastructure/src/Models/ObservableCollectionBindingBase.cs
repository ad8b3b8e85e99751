using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Pellenex.SnapnSend.Infrastructure.UndoRedo;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    public class ObservableCollectionBindingBase<T> : ObservableCollection<T>
    {
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Records every collection change for undo, with or without listeners, before
            // notifying subscribers.
            UndoRedoManager.Add(new UndoRedoCollectionItem<T>(this, e));
            base.OnCollectionChanged(e);
        }
    }
}
