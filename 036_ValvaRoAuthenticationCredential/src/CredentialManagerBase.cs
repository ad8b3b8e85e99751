namespace ValvaRo.Authentication.Credential
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// All credential managers derive from this class.
    /// </summary>
    public abstract class CredentialManagerBase : ICredentialManager
    {
        #region Private Overrides
        /// <summary>
        /// Fetch the credentials from the WindowsCredentials.
        /// </summary>
        /// <param name="credentialFilter">Identifier for credentials.</param>
        /// <returns>Credentials.</returns>
        public abstract System.Net.ICredentials FetchCredentials(string credentialFilter);

        /// <summary>
        /// Fetch the credentials from Windows Credential Store.
        /// </summary>
        /// <param name="credentialSource">Source of credentials from Windows Credential Store.</param>
        /// <returns>Returns credentials from windows store.</returns>
        public abstract System.Net.ICredentials FetchCredentials(WindowsCredentialManager.CREDENTIAL credentialSource);

        /// <summary>
        /// Generate new credentials.
        /// </summary>
        /// <param name="credentialFilterDetails">Identifier for credentials, if any.</param>
        /// <param name="attemptCount">Number of attempts to make when prompting for credentials.</param>
        /// <param name="displayMessage">Prompt message to show in user prompt.</param>
        /// <returns>Credentials.</returns>
        public abstract WindowsCredentialManager.CREDENTIAL GenerateCredentials(string credentialFilterDetails, int attemptCount, string displayMessage);

        /// <summary>
        /// Gets/requests an authentication token.
        /// </summary>
        /// <param name="resourceIdentifier">Identifier for resource being accessed.</param>
        /// <param name="credentials">Credentials to
        /// use for authentications if required.</param>
        /// <param name="expiresOn">Expiry time of the token.</param>
        /// <param name="token">Token to request.</param>
        /// <returns>Token.</returns>
        public abstract object GetAuthToken(string resourceIdentifier, System.Net.ICredentials credentials, out DateTime? expiresOn, out byte[] token);
        #endregion

        #region Constructors
        protected CredentialManagerBase(string protocol)
        {
            // The protocol is lower-cased so comparisons elsewhere see one form, for example
            // "Exchange" becomes "exchange". A null protocol throws.
            this.Protocol = protocol.ToLower();
            // The default refresh lead time is 5 minutes before expiry.
            this.ExpiryHaste = TimeSpan.FromMinutes(5);
        }

        protected CredentialManagerBase(string protocol, TimeSpan expiryHaste)
            : this(protocol)
        {
            this.ExpiryHaste = expiryHaste;
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Tests if the token should be requested.
        /// </summary>
        /// <param name="authenticationInfo">Authentication info containing test criteria.</param>
        /// <returns>True if the token should be refreshed.</returns>
        public virtual bool ShouldRefreshToken(Authentication.IAuthenticationInfo authenticationInfo)
        {
            bool performRefresh = false;

            // An invalidated token refreshes regardless of its expiry time.
            if (authenticationInfo.Status == AuthenticationInfoStatus.StatusTokenInvalidated)
            {
                performRefresh = true;
            }
            else if (authenticationInfo.ExpiresOn.HasValue)
            {
                // ToUniversalTime treats an Unspecified kind as local time, so stored expiries
                // should carry a Kind.
                var difference = authenticationInfo.ExpiresOn.Value.ToUniversalTime() - DateTime.UtcNow;
                // For example, with the 5-minute haste, a token expiring in 4 min refreshes and
                // one expiring in 6 min does not. A null ExpiresOn never triggers refresh.
                performRefresh = difference <= this.ExpiryHaste;
            }

            return performRefresh;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the protocol that the credentials relate to.
        /// </summary>
        public string Protocol { get; private set; }

        public TimeSpan ExpiryHaste { get; private set; }
        #endregion

        #region Protected & Private
        protected static SecureString PtrToSecureString(IntPtr p)
        {
            var secureString = new SecureString();
            int i = 0;
            while (true)
            {
                // Reads UTF-16 code units up to the first zero char. The blob must be
                // null-terminated, or the read runs past its end.
                var credentialChar = (char)Marshal.ReadInt16(p, (i++) * 2);
                if (credentialChar == 0)
                {
                    break;
                }
                else
                {
                    secureString.AppendChar(credentialChar);
                }
            }

            // Read-only so callers cannot change the password after it is handed over.
            secureString.MakeReadOnly();
            return secureString;
        }
        #endregion
    }
}
