/*
 * Returns a TokenResponse holding the access token for the configured tenant URL's host, or an
 * empty string when it is not acquired.
 */
using System;
using ValvaRo.Authentication;
using ValvaRo.ElectronSearch.Core.Models;
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core
{
    public class TokenManager
    {
        public string Token(string requestString)
        {
            // Used to get token
            TokenRequest request = JsonConvert.DeserializeObject<TokenRequest>(requestString);

            var hybridSearchEndpoint = new Uri(global::Common.Registry.UserSettings.HybridSearchTenantUrl);
            // Only the host of the URL serves as the tenant; new Uri throws unless the setting is
            // an absolute URI.
            var hybridSearchTenant = hybridSearchEndpoint.Host;
            var info = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(hybridSearchTenant, "graph");

            return JsonConvert.SerializeObject(new TokenResponse(info.Status == AuthenticationInfoStatus.Acquired
                ? info.AuthenticationTokenAsString
                : string.Empty));
        }
    }
}
