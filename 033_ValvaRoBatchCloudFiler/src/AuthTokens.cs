using System;
using System.Linq;
using ValvaRo.Authentication;

namespace ValvaRo.BatchCloudFiler
{
    /// <summary>
    /// Tokens from the product's sign-in store for the first SharePoint Online tenant signed in.
    /// </summary>
    internal static class AuthTokens
    {
        /// <summary>
        /// Returns the tenant's token for <paramref name="protocol"/> ("Graph", "Exchange"), or an
        /// empty string when there is none; <paramref name="logMissing"/> logs that case.
        /// </summary>
        public static string GetForFirstTenant(string protocol, bool logMissing = true)
        {
            var tenant = AuthenticationInfoProvider.Instance.GetAuthenticationInfoList("sharepoint")
                .FirstOrDefault(a => a.CredentialSourceName.IndexOf(".sharepoint.com", StringComparison.OrdinalIgnoreCase) >= 0
                                     && a.CredentialSourceName.IndexOf("-my.sharepoint.com", StringComparison.OrdinalIgnoreCase) == -1
                                     && a.CredentialSourceName.IndexOf("-admin.sharepoint.com", StringComparison.OrdinalIgnoreCase) == -1);
            if (tenant != null)
            {
                var info = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(tenant.CredentialSourceName, protocol);
                if (info != null && info.Status == AuthenticationInfoStatus.Available)
                {
                    return info.AuthenticationTokenAsString;
                }
            }

            if (logMissing)
            {
                Logger.Log(protocol + " token unavailable" + (tenant == null ? " (no SharePoint Online tenant signed in)" : " for " + tenant.CredentialSourceName));
            }

            return string.Empty;
        }
    }
}
