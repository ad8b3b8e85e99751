/*
 * Turns a user name and password kept in the Windows credential store into SharePoint Online
 * credentials, and uses them to fetch a SPOIDCRL cookie that serves as the auth token.
 * FetchCredentials either takes a stored entry directly or looks one up by filter, then converts
 * the stored blob into a SecureString before building SharePointOnlineCredentials.
 * GenerateCredentials prompts the user through WindowsCredentialManager under the "sharepoint"
 * protocol given to the base class. GetAuthToken adds an https prefix to the resource, asks
 * SharePointCookieManager for the cookies of that address and returns the matching cookie text.
 */
using Microsoft.SharePoint.Client;

using System;
using System.Net;
using System.Security;

using Pellenex.Diagnostics;
using Pellenex.ValvaRo.SharePoint.Base;

using WindowsCredential = ValvaRo.Authentication.Credential.WindowsCredentialManager.CREDENTIAL;

namespace ValvaRo.Authentication.Credential
{
    public class SharePointCredentialManager
        : CredentialManagerBase
    {
        #region C’tor

        public SharePointCredentialManager()
            : base("sharepoint")
        {
        }

        #endregion

        #region ICredentialManager Members

        public override ICredentials FetchCredentials(WindowsCredential credentialSource)
        {
            // PtrToSecureString from the base class reads the unmanaged credential blob, so the
            // password never becomes a plain managed string here.
            SecureString securePassword = PtrToSecureString(credentialSource.CredentialBlob);

            return new SharePointOnlineCredentials(credentialSource.UserName, securePassword);
        }

        public override ICredentials FetchCredentials(string credentialFilter)
        {
            ICredentials credentials = null;

            // A null filter skips the store lookup entirely and the method returns null.
            if (credentialFilter != null)
            {
                WindowsCredential? credentialSource = WindowsCredentialManager.GetExistingUserCredentialsByFilter(credentialFilter);


                // When no stored entry matches the filter, the result is null rather than an
                // exception.
                if (credentialSource == null)
                {
                    return null;
                }

                WindowsCredential? cred = credentialSource;

                SecureString SecurePassword = PtrToSecureString(cred.Value.CredentialBlob);

                credentials = new SharePointOnlineCredentials(cred.Value.UserName, SecurePassword);
            }

            return credentials;
        }

        public override WindowsCredential GenerateCredentials(string credentialFilterDetails, int attemptCount, string displayMessage)
        {
            new WindowsCredentialManager();
            // Protocol holds "sharepoint" from the constructor, so the prompt and the stored entry
            // are keyed under that protocol.
            return WindowsCredentialManager.PromptForUserCredentials(Protocol, credentialFilterDetails, attemptCount, displayMessage);
        }

        public override object GetAuthToken(string resourceIdentifier, ICredentials credentials, out DateTime? expiresOn, out byte[] token)
        {
            // Both out values are always null here; the token is handed back only as the return
            // value.
            expiresOn = null;
            token = null;

            EnsureProtocolPrefix(ref resourceIdentifier);

            Uri targetUri = new Uri(resourceIdentifier);

            CookieContainer cc = SharePointCookieManager.GetCookie(targetUri, credentials, true);
            String ans = null;
            // The loop keeps the last cookie whose name=value text starts with "spoidcrl",
            // compared in lower case; if none matches, null is returned.
            foreach (Cookie item in cc.GetCookies(targetUri))
            {
                if (item.ToString().ToLower().StartsWith("spoidcrl"))
                    ans = item.ToString();
            }

            return ans;
        }

        private void EnsureProtocolPrefix(ref string resourceIdentifier)
        {
            if (!resourceIdentifier.ToLower().StartsWith("https"))
            {
                resourceIdentifier = "https://" + resourceIdentifier;
            }
        }

        #endregion


    }
}
