using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Pellenex.ValvaRo.SharePoint.Base
{
    /// <summary>
    /// SharePoint HttpClientHandler.
    /// </summary>
    public class SharepointHttpClientHandler : HttpClientHandler
    {
        /// <summary>
        /// Bearer token for the graph sign-in path. While it is empty, no Authorization header is
        /// added.
        /// </summary>
        private string oauthAccessToken = string.Empty;

        /// <summary>
        /// Initializes a new instance of the Pellenex.ValvaRo.SharePoint.Base.SharepointHttpClientHandler class.
        /// </summary>
        /// <param name="webUri">Sharepoint path in Uri type argument</param>
        /// <param name="userName">User name in string type argument</param>
        /// <param name="password">User passowrd in SecureString type argument</param>
        public SharepointHttpClientHandler(Uri webUri, string userName, SecureString password)
        {
            // Uses the cached cookie for this path when it is younger than 30 minutes. Otherwise
            // it signs in with the name and password.
            CookieContainer authCookies = SharePointCookieManager.GetCookie(webUri, userName, password);
            if (authCookies != null)
            {
                CookieContainer = authCookies;
            }
            this.FormatType = FormatType.JsonVerbose;
        }

        /// <summary>
        /// Initializes a new instance of the Pellenex.ValvaRo.SharePoint.Base.SharepointHttpClientHandler class.
        /// </summary>
        /// <param name="webUri">Sharepoint path in Uri type argument</param>
        /// <param name="userCredentials">User credentials in ICredentials type argument</param>
        public SharepointHttpClientHandler(Uri webUri, ICredentials userCredentials)
        {
            // The cache is bypassed, so every handler signs in afresh. The new cookie still
            // replaces the cached one for other callers. A null result leaves the handler's
            // default container in place.
            CookieContainer authCookies = SharePointCookieManager.GetCookie(webUri, userCredentials, bypassCookieCache: true);
            if (authCookies != null)
            {
                CookieContainer = authCookies;
            }

            this.FormatType = FormatType.JsonVerbose;
        }

        /// <summary>
        /// Initializes a new instance of the Pellenex.ValvaRo.SharePoint.Base.SharepointHttpClientHandler class.
        /// </summary>
        /// <param name="webUri">Sharepoint path in Uri type argument</param>
        /// <param name="authCookieAsString">Authentication cookie string required to access SharePoint site</param>
        public SharepointHttpClientHandler(Uri webUri, string authCookieAsString)
        {
            // Cookies are used when graph authentication is off, or when the host contains
            // "-my.sharepoint.com" after its first character, as in "tenant-my.sharepoint.com".
            // Otherwise a token is fetched per host under the key "sharepointgraph", and
            // authCookieAsString is ignored.
            if (!Common.Registry.UserSettings.EnableSharePointGraphAuthentication || (webUri.Host.IndexOf("-my.sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0))
            {
                CookieContainer = SharePointUtility.GetCookieContainer(webUri, authCookieAsString);
            }
            else
            {
                global::ValvaRo.Authentication.IAuthenticationInfo authInfo = global::ValvaRo.Authentication.AuthenticationInfoProvider.Instance.GetAuthenticationInfo(webUri.Host, "sharepointgraph");
                // The token is read once, here, and reused for every request this handler sends.
                this.oauthAccessToken = authInfo.AuthenticationTokenAsString;
            }

            this.FormatType = FormatType.JsonVerbose;
        }

        /// <summary>
        /// Initializes a new instance of the Pellenex.ValvaRo.SharePoint.Base.SharepointHttpClientHandler class.
        /// </summary>
        /// <param name="webUri">Sharepoint path in Uri type argument</param>
        /// <param name="userCredentials">User credentials in ICredentials type argument</param>
        /// <param name="formatType">Authentication request format type</param>
        public SharepointHttpClientHandler(Uri webUri, ICredentials userCredentials, FormatType formatType)
        {
            CookieContainer authCookies = SharePointCookieManager.GetCookie(webUri, userCredentials, bypassCookieCache: true);
            if (authCookies != null)
            {
                CookieContainer = authCookies;
            }

            this.FormatType = formatType;
        }

        /// <summary>
        /// Initializes a new instance of the Pellenex.ValvaRo.SharePoint.Base.SharepointHttpClientHandler class.
        /// </summary>
        /// <param name="webUri">Sharepoint path in Uri type argument</param>
        /// <param name="authCookieAsString">Authentication cookie string required to access SharePoint site</param>
        /// <param name="formatType">Authentication request format type</param>
        public SharepointHttpClientHandler(Uri webUri, string authCookieAsString, FormatType formatType)
        {
            if (!Common.Registry.UserSettings.EnableSharePointGraphAuthentication || (webUri.Host.IndexOf("-my.sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0))
            {
                CookieContainer = SharePointUtility.GetCookieContainer(webUri, authCookieAsString);
            }
            else
            {
                global::ValvaRo.Authentication.IAuthenticationInfo authInfo = global::ValvaRo.Authentication.AuthenticationInfoProvider.Instance.GetAuthenticationInfo(webUri.Host, "sharepointgraph");
                this.oauthAccessToken = authInfo.AuthenticationTokenAsString;
            }

            this.FormatType = formatType;
        }

        /// <summary>
        /// Gets or sets the authentication format type
        /// </summary>
        public FormatType FormatType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets cookie container
        /// </summary>
        /// <returns>The cookie container object</returns>
        public CookieContainer GetCookieContainer()
        {
            return this.CookieContainer;
        }

        /// <summary>
        /// Send HTTP request as an asynchronous operation.
        /// </summary>
        /// <returns>The task object representing the asynchronous operation.</returns>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        protected override Task<HttpResponseMessage> SendAsync(System.Net.Http.HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            // The setting is read again on each send, so turning it off stops the Bearer header
            // even when a token is held.
            if (Common.Registry.UserSettings.EnableSharePointGraphAuthentication && !string.IsNullOrEmpty(this.oauthAccessToken))
            {
                request.Headers.Add("Authorization", "Bearer " + this.oauthAccessToken);
            }

            request.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");

            // The Accept header follows FormatType. Any other value sends no Accept header.
            // RequestFormDigest can parse only the verbose shape.
            if (this.FormatType == FormatType.JsonVerbose)
            {
                request.Headers.Add("Accept", "application/json;odata=verbose");
            }
            else if (this.FormatType == FormatType.minimalmetadata)
            {
                request.Headers.Add("Accept", "application/json;odata=minimalmetadata");
            }
            else if (this.FormatType == FormatType.NoMetadata)
            {
                request.Headers.Add("Accept", "application/json;odata=nometadata");
            }

            // The current Windows user's credentials are offered to the server. They are set before
            // the first request only, since the handler refuses changes once it has sent one. A new
            // WebProxy with the same credentials is created only when no proxy was set.
            if (Credentials != CredentialCache.DefaultCredentials)
            {
                Credentials = CredentialCache.DefaultCredentials;
            }

            if(Proxy == null)
            {
                Proxy = new WebProxy();
                Proxy.Credentials = CredentialCache.DefaultCredentials;
            }
            
            return base.SendAsync(request, cancellationToken);
        }
    }
}
