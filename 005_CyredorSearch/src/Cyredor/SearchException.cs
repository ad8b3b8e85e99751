/*
 * Serializable base exception for search errors; each constructor passes its arguments straight to
 * Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Cyredor {
   [Serializable]
   public class SearchException : Exception {
      #region Constructors

      /// <summary>
      /// Rebuilds an instance from serialized data; it is protected so derived exceptions can chain
      /// to it.
      /// </summary>
      protected SearchException(SerializationInfo info, StreamingContext context) : base(info, context) {
      }

      public SearchException(String message, Exception innerException) : base(message, innerException) {
      }

      public SearchException(String message) : base(message) {
      }

      public SearchException() {
      }

      #endregion
   }
}
