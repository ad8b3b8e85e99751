using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Cyredor.Search
{
    /// <summary>
    /// Base class for .Net 4 SortedSets which use the set to provide queue-like operations
    /// </summary>
    /// <remarks>
    /// This base class provides interfaces that allow a SortedSet to take advantage of the
    /// Underlying ordering to use as a queue like object.
    /// SortedSet in .Net 4 only allows addition at one end and removal at the other and so the derived classes
    /// need to implement the appropriate interfaces and pass necessary comparers etc.
    /// This base class still allows both insertion/deletion at either end as standard SortSet and so in 
    /// production code (as opposed to unit testing) derived concrete classes should probably use the interfaces
    /// introduced here to safeguard the operation of the class.
    /// If the element being queued is a reference type then it is important that it should not change any modifiable state
    /// which would be used to compare the object since this would affect the ordering.
    /// Since updates to references abd structs to the structure of underlying types are possible then in this case the RemoveRobustly
    /// method should be used rather than skirting the issue by calling Reorder tyo explicitly reorder the data structure.
    /// Generic Update methods are not introduced because it is dependent upon the element type (key or T for PriorityCollection)
    /// how this would work and whether an KeyVAluePairlike structure should be introduced to allow updates to value objects without
    /// changes to the key type. This is complex to handle since updates to the P.Q. might be attempted whilst iterating through
    /// an enumerator or during a read operation.
    /// </remarks>
    [Serializable]
    public abstract class PriorityCollection<T> : System.Collections.Generic.SortedSet<T>
    {
        #region Protected Constructors
        /// <remarks>
        /// Derived class should allow comparer to be constructed explicitly
        /// </remarks>
        protected PriorityCollection() : base() { }
        /// <summary>
        /// Comparer constructor, used when there is some description of order not inherent in type
        /// </summary>
        /// <param name="comparer">Comparer object to determine order</param>
        protected PriorityCollection(System.Collections.Generic.IComparer<T> comparer) : base(comparer) { }
        /// <summary>
        /// Protected Serialization constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected PriorityCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion Protected Constructors

        #region IPriorityCollection methods
        /// <summary>
        /// Peek the end of the collection which should be first in order.
        /// </summary>
        /// <returns>
        /// Returns the first element in the current collection according to the collections ordering relationship.
        /// </returns>
        /// <exception cref="System.InvalidOperationException">The collection is empty.</exception>
        public abstract T PeekHead();

        /// <summary>
        /// Peek the head of the collection which should oppose based on the collections ordering
        /// Thenpsr requivalebce relataionship.
        /// </summary>
        /// <returns>
        /// Returns the last element in the current collection according to the collections ordering relationship.
        /// </returns>
        /// <exception cref="System.InvalidOperationException">The collection is empty.</exception>
        public abstract T PeekTail();

        /// <summary>
        /// Indicates if the collection contentins any elements or not.
        /// </summary>
        public virtual bool Empty { get { return (Count == 0); } }

        /// <summary>
        /// Add element to the data structure.
        /// </summary>
        /// <param name="item">Object to Add</param>
        /// <exception cref="ArguementOutOfRnageExceptiion">If the object could not be added to the underlying set.</exception>
        public virtual void Enqueue(T item)
        {
            // Rejects duplicates, meaning items that compare as equal under the set's comparer,
            // instead of silently ignoring them.
            if (!TryAdd(item))
            {
              throw new ArgumentOutOfRangeException("item", item, "Priority collection, add failed (clash?)");
            }
        }
        /// <summary>
        /// Retrives and removes the element which comes first according to the set ordering.
        /// </summary>
        /// <exception cref="System.InvalidOperatonException">If the priority queue is empty</exception> 
        /// <returns>The element which comes first in the current ordering or the priority queue.</returns>
        public virtual T Dequeue()
        {
            // Throws InvalidOperationException when the collection is empty, before anything is
            // removed.
            T item = Peek();
            RemoveRobustly(item);
            return item;
        }
        /// <summary>
        /// Removal method which allows for the fact that the element to be removed may have been updated.
        /// If this is the case a re-insertion will be performed if the removal fails.
        /// </summary>
        /// <param name="item">item to remove</param>
        /// <exception cref="InvalidOperationException">If the object could not be removed.</exception>
        public virtual void RemoveRobustly(T item)
        {
            // A plain Remove fails when an item's ordering key has changed since it was inserted,
            // because the tree can no longer find it. Rebuilding the tree puts the item back where
            // the search looks, and a second failure means the item is not present at all.
            if (!Remove(item))
            {
                Reorder();
                if (!Remove(item))
                {
                    throw new InvalidOperationException("Item could not be removed from queue");
                }
            }
        }
        /// <summary>
        /// Retrives but does not remove the the element which comes first according to the set ordering.
        /// </summary>
        /// <exception cref="System.InvalidOperatonException">If the priority queue is empty</exception> 
        /// <returns>The element which comes first in the current ordering of the priority queue.</returns>
        public virtual T Peek()
        {
          return PeekHead();
        }
        /// <summary>
        /// Method that allows queue top to be retrieved if empty condition fails and checks for caller error.
        /// </summary>
        /// <param name="item">The object why may be set to the head of the queue if the queue is not empty.</param>
        /// <returns>A boolean indicating whether the priority queue was empty (if so result has no meaning).</returns>
        public virtual bool TryPeek(ref T item)
        {
            // Returns false on an empty collection and leaves item as it was.
            bool resultIsValid = !Empty;
            if (resultIsValid)
            {
                item = Peek();
            }
            return resultIsValid;
        }
        /// <summary>
        /// Add method that adds no return boolean.
        /// </summary>
        /// <param name="item">Object to insert into set which will be inserted based on the orderin relationship of the</param>
        /// <returns>
        /// A boolean indicating whether the object was inserted, false indicates that the element was already
        /// in the set oif the object  is not null.
        /// </returns>
        public virtual bool TryAdd(T item)
        {
            // Null is rejected even when the comparer could order it, so the collection never
            // holds null.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            return this.Add(item);
        }
        /// <summary>
        /// Method that allows queue top to be retrieved and removed if empty condition fails and checks for caller error.
        /// </summary>
        /// <param name="item">The object why may be set to the head of the queue if the queue is not empty.</param>
        /// <returns>A boolean indicating whether the priority queue was empty (if so result has no meaning).</returns>
        public virtual bool TryTake(ref T item)
        {
            bool success = TryPeek(ref item);
            if (success)
            {
                // Uses RemoveRobustly so an item whose key changed after insertion is still
                // removed from the set.
                RemoveRobustly(item);
            }
            return success;
        }
        /// <summary>
        /// Allow underlying data structure to be reordered at a cost.
        /// </summary>
        public virtual void Reorder()
        {
            // The list is copied before Clear is called. Enqueue then re-sorts every item by its
            // current key. This costs O(n log n), and it throws if a changed key now collides with
            // another item's key.
            var reInsertStore = this.ToList();
            var clashCheck = new System.Collections.Generic.SortedSet<T>(Comparer);
            foreach (var item in reInsertStore)
            {
                if (!clashCheck.Add(item))
                {
                    throw new ArgumentOutOfRangeException("item", item, "Priority collection, add failed (clash?)");
                }
            }
            Clear();
            foreach (var item in reInsertStore)
            {
                Enqueue(item);
            }
        }
        #endregion IPriorityCollection methods
     }
}
