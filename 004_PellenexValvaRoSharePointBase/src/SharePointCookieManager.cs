using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using Microsoft.SharePoint.Client;

namespace Pellenex.ValvaRo.SharePoint.Base
{
    /// <summary>
    /// Holds a SharePoint cookie together with its creation time
    /// </summary>
    public class SharePointCookieInfo
    {
        /// <summary>
        /// Object to hold cookie info
        /// </summary>
        public CookieContainer SharePointCookie { get; set; }

        /// <summary>
        /// Time stamp for cookie creation
        /// </summary>
        public DateTime CookieCreatedTimeUtc { get; set; }
    }

    /// <summary>
    /// Manages Cookie for SharePoint
    /// </summary>
    public static class SharePointCookieManager
    {
        /// <summary>
        /// SharePoint site cookie collection
        /// </summary>
        private static Dictionary<string, SharePointCookieInfo> spAuthCookieCollection = new Dictionary<string, SharePointCookieInfo>();

        /// <summary>
        /// Helper method to generate Cookie for SharePoint Online
        /// </summary>
        /// <param name="webUri">Sharepoint Path</param>
        /// <param name="userName">usernamae</param>
        /// <param name="password">password</param>
        /// <returns>Cookie container</returns>
        private static CookieContainer GetAuthCookies(Uri webUri, string userName, SecureString password)
        {
            // Signs in with the name and password to get the authentication cookie string. Setting
            // it against webUri makes the container send it to that host.
            SharePointOnlineCredentials msOnlineCredentials = new SharePointOnlineCredentials(userName, password);
            string authCookie = (msOnlineCredentials.GetAuthenticationCookie(webUri));
            CookieContainer webCookies = new CookieContainer();
            webCookies.SetCookies(webUri, authCookie);
            // Replaces any cached entry for this path and restarts its 30-minute lifetime.
            AddCookieToDictionary(webCookies, webUri);
            return webCookies;
        }

        /// <summary>
        /// Helper method to generate Cookie for SharePoint Online
        /// </summary>
        /// <param name="webUri">Sharepoint Path</param>
        /// <param name="userCredentials">credentials object</param>
        /// <returns>Cookie container</returns>
        private static CookieContainer GetAuthCookies(Uri webUri, ICredentials userCredentials)
        {
            // Stays null unless the credentials are SharePointOnlineCredentials. For other
            // credentials, such as default Windows ones, no cookie is produced.
            CookieContainer webCookies = null;
            SharePointOnlineCredentials msOnlineCredentials = userCredentials as SharePointOnlineCredentials;
            if (msOnlineCredentials != null)
            {
                string authCookie = msOnlineCredentials.GetAuthenticationCookie(webUri, true);
                webCookies = new CookieContainer();
                webCookies.SetCookies(webUri, authCookie);
            }

            return webCookies;
        }

        /// <summary>
        /// Adds cookie to the Cookie Dictionary
        /// </summary>
        /// <param name="newCookieContainer">cookie to be stored</param>
        /// <param name="webUri">webui path</param>
        private static void AddCookieToDictionary(CookieContainer newCookieContainer, Uri webUri)
        {
            SharePointCookieInfo spCookie = new SharePointCookieInfo();
            spCookie.CookieCreatedTimeUtc = DateTime.UtcNow;
            spCookie.SharePointCookie = newCookieContainer;

            lock (spAuthCookieCollection)
            {
                spAuthCookieCollection[webUri.GetLeftPart(UriPartial.Path)] = spCookie;
            }
        }

        /// <summary>
        /// Returns the cookie to the user
        /// </summary>
        /// <param name="webUri">webui path</param>
        /// <param name="userName">usernamae</param>
        /// <param name="password">password</param>
        /// <returns>Cookie</returns>
        public static CookieContainer GetCookie(Uri webUri, string userName, SecureString password)
        {
            // A cached cookie younger than 30 minutes is returned without signing in again.
            CookieContainer cookieContainer = GetCookieContainerFromCache(webUri);

            if (cookieContainer != null)
            {
                return cookieContainer;
            }

            cookieContainer = GetAuthCookies(webUri, userName, password);

            AddCookieToDictionary(cookieContainer, webUri);
            return cookieContainer;
        }

        /// <summary>
        /// Returns the cookie to the user
        /// </summary>
        /// <param name="webUri">webui path</param>
        /// <param name="userCredentials">credentials object</param>
        /// <param name="bypassCookieCache">True if manager should bypass cookie to cache. False otherwise</param>
        /// <returns>cookie container</returns>
        public static CookieContainer GetCookie(Uri webUri, ICredentials userCredentials, bool bypassCookieCache)
        {
            CookieContainer cookieContainer = null;

            // With bypassCookieCache set, the lookup is skipped, but the fresh cookie still
            // replaces the cached entry below.
            if(!bypassCookieCache)
            {
                cookieContainer = GetCookieContainerFromCache(webUri);
            }

            if (cookieContainer != null)
            {
                return cookieContainer;
            }

            cookieContainer = GetAuthCookies(webUri, userCredentials);

            // A null result is not cached. The caller gets null back.
            if (cookieContainer != null)
            {
                AddCookieToDictionary(cookieContainer, webUri);
            }

            return cookieContainer;
        }

        /// <summary>
        /// Retrieves the CookieContainer object from cache dictionary
        /// </summary>
        /// <param name="webUri">webui path</param>
        /// <returns>cookie container object</returns>
        private static CookieContainer GetCookieContainerFromCache(Uri webUri)
        {
            if(spAuthCookieCollection != null)
            lock (spAuthCookieCollection)
            if (spAuthCookieCollection.ContainsKey(webUri.GetLeftPart(UriPartial.Path)))
            {
                SharePointCookieInfo existingSPCookie = spAuthCookieCollection[webUri.GetLeftPart(UriPartial.Path)];
                // Age is measured in UTC. A cookie created 29 minutes ago is reused; one created
                // 30 minutes ago is not. An expired entry stays in the dictionary until a new
                // sign-in overwrites it.
                TimeSpan cookieAge = DateTime.UtcNow - existingSPCookie.CookieCreatedTimeUtc;

                if (existingSPCookie != null && cookieAge.TotalMinutes < 30)
                {
                    return existingSPCookie.SharePointCookie;
                }
            }

            return null;
        }
    }
}
