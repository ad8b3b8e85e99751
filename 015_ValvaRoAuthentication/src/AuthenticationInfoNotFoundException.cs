using System;
using System.Runtime.Serialization;

namespace ValvaRo.Authentication
{
    /// <summary>
    /// This exception will be thrown when an instance of <see cref="IAuthenticationInfo" /> not found with the specified credential key
    /// </summary>
    [Serializable()]
    public class AuthenticationInfoNotFoundException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationInfoNotFoundException" /> class.
        /// </summary>
        /// <param name="credentialName"></param>
        /// <param name="protocol"></param>
        public AuthenticationInfoNotFoundException(string credentialName, string protocol) : base(credentialName)
        {
            // The exception message is only the credential name; the protocol appears only in the
            // log entry.
            AuthenticationLogger.Instance.Log("Credentials not found for " + string.Format("{0}:{1}", protocol, credentialName), string.Empty,
                                              Pellenex.Diagnostics.ReportLevelType.Information);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationInfoNotFoundException" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public AuthenticationInfoNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
            // Logging happens in the constructor, so every instance created is logged even if it
            // is never thrown.
            AuthenticationLogger.Instance.Log(message, innerException, Pellenex.Diagnostics.ReportLevelType.Information);
        }

        /// <summary>
        /// Needed for [Serializable] so the exception can cross AppDomain boundaries; it
        /// deliberately does not log.
        /// </summary>
        protected AuthenticationInfoNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // No implementation here
        }
    }
}
