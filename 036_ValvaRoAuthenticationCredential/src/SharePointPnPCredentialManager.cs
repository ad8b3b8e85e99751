/*
 * Gets SharePoint sign-in cookies by showing an interactive browser login window, then returns the
 * rtFa and FedAuth cookies combined into one string. The window reports its cookie list through
 * the CookieGenerated event, and the handler writes it into gCookiesGeneratedCsv. GetAuthToken
 * clears that field, opens the window, and then parses whatever the handler stored, with "-1"
 * marking a cancelled dialog. FetchCredentials by filter returns the process default credentials,
 * and the overloads that work with stored Windows credentials throw NotSupportedException.
 */
using System;
using System.Net;
using System.Collections.Generic;

using ValvaRo.Search;
using ValvaRo.AuthenticationUI;

using Pellenex.Diagnostics;

using Microsoft.SharePoint.Client;
using System.Linq;

using WindowsCredential = ValvaRo.Authentication.Credential.WindowsCredentialManager.CREDENTIAL;

namespace ValvaRo.Authentication.Credential
{
    public class SharePointPnPCredentialManager
        : CredentialManagerBase
    {
        private Dictionary<string, string> cookieList =
            new Dictionary<string, string>();

        /// <summary>
        /// This field is shared between the event handler and GetAuthToken. It holds
        /// comma-separated cookie text, "-1" after a cancel, and stays empty until the window
        /// reports.
        /// </summary>
        private string gCookiesGeneratedCsv = string.Empty;

        public SharePointPnPCredentialManager()
            : base("sharepoint")
        {
        }

        public override ICredentials FetchCredentials(string credentialFilter)
        {
            return CredentialCache.DefaultCredentials;
        }

        public override ICredentials FetchCredentials(WindowsCredential credentialSource)
        {
            throw new NotSupportedException();
        }

        public override WindowsCredential GenerateCredentials(string credentialFilterDetails, int attemptCount, string displayMessage)
        {
            throw new NotSupportedException();
        }

        public override object GetAuthToken(string resourceIdentifier, ICredentials credentials, out DateTime? expiresOn, out byte[] token)
        {
            expiresOn = null;
            token = null;

            // The field is reset first so that cookies from an earlier call on this instance are
            // never parsed again.
            gCookiesGeneratedCsv = string.Empty;

            // Validate / pre-append a protocol if one is not defined            
            if (resourceIdentifier.StartsWith("https://") == false)
            {
                resourceIdentifier = "https://" + resourceIdentifier;
            }

            // The call below will attempt to generate the cookies
            // using cached credentials if available
            try
            {
                // The returned context is discarded. GetAuthToken reads the field right after this
                // call, so it relies on the event having fired by the time the call returns.
                GetWebLoginClientContext(resourceIdentifier, true);
            }
            catch (Exception x)
            {
                // Only a NullReferenceException is treated as a cancel. Any other exception is
                // swallowed, and parsing goes on with whatever the field holds.
                if (x is NullReferenceException)
                {
                    throw new OnDialogCancelException();
                }
            }

            if (gCookiesGeneratedCsv != null && gCookiesGeneratedCsv == "-1")
            {
                throw new OnDialogCancelException();
            }


            // Given "rtFa=abc,FedAuth=xyz", this yields "FedAuth=xyz" and the method returns
            // "rtFa#abc FedAuth#xyz". The parts are not trimmed, so a space after a comma prevents
            // a match.
            string FedAuthTokenId = gCookiesGeneratedCsv.Split(',').Where(c => c.StartsWith("FedAuth",
                StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

            string rtFaTokenId = gCookiesGeneratedCsv.Split(',').Where(r => r.StartsWith("rtFa",
                StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();

            FedAuthTokenId = FedAuthTokenId.Replace("FedAuth=", "FedAuth#");

            return (rtFaTokenId.Replace("rtFa=", "rtFa#") + " " + FedAuthTokenId);
        }

        /// <summary>
        /// Shows the login window for siteUrl. A ClientContext is returned only if
        /// authCookiesContainer holds cookies; otherwise the result is null.
        /// </summary>
        public ClientContext GetWebLoginClientContext(string siteUrl,
            bool scriptErrorsSuppressed = true)
        {
            var authCookiesContainer = new CookieContainer();
            var siteUri = new Uri(siteUrl);

            var vm = new AuthenticationViewModel();
            vm.NavigateUri = siteUrl;

            var window = new AuthWindow();
            // The handler is attached before the window is shown, so a report made while the
            // window is open is not missed.
            window.CookieGenerated += AuthWindow_CookieGenerated;
            window.DataContext = vm;

            window.Activate();
            window.Topmost = true;
            window.ShowBrowserWindow(siteUrl);

            if (authCookiesContainer.Count > 0)
            {
                var context = new ClientContext(siteUrl);

                context.DisableReturnValueCache = true;

                context.ExecutingWebRequest += (sender, e) =>
                {
                    // Every request the context sends reuses the same cookie container.
                    e.WebRequestExecutor.WebRequest.CookieContainer = authCookiesContainer;
                };

                return context;
            }
            else
            {
                return null;
            }
        }

        private void AuthWindow_CookieGenerated(object sender, ReportEventArgs e)
        {
            // A cancel report is stored only when nothing has been recorded yet, so a later "-1"
            // cannot overwrite a cookie list already received.
            if (e.Message.Message == "-1")
            {
                if (gCookiesGeneratedCsv == string.Empty)
                {
                    gCookiesGeneratedCsv = "-1";
                }
                return;
            }

            gCookiesGeneratedCsv = e.Message.Message;
        }

    }
}
