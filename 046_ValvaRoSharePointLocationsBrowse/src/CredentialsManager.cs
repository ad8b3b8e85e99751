using Common.Registry;
using Microsoft.SharePoint.Client;
using ValvaRo.SharePoint.REST;
using ValvaRo.SharePointLocationsBrowser.Logger;
using Pellenex.ValvaRo.SharePoint.Base;
using Pellenex.Diagnostics;
using System;
using System.Net;

namespace ValvaRo.SharePointLocationsBrowser
{
    /// <summary>
    /// Helper class for authentication purpose
    /// </summary>
    public class CredentialsManager
    {

        /// <summary>
        /// Kept for the lifetime of the object because GetAuthenticationCookie builds its cookie
        /// container for this same address after construction.
        /// </summary>
        private Uri webUri;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sharePointPath"></param>
        public CredentialsManager(string sharePointPath)
        {
            // A null, empty, relative or non-web path leaves Credentials and AuthTokenAsString
            // unset, so callers must handle both being null.
            if (!string.IsNullOrEmpty(sharePointPath)
                && Uri.TryCreate(sharePointPath, UriKind.Absolute, out webUri)
                && webUri != null)
            {
                if (webUri.Scheme == Uri.UriSchemeHttp || webUri.Scheme == Uri.UriSchemeHttps)
                {
                    Authenticate(sharePointPath);
                }
            }
        }

        /// <summary>
        /// Authenticate user for the given sharepoint site
        ///   - when authentication is successful, update Credentials
        /// </summary>
        /// <param name="sharePointPath"></param>
        private void Authenticate(string sharePointPath)
        {
            try
            {
                // On-premise sites use the current Windows identity, so no cookie is produced and
                // AuthTokenAsString stays unset on this branch.
                if (ValvaRo.SharePoint.REST.Utilities.OnPremiseAuthentication(sharePointPath))
                {
                    Credentials = CredentialCache.DefaultCredentials;
                    SharePointBrowserLogger.Instance.Log("On Premise login successful", sharePointPath, ReportLevelType.Information);
                }
                else
                {
                    string contents = string.Empty;

                    // Either online branch only fills contents on success; a failed sign-in leaves
                    // it empty rather than throwing.
                    if(UserSettings.EnableCredentialManager)
                    {
                        // authentication using Valvaro user credentials
                        if (UserProfile.Authenticate(sharePointPath, out contents))
                        {
                            SharePointBrowserLogger.Instance.Log("Online login successful using MM credential manager", sharePointPath, ReportLevelType.Information);
                        }
                    }
                    else
                    {
                        // authentication using windows user credentials
                        SharePointOnlineCredentials credential = null;
                        {

                            UserProfile.Authenticate(sharePointPath, sharePointPath, out credential);
                            if (credential != null) // authentication succeeded
                            {
                                SharePointBrowserLogger.Instance.Log("Online login successful using windows credential manager", sharePointPath, ReportLevelType.Information);
                                // The cookie is captured as a string here; the credential object
                                // itself is not stored in Credentials.
                                contents = credential.GetAuthenticationCookie(webUri, true);
                            }
                        }
                    }

                    // Assigned even when empty, so an empty string here means the online sign-in
                    // did not succeed.
                    AuthTokenAsString = contents;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so construction never fails because of
                // sign-in; check the properties instead.
                SharePointBrowserLogger.Instance.Log("Exception occured during Sharepoint login", ex, ReportLevelType.Error);
            }
            finally
            {
                // Runs after both success and exceptions, so a failed sign-in is always logged
                // once here.
                if (string.IsNullOrEmpty(AuthTokenAsString) && Credentials == null)
                {
                    SharePointBrowserLogger.Instance.Log("Unable to retrieve login information for sharepoint site", sharePointPath, ReportLevelType.Error);
                }
            }
        }

        /// <summary>
        /// Gets the work Credentials.
        /// Base on the cuttent working context we have following possible outcomes
        ///   1. If authentication is not completed, it will be null
        ///   2. If authentication is completed using Sharepoint Online, it will 
        ///       be SharePointOnlineCredentials
        ///   3. If authentication is completed using OnPremise, it will be 
        ///       NetworkCredential
        /// </summary>
        public ICredentials Credentials { get; private set; }

        /// <summary>
        /// Gets Authentication cookie generated by Sharepint Online Sytem 
        ///   - If authentication completed using OnPremise NetworkCredentials,
        ///     Cookie will be Null
        /// </summary>
        public string AuthTokenAsString { get; private set; }
        /// <summary>
        /// Gets Authentication cookie generated by Sharepint Online Sytem 
        ///   - If authentication completed using OnPremise NetworkCredentials,
        ///     Cookie will be Null
        /// </summary>
        /// <returns></returns>
        public CookieContainer GetAuthenticationCookie()
        {
            CookieContainer authenticationCookie = new CookieContainer();

            //cookie can be returned only if authentication is completed using SharepintOnlinecredentials
            SharePointOnlineCredentials spCredential = Credentials as SharePointOnlineCredentials;
            // Credentials is never set to SharePointOnlineCredentials in this class, so the stored
            // token string is the path normally taken.
            if (spCredential != null)
            {
                string cookieString = spCredential.GetAuthenticationCookie(webUri, true);
                authenticationCookie.SetCookies(webUri, cookieString);
            }
            else
            {
                // With neither credentials nor a token, an empty container is returned rather than
                // null.
                if(!string.IsNullOrEmpty(AuthTokenAsString))
                   authenticationCookie = SharePointUtility.GetCookieContainer(webUri, AuthTokenAsString);
            }
            // A fresh container is built on every call, so cookies added by one caller do not
            // reach another.
            return authenticationCookie;
        }
    }
}
