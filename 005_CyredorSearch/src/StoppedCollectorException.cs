/*
 * Thrown by StoppableCollector.Collect when a hit arrives after the collector was stopped, which
 * unwinds the search at once. The class is sealed, so its serialization constructor is private.
 */
using System;
using System.Runtime.Serialization;

namespace Cyredor.Search {
   [Serializable]
   public sealed class StoppedCollectorException : SearchException {
      #region Constructors

      private StoppedCollectorException(SerializationInfo info, StreamingContext context) : base(info, context) {
      }

      public StoppedCollectorException(String message, Exception innerException) : base(message, innerException) {
      }

      public StoppedCollectorException(String message) : base(message) {
      }

      public StoppedCollectorException() {
      }

      #endregion
   }
}
