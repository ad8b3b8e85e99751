/*
 * Adds a bearer access token to each outgoing Graph request, getting the token through an MSAL
 * public client application and the scopes given at construction. AuthenticateRequestAsync awaits
 * GetTokenAsync for every request. GetTokenAsync first tries a silent token for the first cached
 * account. It falls back to an interactive sign-in only when MSAL reports that user interaction is
 * required.
 */
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;

namespace ValvaRo.AutoDiscovery.Implementations.Teams
{
    internal class AuthProvider : Microsoft.Kiota.Abstractions.Authentication.IAuthenticationProvider
    {
        private PublicClientApplication _clientApplication;
        private IEnumerable<string> _scopes;

        public AuthProvider(PublicClientApplication clientApplication, IEnumerable<string> scopes)
        {
            _clientApplication = clientApplication;
            _scopes = scopes;
        }

        public async Task AuthenticateRequestAsync(Microsoft.Kiota.Abstractions.RequestInformation request, Dictionary<string, object> additionalAuthenticationContext = null, System.Threading.CancellationToken cancellationToken = default)
        {
            var token = await GetTokenAsync();
            request.Headers.Add("Authorization", new AuthenticationHeaderValue("bearer", token).ToString());
        }

        public async Task<string> GetTokenAsync()
        {
            AuthenticationResult authResult = null;
            var accounts = await _clientApplication.GetAccountsAsync();
            // With an empty account cache this is null, which MSAL treats as needing user
            // interaction, so the first call normally goes the interactive way.
            var account = accounts.FirstOrDefault();
            try
            {
                authResult = await _clientApplication.AcquireTokenSilent(_scopes, account).ExecuteAsync();
            }
            catch (MsalUiRequiredException)
            {
                // Any other exception from either call reaches the caller unhandled, and no header
                // is added.
                authResult = await _clientApplication.AcquireTokenInteractive(_scopes).ExecuteAsync();
            }

            return authResult.AccessToken;
        }
    }
}
