using System;
using System.Runtime.Serialization;

namespace Cyredor.Search
{
    /// <summary>
    /// Concrete derived class of priority queue which maintains maximum value first.
    /// </summary>
    [Serializable]
    public class MaximumPriorityCollection<T> : PriorityCollection<T>
    {
        #region Public Constructors
        public MaximumPriorityCollection()
            : base()
        {
        }
        /// <summary>
        /// Comparer constructor
        /// </summary>
        /// <param name="comparer">Comparer object that describes the order maintained in the queue.</param>
        public MaximumPriorityCollection(System.Collections.Generic.IComparer<T> comparer)
            : base(comparer) { }

        protected MaximumPriorityCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion Public Constructors

        /// <summary>
        /// Returns the maximum element which will be the head of the queue.
        /// </summary>
        /// <exception cref="System.InvalidOperatonException">If the priority queue is empty</exception>
        /// <returns>Element which is 'placed' at the head of the queue.</returns>
        public override T PeekHead()
        {
            if (Empty)
            {
              throw new InvalidOperationException("Cannot peek into an empty collection");
            }
            // The head is the largest element under the comparer, so Dequeue returns elements in
            // descending order.
            return Max;
        }
        /// <summary>
        /// Returns the minimum element which will be the tail of the queue.
        /// </summary>
        /// <exception cref="System.InvalidOperatonException">If the priority queue is empty</exception>
        /// <returns>Element which is 'placed' at the tail of the queue.</returns>
        public override T PeekTail()
        {
            if (Empty)
            {
              throw new InvalidOperationException("Cannot peek into an empty collection");
            }
            // The tail is the smallest element under the comparer.
            return Min;
        }
    }
}
