/*
 * Observable collection that logs each change as an undo item, but only while something subscribes
 * to CollectionChanged, matching how BindingBase gates its undo records.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Pellenex.SnapnSend.Infrastructure.UndoRedo;

namespace Pellenex.SnapnSend.Infrastructure.Models
{
    public class ObservableCollectionBindingBase<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Shadow copy of the subscribers, because the base event's delegate cannot be read to test
        /// whether any listener is attached.
        /// </summary>
        private NotifyCollectionChangedEventHandler _listeners;

        public override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            // Both delegates must change together or the listener test goes wrong.
            add { base.CollectionChanged += value; _listeners += value; }
            remove { base.CollectionChanged -= value; _listeners -= value; }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Records collection changes for undo only while listeners are attached, before
            // notifying subscribers.
            if (_listeners != null)
                UndoRedoManager.Add(new UndoRedoCollectionItem<T>(this, e));
            base.OnCollectionChanged(e);
        }
    }
}
