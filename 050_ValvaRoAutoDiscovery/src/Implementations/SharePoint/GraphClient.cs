/*
 * Builds Microsoft Graph clients that sign in through an MSAL public client application.
 * GraphClientFactory creates that application, optionally stores its token cache in a file
 * protected with machine-scope DPAPI, and wraps it in AuthProvider. The Graph client then calls
 * AuthProvider before each request to attach a bearer token. AuthProvider first tries a silent
 * token for the first cached account and falls back to interactive sign-in. RetrieveAuthToken
 * follows the same steps but always uses the file cache and returns the token string directly.
 * AppConfig provides the authority and several scope sets.
 */
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace ValvaRo.AutoDiscovery.Implementations.SharePoint
{
    internal class AppConfig
    {
        /// <summary>
        /// The {0} placeholder is filled with TenantId by Authority, so the default "common" tenant
        /// produces the multi-tenant authority.
        /// </summary>
        public string Instance { get; set; } = "https://login.microsoftonline.com/{0}";
        public string TenantId { get; set; } = "common";
        public string ClientId { get; } = "00000000-0000-0000-0000-000000000000";

        public string Authority => String.Format(CultureInfo.InvariantCulture, Instance, TenantId);
        /// <summary>
        /// Each property read builds a new array, so a caller that changes its copy does not affect
        /// anyone else.
        /// </summary>
        public string[] Scopes => new string[] { "Files.ReadWrite.All", "Sites.ReadWrite.All", "Mail.ReadWrite", "User.Read", "MailboxSettings.ReadWrite" };

        public string[] MinScopes => new string[] { "User.Read" };
        public string[] MetadataScopes => new string[] { "Sites.Manage.All" };
    }
    /// <summary>
    /// Holds one MSAL application and one scope set, and gets a token for every outgoing request.
    /// </summary>
    internal class AuthProvider : Microsoft.Kiota.Abstractions.Authentication.IAuthenticationProvider
    {
        private PublicClientApplication _clientApplication;

        private IEnumerable<string> _scopes;

        public AuthProvider(PublicClientApplication clientApplication, IEnumerable<string> scopes)
        {
            _clientApplication = clientApplication;
            _scopes = scopes;
        }


        /// <summary>
        /// The additional context and the cancellation token are ignored. A token is fetched on
        /// every call, and MSAL serves it from its cache while it is still valid.
        /// </summary>
        public async Task AuthenticateRequestAsync(Microsoft.Kiota.Abstractions.RequestInformation request, Dictionary<string, object> additionalAuthenticationContext = null, System.Threading.CancellationToken cancellationToken = default)
        {
            var token = await GetTokenAsync();
            request.Headers.Add("Authorization", new AuthenticationHeaderValue("bearer", token).ToString());
        }

        public async Task<string> GetTokenAsync()
        {
            AuthenticationResult authResult = null;
            // When no account is cached, firstAccount is null, the silent call throws
            // MsalUiRequiredException, and the code moves on to interactive sign-in.
            var accounts = await _clientApplication.GetAccountsAsync();
            var firstAccount = accounts.FirstOrDefault();

            try
            {

                authResult = await _clientApplication.AcquireTokenSilent(_scopes, firstAccount)
                    .ExecuteAsync();
            }
            catch (MsalUiRequiredException)
            {
                // A MsalUiRequiredException happened on AcquireTokenSilent.
                // This indicates you need to call AcquireTokenInteractive to acquire a token
                authResult = await _clientApplication.AcquireTokenInteractive(_scopes)
                    .ExecuteAsync();
            }

            // Only MsalUiRequiredException is caught. Any other failure, including one from the
            // interactive attempt, reaches the caller.
            return authResult.AccessToken;
        }
    }

    /// <summary>
    /// Create the authentication provider and supporting methods.
    /// </summary>
    public static class GraphClientFactory
    {
        /// <summary>
        /// A null overallTimeout keeps HttpClient's default timeout. The base URL comes from the
        /// user settings rather than the library default.
        /// </summary>
        public static GraphServiceClient GetGraphServiceClient(string clientId, string authority, string[] scopes, TimeSpan? overallTimeout = null)
        {
            // Fully qualified because this class has the same name as the Graph library's factory.
            // It builds the Graph middleware pipeline with a plain HttpClientHandler at its end.
            var httpClient = Microsoft.Graph.GraphClientFactory.Create(finalHandler: new HttpClientHandler());
            if (overallTimeout.HasValue)
                httpClient.Timeout = overallTimeout.Value;
            return new GraphServiceClient(httpClient, CreateAuthorizationProvider(clientId, authority, scopes), global::Common.Registry.UserSettings.GraphBaseUrl);
        }

        private static Microsoft.Kiota.Abstractions.Authentication.IAuthenticationProvider CreateAuthorizationProvider(string clientId, string authority, string[] scopes)
        {
            var clientApplication = PublicClientApplicationBuilder.Create(clientId)
                                                    .WithAuthority(authority)
                                                    .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                                                    .Build();

            // Outside central mode the token cache lives only in memory, inside this application
            // object.
            if (Globals.Settings.AutoDiscovery.CentralMode)
            {
                // The file is read once, when the provider is created. If the file is missing, the
                // array is empty and nothing is loaded.
                byte[] cacheToken = System.IO.File.Exists(Globals.CentralSharePointDiscoveryAuthTokenFilename) ? 
                                    System.IO.File.ReadAllBytes(Globals.CentralSharePointDiscoveryAuthTokenFilename) : new byte[0];
                // Before each cache access, the captured bytes are decrypted and merged into the
                // cache. The false argument keeps existing entries instead of clearing them first.
                clientApplication.UserTokenCache.SetBeforeAccess(args =>
                {
                    if (cacheToken.Length > 0)
                        args.TokenCache.DeserializeMsalV3(cacheToken != null ? System.Security.Cryptography.ProtectedData.Unprotect(cacheToken, null, System.Security.Cryptography.DataProtectionScope.LocalMachine) : null, false);
                });
                // After a change, both the file and the captured cacheToken are updated, so the
                // next BeforeAccess loads the latest state rather than the bytes first read from
                // disk.
                clientApplication.UserTokenCache.SetAfterAccess(args =>
                {
                    if (args.HasStateChanged)
                    {
                        cacheToken = System.Security.Cryptography.ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, System.Security.Cryptography.DataProtectionScope.LocalMachine);
                        using (var writer = new System.IO.BinaryWriter(System.IO.File.Open(Globals.CentralSharePointDiscoveryAuthTokenFilename, System.IO.FileMode.Create)))
                        {
                            writer.Write(cacheToken);
                        }
                    }
                });
            }

            // The scopes are copied, so later changes to the caller's array do not affect the
            // provider.
            return new AuthProvider((PublicClientApplication)clientApplication, scopes.ToArray());
        }

        /// <summary>
        /// Always persists the cache to the central token file, whatever the CentralMode setting.
        /// It blocks on GetTokenAsync through Result and returns the access token.
        /// </summary>
        public static async Task<string> RetrieveAuthToken(string clientId, string authority, string[] scopes)
        {
            var clientApplication = PublicClientApplicationBuilder.Create(clientId)
                                                                  .WithAuthority(authority)
                                                                  .WithRedirectUri("https://login.microsoftonline.com/common/oauth2/nativeclient")
                                                                  .Build();

            byte[] token = System.IO.File.Exists(Globals.CentralSharePointDiscoveryAuthTokenFilename) ?
                            System.IO.File.ReadAllBytes(Globals.CentralSharePointDiscoveryAuthTokenFilename) : new byte[0];
            clientApplication.UserTokenCache.SetBeforeAccess(args =>
            {
                if (token.Length > 0)
                    args.TokenCache.DeserializeMsalV3(token != null ? System.Security.Cryptography.ProtectedData.Unprotect(token, null, System.Security.Cryptography.DataProtectionScope.LocalMachine) : null, false);
            });
            clientApplication.UserTokenCache.SetAfterAccess(args =>
            {
                if (args.HasStateChanged)
                {
                    token = System.Security.Cryptography.ProtectedData.Protect(args.TokenCache.SerializeMsalV3(), null, System.Security.Cryptography.DataProtectionScope.LocalMachine);
                    using (var writer = new System.IO.BinaryWriter(System.IO.File.Open(Globals.CentralSharePointDiscoveryAuthTokenFilename, System.IO.FileMode.Create)))
                    {
                        writer.Write(token);
                    }
                }
            });

            var authProvider = new AuthProvider((PublicClientApplication)clientApplication, scopes.ToArray());
            var t = authProvider.GetTokenAsync();
            return t.Result;
        }
    }
}
