using System;
using System.Runtime.Serialization;
using ValvaRo.Search;
using Pellenex.Diagnostics;

namespace Cyredor.Search
{
    /// <summary>
    /// Exception class for back-end errors that are not related to folder operations.
    /// </summary>
    [Serializable]
    public class IndexerException : SearchException
    {
        #region Initialisation
        /// <summary>
        /// Needed so the exception can be deserialised after crossing a serialisation boundary.
        /// </summary>
        protected IndexerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        } 
        #endregion

        #region Constructors
        /// <summary>
        /// Creates an exceptions that may wraps another exceptions.
        /// </summary>
        /// <param name="message">The message associated with the exceptions.</param>
        /// <param name="innerException">The exceptions that was wrapped by this exceptions.</param>
        public IndexerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Creates an exceptions that may wraps another exceptions.
        /// </summary>
        /// <param name="message">The message associated with the exceptions.</param>
        public IndexerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates an exceptions that may wraps another exceptions.
        /// </summary>
        public IndexerException()
        {
        }
        #endregion
    }
}
