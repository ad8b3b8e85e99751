using System;
using Pellenex.ValvaRo.SharePoint.Base.Properties;
using System.Runtime.Serialization;

namespace Pellenex.ValvaRo.SharePoint.Base
{
    /// <summary>
    /// Base exception class for all SharePoint library related errors
    /// </summary>
    [Serializable]
    public class PellenexSharePointException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the PellenexSharePointException class
        /// </summary>
        public PellenexSharePointException()
            : base(Resources.SHAREPOINT_UNKNOWN_EXCEPTION)
        {
            // Every construction writes an error log entry, even when the exception is later
            // caught and handled. This default form logs the unknown-error text with an empty
            // detail.
            SharePointLogger.Instance.Log(Resources.SHAREPOINT_UNKNOWN_EXCEPTION, string.Empty, Pellenex.Diagnostics.ReportLevelType.Error);
        }

        /// <summary>
        /// Initializes a new instance of the PellenexSharePointException class
        /// </summary>
        /// <param name="message">User-friendly and humanly redable error message</param>
        public PellenexSharePointException(string message)
            : base(message)
        {
            // Only the message is logged, because there is no inner exception.
            SharePointLogger.Instance.Log(message, string.Empty, Pellenex.Diagnostics.ReportLevelType.Error);
        }

        /// <summary>
        /// Initializes a new instance of the PellenexSharePointException class
        /// </summary>
        /// <param name="message">User-friendly and humanly redable error message</param>
        /// <param name="innerException">The original error that occurred</param>
        public PellenexSharePointException(string message, Exception innerException)
            : base(message, innerException)
        {
            // The inner exception goes to the logger so its details are recorded along with the
            // readable message.
            SharePointLogger.Instance.Log(message, innerException, Pellenex.Diagnostics.ReportLevelType.Error);
        }

        /// <summary>
        /// Initializes a new instance of the PellenexSharePointException class
        /// </summary>
        /// <param name="info">Serialization information for PellenexSharePointException</param>
        /// <param name="context">Streaming context for PellenexSharePointException</param>
        protected PellenexSharePointException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
