using System;
using System.Net;
using Common.Registry;

namespace Pellenex.ValvaRo.SharePoint.Base
{
    /// <summary>
    /// Static helper class for oauth based login against SharePoint
    /// </summary>
    public class SharePointUtility
    {
        /// <summary>
        /// Gets default user credentials
        /// </summary>
        /// <returns>returns default user credentials</returns>
        public static ICredentials GetDefaultUserCredentials()
        {
            // Credentials of the current Windows user, for integrated sign-in.
            return CredentialCache.DefaultCredentials;
        }

        /// <summary>
        /// Gets a value indicating whether Credential Manager is enabled
        /// </summary>
        public static bool IsCredManagerEnabled
        {
            get
            {
                return UserSettings.EnableCredentialManager;
            }
        }

        /// <summary>
        /// Gets a value indicating whether targeted SharePoint site is list is expected to be large list or not
        /// </summary>
        public static bool IsLargeListSharePointSite
        {
            get
            {
                return UserSettings.IsLargeListSharePointSite;
            }
        }

        /// <summary>
        /// Accepts two forms. The first is space-separated "name#value" pairs, e.g. "rtFa#abc
        /// FedAuth#def". The second is anything without a space, including an empty string, which
        /// goes to SetCookies as a Set-Cookie header value.
        /// </summary>
        public static CookieContainer GetCookieContainer(Uri webUri, string authCookieAsString)
        {
            CookieContainer authCookies = new CookieContainer();
            
            if (authCookieAsString.Length > 0 && authCookieAsString.Contains(" "))
            {
                string[] individualCookies = authCookieAsString.Split(" ".ToCharArray());
                foreach (string cookie in individualCookies)
                {
                    if (cookie.Trim() == string.Empty)
                    {
                        continue;
                    }

                    string[] keyVal = cookie.Split(new char[] { '#' });
                    Cookie c = new Cookie(keyVal[0], keyVal[1]);
                    // rtFa is matched ignoring case and scoped to ".sharepoint.com" so it is sent
                    // to every tenant host. Other cookies are bound to this host only.
                    if (keyVal[0].ToLower() == "rtfa")
                    {
                        c.Domain = ".sharepoint.com";
                    }
                    else
                    {
                        c.Domain = webUri.DnsSafeHost;
                    }

                    authCookies.Add(c);
                }
            }
            else
            {
                authCookies.SetCookies(webUri, authCookieAsString);
            }

            return authCookies;
        }
    }
}
