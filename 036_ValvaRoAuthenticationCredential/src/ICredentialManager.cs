/*
 * Declares what a credential backend provides: building a credential entry from a prompt, reading
 * credentials by filter or by entry, getting an auth token with its expiry and raw bytes, and
 * deciding whether a token needs refreshing.
 */
using System;
using System.Net;

namespace ValvaRo.Authentication.Credential
{
    public interface ICredentialManager
    {
        WindowsCredentialManager.CREDENTIAL GenerateCredentials(string credentialFilterDetails, int attemptCount, string displayMessage);

        ICredentials FetchCredentials(string credentialFilter);

        ICredentials FetchCredentials(WindowsCredentialManager.CREDENTIAL credentialSource);

        object GetAuthToken(string resourceIdentifier, ICredentials credentials, out DateTime? expiresOn, out byte[] token);

        string Protocol { get; }

        TimeSpan ExpiryHaste { get; }

        bool ShouldRefreshToken(IAuthenticationInfo authenticationInfo);
    }
}
