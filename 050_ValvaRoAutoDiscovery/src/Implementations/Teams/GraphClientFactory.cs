/*
 * Builds a GraphServiceClient whose requests are authenticated by AuthProvider.
 * CreateAuthorizationProvider sets up an MSAL public client for the given client ID and authority,
 * using the native-client redirect URI. GetGraphServiceClient pairs that provider with an HTTP
 * pipeline from Graph's own client factory and a base URL read from user settings.
 */
using Microsoft.Graph;
using Microsoft.Identity.Client;
using System.Linq;
using System.Net.Http;

namespace ValvaRo.AutoDiscovery.Implementations.Teams
{
    public static class GraphClientFactory
    {

        public static GraphServiceClient GetGraphServiceClient(string clientId, string authority, string[] scopes)
        {
            var authenticationProvider = CreateAuthorizationProvider(clientId, authority, scopes);
            // The Graph library's factory is named in full because this class has the same name.
            return new GraphServiceClient(Microsoft.Graph.GraphClientFactory.Create(finalHandler: new HttpClientHandler()), authenticationProvider, global::Common.Registry.UserSettings.GraphBaseUrl);
        }

        private static Microsoft.Kiota.Abstractions.Authentication.IAuthenticationProvider CreateAuthorizationProvider(string clientId, string authority, string[] scopes)
        {
            var redirectUri = "https://login.microsoftonline.com/common/oauth2/nativeclient";

            var clientApplication = PublicClientApplicationBuilder.Create(clientId).WithAuthority(authority).WithRedirectUri(redirectUri).Build();
            // The cast relies on Build returning the concrete PublicClientApplication, and the
            // scopes are copied into a new array.
            return new AuthProvider((PublicClientApplication)clientApplication, scopes.ToArray());
        }


    }
}
