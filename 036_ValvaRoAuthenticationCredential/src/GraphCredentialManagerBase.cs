using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using Newtonsoft.Json.Linq;
using Pellenex.Diagnostics;

namespace ValvaRo.Authentication.Credential
{
    /// <summary>
    /// Base of the managers that sign in to Microsoft 365 through MSAL. The MSAL token cache of a
    /// row is kept DPAPI-protected in its Token column, so a later pass renews the access token
    /// from it without a window; only when that fails is the sign-in window shown.
    /// </summary>
    public abstract class GraphCredentialManagerBase : CredentialManagerBase
    {
        protected string clientId;
        protected string[] scopes;
        protected string title;
        protected string authority = "https://login.microsoftonline.com/common";
        protected bool performHostnameCheck = true;

        protected GraphCredentialManagerBase(string protocol)
            : base(protocol)
        {
        }

        public string ClientId => clientId;

        public string[] Scopes => scopes;

        public string Title => title;

        /// <summary>
        /// The address GraphAuthenticationWindow closes on.
        /// </summary>
        public string RedirectUri => "https://login.microsoftonline.com/common/oauth2/nativeclient";

        /// <summary>
        /// MSAL signs in by itself, so no stored user name and password are used.
        /// </summary>
        public override ICredentials FetchCredentials(string credentialFilter)
        {
            return CredentialCache.DefaultCredentials;
        }

        public override ICredentials FetchCredentials(WindowsCredentialManager.CREDENTIAL credentialSource)
        {
            throw new NotSupportedException();
        }

        public override WindowsCredentialManager.CREDENTIAL GenerateCredentials(string credentialFilterDetails, int attemptCount, string displayMessage)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the access token; <paramref name="token"/> is the protected MSAL cache to store with it.
        /// </summary>
        public override object GetAuthToken(string resourceIdentifier, ICredentials credentials, out DateTime? expiresOn, out byte[] token)
        {
            byte[] cache = ReadStoredCache(resourceIdentifier);
            var pca = CreateClientApplication(cache, changed => cache = changed);

            AuthenticationResult result = AcquireTokenSilent(pca);
            if (result == null)
            {
                result = pca.AcquireTokenInteractive(Scopes)
                    .WithCustomWebUi(new GraphCredentialWebUI(resourceIdentifier, Title))
                    .ExecuteAsync().GetAwaiter().GetResult();

                // A newly signed-in account must belong to the tenancy the row is for.
                if (performHostnameCheck && !IsValidHostNameForTenancy(result.AccessToken, resourceIdentifier))
                {
                    throw new OnTenantMismatchException($"The account {result.Account?.Username} does not belong to {resourceIdentifier}");
                }
            }

            expiresOn = result.ExpiresOn.UtcDateTime;
            token = cache != null ? ProtectedData.Protect(cache, null, DataProtectionScope.CurrentUser) : null;
            return result.AccessToken;
        }

        /// <summary>
        /// The ID token from the stored MSAL cache, renewed silently if needed; null when there is
        /// no cache or it cannot be used without signing in.
        /// </summary>
        public string AcquireIdToken(string resourceIdentifier)
        {
            byte[] cache = ReadStoredCache(resourceIdentifier);
            if (cache == null)
            {
                return null;
            }

            return AcquireTokenSilent(CreateClientApplication(cache, changed => cache = changed))?.IdToken;
        }

        /// <summary>
        /// True when the root site of the account's tenant is <paramref name="resourceIdentifier"/>.
        /// </summary>
        protected virtual bool IsValidHostNameForTenancy(string authToken, string resourceIdentifier)
        {
            try
            {
                return string.Equals(GetSitesCollectionHostName(authToken), resourceIdentifier, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception e)
            {
                AuthenticationLogger.Instance.Log($"Hostname check for tenancy failed for {Protocol}:{resourceIdentifier}", e, ReportLevelType.Error);
            }

            return false;
        }

        /// <summary>
        /// Host name of the tenant's root site collection, e.g. "contoso.sharepoint.com".
        /// </summary>
        protected static string GetSitesCollectionHostName(string accessToken)
        {
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                var root = JObject.Parse(client.GetStringAsync(global::Common.Registry.UserSettings.GraphBaseUrl.TrimEnd('/') + "/sites/root?$select=siteCollection").GetAwaiter().GetResult());
                return root["siteCollection"]?["hostname"]?.ToString();
            }
        }

        private byte[] ReadStoredCache(string resourceIdentifier)
        {
            using (IAuthenticationInfoStore store = new AuthenticationInfoStore())
            {
                var info = store.GetAuthenticationInfo(resourceIdentifier, Protocol);
                if (info?.Token == null || info.Token.Length == 0)
                {
                    return null;
                }

                try
                {
                    return ProtectedData.Unprotect(info.Token, null, DataProtectionScope.CurrentUser);
                }
                catch (CryptographicException ex)
                {
                    // Protected by another user or machine: sign in again.
                    AuthenticationLogger.Instance.Log($"Stored token cache unreadable for {Protocol}:{resourceIdentifier}", ex, ReportLevelType.Warning);
                    return null;
                }
            }
        }

        private IPublicClientApplication CreateClientApplication(byte[] cache, Action<byte[]> cacheChanged)
        {
            var pca = PublicClientApplicationBuilder.Create(ClientId)
                .WithAuthority(authority, true)
                .WithRedirectUri(RedirectUri)
                .Build();

            pca.UserTokenCache.SetBeforeAccess(args =>
            {
                if (cache != null)
                    args.TokenCache.DeserializeMsalV3(cache, false);
            });
            pca.UserTokenCache.SetAfterAccess(args =>
            {
                if (args.HasStateChanged)
                {
                    cache = args.TokenCache.SerializeMsalV3();
                    cacheChanged(cache);
                }
            });
            return pca;
        }

        private AuthenticationResult AcquireTokenSilent(IPublicClientApplication pca)
        {
            var account = pca.GetAccountsAsync().GetAwaiter().GetResult().FirstOrDefault();
            if (account == null)
            {
                return null;
            }

            try
            {
                return pca.AcquireTokenSilent(Scopes, account).ExecuteAsync().GetAwaiter().GetResult();
            }
            catch (MsalUiRequiredException ex)
            {
                AuthenticationLogger.Instance.Log($"Silent sign-in not possible for {Protocol}", ex.Message, ReportLevelType.Info);
                return null;
            }
        }
    }
}
