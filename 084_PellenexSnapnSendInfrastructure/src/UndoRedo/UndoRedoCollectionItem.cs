/*
 * Records one change reported by an ObservableCollection and can reverse it and re-apply it. The
 * constructor captures the action, the old and new items and their starting indexes from the event
 * arguments. Because the change has already happened when it is recorded, the item starts able to
 * undo and not redo. After that, Undo and Redo alternate through the two flags, and a call made
 * out of turn does nothing. Any edit made here raises the collection's CollectionChanged event
 * again.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Pellenex.SnapnSend.Infrastructure.UndoRedo
{
    public class UndoRedoCollectionItem<T>
        : IUndoRedo
    {
        public UndoRedoCollectionItem(ObservableCollection<T> collection, NotifyCollectionChangedEventArgs args)
        {
            // Reset arguments carry no old or new items, so there would be nothing to put back.
            if (args.Action == NotifyCollectionChangedAction.Reset)
                throw new NotSupportedException();

            _collection = collection;
            // The item lists and indexes are kept as they were reported; Move is reversed by
            // moving the item between the two indexes.
            _oldItems = args.OldItems;
            _oldIndex = args.OldStartingIndex;
            _newItems = args.NewItems;
            _newIndex = args.NewStartingIndex;
            _action = args.Action;

            CanUndo = true;
            CanRedo = false;
        }

        #region IUndoRedo Members

        public bool CanRedo { get; private set; }

        public bool CanUndo { get; private set; }

        public void Redo()
        {
            if (!CanRedo)
                return;

            switch (_action)
            {
                case NotifyCollectionChangedAction.Remove:
                    // Items are removed by equality, so if the collection holds duplicates, the
                    // first equal element goes, not necessarily the one at the recorded index.
                    foreach (T oldItem in _oldItems)
                    {
                        _collection.Remove(oldItem);
                    }
                    break;
                case NotifyCollectionChangedAction.Add:
                    // Items are re-inserted at consecutive positions: if A and B were added at
                    // index 2, A goes back to 2 and B to 3.
                    int index = _newIndex;
                    foreach (T newItem in _newItems)
                    {
                        _collection.Insert(index++, newItem);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Move arguments carry a single item, so one Move call covers it; Undo makes
                    // the same call with the indexes swapped.
                    _collection.Move(_oldIndex, _newIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // Replace overwrites the slots in place instead of inserting, so the
                    // collection's count stays the same.
                    int index1 = _newIndex;
                    foreach (T newItem in _newItems)
                    {
                        _collection[index1++] = newItem;
                    }
                    break;
                default:
                    throw new NotSupportedException();
            }

            CanUndo = true;
            CanRedo = false;
        }

        public void Undo()
        {
            if (!CanUndo)
                return;

            switch (_action)
            {
                case NotifyCollectionChangedAction.Remove:
                    // Removed items are reinserted from their original starting index, so the
                    // recorded positions are restored as long as the earlier elements are
                    // unchanged.
                    int index = _oldIndex;
                    foreach (T oldItem in _oldItems)
                    {
                        _collection.Insert(index++, oldItem);
                    }
                    break;
                case NotifyCollectionChangedAction.Add:
                    foreach (T newItem in _newItems)
                    {
                        _collection.Remove(newItem);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    _collection.Move(_newIndex, _oldIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // For a Replace from an ObservableCollection, the old and new starting indexes
                    // are the same slot, so this writes the old items back over the new ones.
                    int index1 = _oldIndex;
                    foreach (T oldItem in _oldItems)
                    {
                        _collection[index1++] = oldItem;
                    }
                    break;
                default:
                    throw new NotSupportedException();
            }

            CanUndo = false;
            CanRedo = true;
        }

        #endregion

        private readonly NotifyCollectionChangedAction _action;
        private readonly ObservableCollection<T> _collection;
        private readonly int _newIndex;
        private readonly IList _newItems;
        private readonly int _oldIndex;
        private readonly IList _oldItems;
    }
}
