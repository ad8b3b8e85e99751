/*
 * Supplies Microsoft Graph access for the signed-in user. GetAuthenticatedClient builds a
 * GraphServiceClient whose authentication callback calls GetTokenForUserAsync before each request.
 * That method first tries a silent token from the MSAL public client and falls back to an
 * interactive sign-in. The token and its expiry are kept in static fields shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using System.Net.Http;
using Microsoft.Identity.Client;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ValvaRo.Authentication;

namespace ValvaRo.Mmo365
{
    internal class AuthenticationHelper
    {
        // The Client ID is used by the application to uniquely identify itself to Azure AD.
        public static readonly string ClientId = "00000000-0000-0000-0000-000000000000";

        /// <summary>
        /// The same scopes are requested for silent and interactive acquisition; offline_access
        /// lets MSAL hold a refresh token for later silent calls.
        /// </summary>
        public static string[] Scopes = new string[] { "User.Read", "Mail.Send", "Files.ReadWrite", "Mail.ReadWrite", "offline_access" };

        // The MSAL Public client app
        public static IPublicClientApplication IdentityClientApp = PublicClientApplicationBuilder.Create(ClientId).Build();

        public static string UserToken = null;
        
        private static GraphServiceClient graphClient = null;

        public static GraphServiceClient GetAuthenticatedClient()
        {
            try
            {
                // Each call builds a new client and replaces the static field; if construction
                // throws, the earlier client, or null on a first failure, is returned.
                graphClient = new GraphServiceClient(
                        new HttpClient(Mmo365GraphClientFactory.CreatePipeline(new HttpClientHandler()), true),
                        new DelegateAuthenticationProvider(
                            async (requestMessage) =>
                            {
                                // A token is fetched for every outgoing request, so a silent
                                // refresh happens without rebuilding the client.
                                var token = await GetTokenForUserAsync();
                                requestMessage.Headers.Add("Authorization", new AuthenticationHeaderValue("bearer", token).ToString());
                            }),
                        global::Common.Registry.UserSettings.GraphBaseUrl);

                return graphClient;
            }

            catch (Exception e)
            {
                Console.WriteLine("Could not create a graph client: " + e.Message);
            }

            return graphClient;
        }

        // Get an access token. First tries to acquire the token silently.
        // If that fails then we try to acquire the token by prompting the user.
        public static async Task<string> GetTokenForUserAsync()
        {
            try
            {
                Console.WriteLine("AcquireTokenSilentAsync");
                IEnumerable<IAccount> accounts = await IdentityClientApp.GetAccountsAsync();
                // accounts.First() throws when MSAL has no cached account, which leads into the
                // catch; a silent success updates UserToken but not Expiration.
                UserToken = (await IdentityClientApp.AcquireTokenSilent(Scopes, accounts.First()).ExecuteAsync()).AccessToken;
            }
            catch (Exception)
            {
                AuthenticationResult result = null;
                // Interactive sign-in runs only when no token is held or the stored expiry is
                // within five minutes. For example, an expiry three minutes away qualifies, while
                // one eight minutes away does not, and the cached token is returned.
                if (UserToken == null || Expiration <= DateTimeOffset.UtcNow.AddMinutes(5))
                {
                    Console.WriteLine("AcquireTokenAsync with scopes");
                    result = await IdentityClientApp.AcquireTokenInteractive(Scopes).ExecuteAsync();
                    UserToken = result.AccessToken;
                    Expiration = result.ExpiresOn;
                }
            }
            return UserToken;
        }

        /// <summary>
        /// Starts at DateTimeOffset's default, the minimum value, so it counts as expired until an
        /// interactive sign-in sets it.
        /// </summary>
        public static DateTimeOffset Expiration;
    }
}
