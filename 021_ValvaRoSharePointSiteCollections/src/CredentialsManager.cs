/*
 * Resolves how to authenticate against one SharePoint URL when constructed, then builds
 * ClientContext objects that carry that authentication. The constructor checks the URL and runs
 * Authenticate, which produces at most one usable result: an ICredentials object (on-premise
 * default credentials or SharePoint Online credentials) or a cookie string from the online profile
 * sign-in. GetClientContext reads both properties, prefers Credentials, and otherwise attaches the
 * cookie to every outgoing request. Sign-in errors are logged and swallowed inside Authenticate,
 * so they do not escape the constructor.
 */
using ValvaRo.SharePointSiteCollections.Logger;
using Microsoft.SharePoint.Client;
using System;
using System.Net;

namespace ValvaRo.SharePointSiteCollections
{
    //Authentication methods
    /// <summary>
    /// The class credential manager.
    /// </summary>
    public class CredentialsManager
    {
        #region Instance Variables
        /// <summary>
        /// Instance variable webUri.
        /// </summary>
        private Uri webUri;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the CredentialsManager.
        /// </summary>
        /// <param name="sharePointPath">The SharePoint url.</param>
        public CredentialsManager(string sharePointPath)
        {
            // On failure TryCreate sets webUri to null, so a relative or malformed path skips
            // authentication and both properties stay null; an empty path skips TryCreate and
            // leaves webUri unset.
            if (!string.IsNullOrEmpty(sharePointPath) && Uri.TryCreate(sharePointPath, UriKind.Absolute, out webUri))
            {
                // Only http and https URLs are authenticated; a file: URI is absolute and passes
                // TryCreate, but it is rejected here and gets no credentials.
                if (webUri != null && (webUri.Scheme == Uri.UriSchemeHttp || webUri.Scheme == Uri.UriSchemeHttps))
                {
                    Authenticate(sharePointPath);
                }
            }
        }
        #endregion

        /// <summary>
        /// Retrieve Sharepoint authentication cookie using below rest API
        /// https://msdn.microsoft.com/EN-US/library/office/dn307361.aspx.
        /// </summary>
        /// <param name="sharePointPath">sharepoint Path</param>
        private void Authenticate(string sharePointPath)
        {
            try
            {
                // The on-premise check picks the branch; the on-premise path reuses the running
                // process's Windows identity and needs no cookie.
                if (ValvaRo.SharePoint.REST.Utilities.OnPremiseAuthentication(sharePointPath))
                {
                    Credentials = System.Net.CredentialCache.DefaultCredentials;
                    SharePointSiteCollectionsLogger.Instance.Log(LogMessage.UserCredentialOnPremiseLoginInfo, sharePointPath);
                }
                else
                {
                    string onlineCookie = string.Empty;
                    // The user setting chooses between two online flows: cookie sign-in through
                    // the credential manager, or SharePointOnlineCredentials.
                    if (global::Common.Registry.UserSettings.EnableCredentialManager)
                    {
                        // onlineCookie takes whatever the call writes to its out parameter, even
                        // when the call returns false; only the log entry depends on the return
                        // value.
                        if (ValvaRo.SharePoint.REST.UserProfile.Authenticate(sharePointPath, out onlineCookie))
                        {
                            SharePointSiteCollectionsLogger.Instance.Log(LogMessage.UserCredentialOnlineLoginInfo, sharePointPath);
                        }
                    }
                    else
                    {
                        SharePointOnlineCredentials credentials = null;
                        // The URL is passed as both of the first two arguments, and success is
                        // judged by credentials being non-null rather than by a return value.
                        ValvaRo.SharePoint.REST.UserProfile.Authenticate(sharePointPath, sharePointPath, out credentials);
                        if (credentials != null)
                        {
                            SharePointSiteCollectionsLogger.Instance.Log(LogMessage.UserCredentialOnlineLoginWithWindowCredentialLoginInfo, sharePointPath);
                            Credentials = credentials;
                        }
                    }

                    // Runs for both online flows, so the credentials flow stores the empty string
                    // here; GetClientContext still uses Credentials because it checks that first.
                    AuthTokenAsString = onlineCookie;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so construction finishes even when
                // sign-in throws.
                SharePointSiteCollectionsLogger.Instance.Log(LogMessage.SharePointLoginException, ex);
            }
            finally
            {
                // Runs after the catch as well, so a sign-in that threw and a sign-in that
                // produced nothing both end in the failure log entry.
                if (string.IsNullOrEmpty(AuthTokenAsString) && Credentials == null)
                {
                    SharePointSiteCollectionsLogger.Instance.Log(LogMessage.SharePointLoginFailure, sharePointPath);
                }
            }
        }

        /// <summary>
        /// The method for Get client context.
        /// </summary>
        /// <returns>The client context.</returns>
        public ClientContext GetClientContext()
        {
            // Each call builds a new context that the caller owns and must dispose, as the
            // callers' using blocks do.
            ClientContext clientContext = new ClientContext(webUri);
            clientContext.DisableReturnValueCache = true;
            // Credentials take precedence over the cookie when both are present.
            if (Credentials != null)
            {
                clientContext.Credentials = Credentials;
            }
            else if (!string.IsNullOrEmpty(AuthTokenAsString))
            {
                // The cookie container is built once per context and shared by every request that
                // context sends.
                System.Net.CookieContainer cookie = Pellenex.ValvaRo.SharePoint.Base.SharePointUtility.GetCookieContainer(webUri, AuthTokenAsString);
                // The handler runs before each web request and attaches the container, so the
                // cookie goes with every ExecuteQuery round trip.
                clientContext.ExecutingWebRequest += delegate (object sender, WebRequestEventArgs e)
                {
                    e.WebRequestExecutor.WebRequest.CookieContainer = cookie;
                };
            }

            return clientContext;
        }

        /// <summary>
        /// Gets the Credentials used to authenticate this ValvaRo context.
        /// </summary>
        public ICredentials Credentials { get; private set; }

        /// <summary>
        /// Gets the cookie container used to authenticate MM context.
        /// </summary>
        public string AuthTokenAsString { get; private set; }
    }
}
