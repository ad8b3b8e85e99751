using System;
using System.Security.Cryptography;
using System.Text;

namespace ValvaRo.Authentication
{
    /// <summary>
    /// Class that implements <see cref="IAuthenticationInfo"/>.
    /// </summary>
    public class AuthenticationInfo : IAuthenticationInfo
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the protocol.
        /// </summary>
        /// <value>
        /// The protocol.
        /// </value>
        public string Protocol { get; set; }

        /// <summary>
        /// Gets or sets the name of the authentication info.
        /// </summary>
        /// <value>
        /// The name of the authentication info.
        /// </value>
        public string CredentialSourceName { get; set; }

        /// <summary>
        /// Gets or sets the authentication token.
        /// </summary>
        /// <value>
        /// The authentication token.
        /// </value>
        public byte[] AuthenticationToken { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public AuthenticationInfoStatus Status { get; set; }

        /// <summary>
        /// Gets the authentication token as string.
        /// </summary>
        /// <remarks>
        /// Basically the byte[] array attribute <see cref="AuthenticationToken"/> holds the encrypted value of the credentails (mostly a password). 
        /// This abstraction is built to decrypt the value for an easy retrieval and use by the clients of this service.
        /// </remarks>
        /// <value>
        /// The authentication token as string.
        /// </value>
        public string AuthenticationTokenAsString
        {
            // Decrypts on every read, so each access costs a DPAPI call and returns a fresh
            // string.
            get
            {
                if (this.AuthenticationToken != null)
                {
                    // CurrentUser scope means only the same Windows user on this machine can
                    // decrypt the token; another account throws a CryptographicException here.
                    var unprotectedData = ProtectedData.Unprotect(this.AuthenticationToken, null, DataProtectionScope.CurrentUser);
                    // The bytes are decoded with the system default code page, so the token must
                    // have been encoded with the same encoding before protection.
                    return Encoding.Default.GetString(unprotectedData);
                }
                // A record with no stored token yields null rather than an empty string.
                return null;
            }
        }

        /// <summary>
        /// Gets or sets the token.
        /// </summary>
        /// <value>
        /// The token.
        /// </value>
        public byte[] Token { get; set; }

        /// <summary>
        /// Gets or sets the expires on.
        /// </summary>
        /// <value>
        /// The expires on.
        /// </value>
        public DateTime? ExpiresOn { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationInfo"/> class.
        /// </summary>
        /// <remarks>
        /// The parameterless constructor is to help create the Authentication objects using a client/(callee) library provided by
        ///  the Authenitcation module, without the hassle of dealing with Databse specific requirement
        /// </remarks>
        public AuthenticationInfo()
        {

        }


        /// <summary>
        /// Initializes a new instance of the <see cref="AuthenticationInfo"/> class.
        /// </summary>
        /// <param name="authenticationInfo">The authentication information.</param>
        /// <remarks>
        /// The parameterised constructor is to help create the Authentication objects using a client/(callee) library provided by
        ///  the Authenitcation module, without the hassle of dealing with Databse specific requirement
        /// </remarks>
        public AuthenticationInfo(AuthenticationInfo authenticationInfo)
        {
            // The byte arrays are shared with the source object, not copied, so changing their
            // contents affects both instances.
            this.AuthenticationToken = authenticationInfo.AuthenticationToken;
            this.CredentialSourceName = authenticationInfo.CredentialSourceName;
            this.Protocol = authenticationInfo.Protocol;
            this.Status = authenticationInfo.Status;
            this.Id = authenticationInfo.Id;
            Token = authenticationInfo.Token;
            ExpiresOn = authenticationInfo.ExpiresOn;

        }
    }
}
