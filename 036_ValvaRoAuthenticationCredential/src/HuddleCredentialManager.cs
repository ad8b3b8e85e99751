/*
 * Gets Huddle OAuth access tokens. GetAuthToken first tries to redeem a stored refresh token that
 * was encrypted with DPAPI. If that gives no access token, it opens a browser window to get an
 * authorization code and exchanges that code instead. Both grants go through CallTokenApi, which
 * posts form data to "{apiUrl}/token". It returns the access token, an expiry pushed out by four
 * minutes, and the new refresh token encrypted for the current user, which GetAuthToken passes
 * back through its token out parameter. The Windows credential store is not used: FetchCredentials
 * by filter returns the default credentials, and the other two credential methods throw.
 */
using System;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Net;
using System.Windows;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using ValvaRo.Authentication.UI;
using Common.Registry;
using System.Security.Cryptography.X509Certificates;
using Pellenex.Diagnostics;

namespace ValvaRo.Authentication.Credential
{
    public class HuddleCredentialManager : CredentialManagerBase
    {
        #region fields
        /// <summary>
        /// These four settings are read from UserSettings by field initializers, so each instance
        /// captures their values when it is constructed.
        /// </summary>
        private string clientId = UserSettings.HuddleClientId;
        private string apiUrl = UserSettings.HuddleAuthenticationUrl;
        private string redirect_uri = UserSettings.HuddleRedirectUri;
        private string clientSecret = UserSettings.HuddleClientSecret;
        #endregion
        public HuddleCredentialManager()
            : base("huddle")
        { 
        }

        public override ICredentials FetchCredentials(WindowsCredentialManager.CREDENTIAL credentialSource)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The filter is ignored, and every call returns the process's default credentials.
        /// </summary>
        public override System.Net.ICredentials FetchCredentials(string credentialFilter)
        {
            // Huddle tokens and credentials are not stored with or requested from
            // the WindowsCredentialManager and are never exposed in the credentials props
            return System.Net.CredentialCache.DefaultCredentials;
        }

        public override WindowsCredentialManager.CREDENTIAL GenerateCredentials(string credentialFilterDetails, int attemptCount, string displayMessage)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// resourceIdentifier and credentials are not used. expiresOn and token are overwritten by
        /// GetAuthTokenFromHuddle, so the caller gets the new expiry and the encrypted refresh
        /// token.
        /// </summary>
        public override object GetAuthToken(string resourceIdentifier, ICredentials credentials, out DateTime? expiresOn, out byte[] token)
        {
            expiresOn = null;
            token = null;

            bool authenticationCompleted;
            // authenticationCompleted stays true when the refresh grant succeeds, so only the
            // window path can produce a cancellation.
            var accessToken = GetAuthTokenFromHuddle(out expiresOn, out token, out authenticationCompleted);
            if (authenticationCompleted == false)
            {
                // Signal a cancelled dialog so the download process is cancelled rather than reported as a provider failure.
                throw new OnDialogCancelException();
            }

            // An empty token here means the window finished without a usable code, or the token
            // endpoint answered with a non-success status, which makes CallTokenApi leave the
            // token empty.
            if (string.IsNullOrEmpty(accessToken))
                throw new Exception("Unable to retrieve token for Huddle");

            return accessToken;
        }
        #region

        private string GetAuthTokenFromHuddle(out DateTime? expiresOn, out byte[] encryptedrefreshtoken, out bool authenticationCompleted)
        {
            // AUTHORIZATION/PRECONDITION
            var huddleAuthToken = string.Empty;
            authenticationCompleted = true;

            // RefreshTokenCodeFlow returns true whenever a stored token existed and nothing threw,
            // even if the HTTP status was a failure. The empty-token check makes such a failed
            // refresh fall through to the interactive window.
            if (RefreshTokenCodeFlow(out encryptedrefreshtoken, out huddleAuthToken, out expiresOn) && !string.IsNullOrEmpty(huddleAuthToken))
            {
                return huddleAuthToken;
            }

            // ACQUISITION
            var tokenRequestCode = string.Empty;


            var huddleAuthenticationWindow = new HuddleAuthenticationWindow();
            huddleAuthenticationWindow.Activate();
            huddleAuthenticationWindow.ShowBrowser();
            // TokenRequestCode and AuthenticationCompleted are read from the window after
            // ShowBrowser returns.
            tokenRequestCode = huddleAuthenticationWindow.TokenRequestCode;
            authenticationCompleted = huddleAuthenticationWindow.AuthenticationCompleted;
            AuthenticationLogger.Instance.Log("Huddle auth code flow", authenticationCompleted.ToString(), ReportLevelType.Info);

            // Without a code the method returns an empty string. GetAuthToken turns that into a
            // cancellation or a "Unable to retrieve token" exception, depending on
            // authenticationCompleted.
            if (!string.IsNullOrEmpty(tokenRequestCode))
            {
                AuthorizatonCodeFlow(tokenRequestCode, out encryptedrefreshtoken, out huddleAuthToken, out expiresOn);

                return huddleAuthToken;
            }

            return string.Empty;
        }

        /// <summary>
        /// Authorization-code grant. No client_secret is sent here, unlike the refresh grant. The
        /// redirect_uri is the same configured value used for the refresh request.
        /// </summary>
        private void AuthorizatonCodeFlow(string tokenRequestCode, out byte[] encryptedRefreshToken, out string huduleAuthToken, out DateTime? expiresOnTime)
        {
            var values = new Dictionary<string, string>
                {
                    { "grant_type", "authorization_code" },
                    { "client_id", clientId },
                    { "code", tokenRequestCode },
                    { "redirect_uri", redirect_uri }
                };
            CallTokenApi(values, out encryptedRefreshToken, out huduleAuthToken, out expiresOnTime);
        }

        /// <summary>
        /// Returns false when no cached Huddle entry exists or any exception occurs, except DNS
        /// failures, which are rethrown. The out values start as null or empty, so a false result
        /// always leaves them in that state unless CallTokenApi set them before throwing.
        /// </summary>
        private bool RefreshTokenCodeFlow(out byte[] encryptedRefreshToken, out string huduleAuthToken, out DateTime? expiresOnTime)
        {
            encryptedRefreshToken = null;
            huduleAuthToken = string.Empty;
            expiresOnTime = null;
            try
            {
                var authenticationInfoProvider = AuthenticationInfoProvider.Instance;

                var info = authenticationInfoProvider.GetAuthenticationInfo("Huddle", "huddle");
                if (info != null && info.AuthenticationTokenAsString != null)
                {
                    var tokenAsString = info.AuthenticationTokenAsString;
                    // The refresh token is recovered by decrypting info.Token with DPAPI for the
                    // current Windows user, so only that user can decrypt it.
                    var decryptedToken = ProtectedData.Unprotect(info.Token, null, DataProtectionScope.CurrentUser);
                    var refreshToken = System.Text.Encoding.Default.GetString(decryptedToken);



                    var values = new Dictionary<string, string>
                    {
                        { "grant_type", "refresh_token" },
                        { "client_id", clientId },
                        { "refresh_token", refreshToken },
                        { "redirect_uri", redirect_uri }
                    };
                    // client_secret is added only when one is configured.
                    if (!string.IsNullOrEmpty(clientSecret))
                    {
                        values["client_secret"] = clientSecret;
                    }

                    CallTokenApi(values, out encryptedRefreshToken, out huduleAuthToken, out expiresOnTime);

                    return true;
                }
            }
            catch (AggregateException ex)
            {
                // Flatten unwraps nested AggregateExceptions produced by the blocking .Result
                // calls. A name-resolution failure wrapped in an HttpRequestException is rethrown
                // as OnNameResolutionFailureException. Every other failure is only logged.
                foreach (var innerException in ex.Flatten().InnerExceptions)
                {
                    if (innerException is HttpRequestException)
                    {
                        var webException = innerException.InnerException as WebException;
                        if (webException != null)
                        {
                            if (webException.Status == WebExceptionStatus.NameResolutionFailure)
                            {
                                throw new OnNameResolutionFailureException("Huddle refresh token code flow failed", webException);
                            }
                        }
                    }
                }
                AuthenticationLogger.Instance.Log("Huddle refresh token code flow failed", ex,
                    ReportLevelType.Error);
            }
            catch (Exception ex)
            {
                AuthenticationLogger.Instance.Log("Huddle refresh token code flow failed", ex,
                    ReportLevelType.Error);
            }

            return false;
        }

        /// <summary>
        /// Resets all outputs first. A non-success status therefore yields an empty token, a null
        /// expiry and a null refresh token without throwing, while network and JSON errors
        /// propagate to the caller.
        /// </summary>
        private void CallTokenApi(Dictionary<string, string> values, out byte[] encryptedRefreshToken, out string huduleAuthToken, out DateTime? expiresOnTime)
        {
            AuthenticationLogger.Instance.Log("Huddle refreshing token", string.Empty, ReportLevelType.Info);

            encryptedRefreshToken = null;
            huduleAuthToken = string.Empty;
            expiresOnTime = null;

            using (var client = new HttpClient())
            {
                // This sets the process-wide ServicePointManager protocol to TLS 1.2 only, which
                // affects every later connection made through ServicePointManager, not just this
                // client.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; // TLS 1.2

                var content = new FormUrlEncodedContent(values);

                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                var url = string.Format("{0}/token", apiUrl);

                // Blocking on .Result wraps failures in AggregateException, which is the case
                // RefreshTokenCodeFlow inspects.
                var response = client.PostAsync(url, content).Result;


                if (response.IsSuccessStatusCode)
                {
                    AuthenticationLogger.Instance.Log("Refreshed Huddle token", string.Empty, ReportLevelType.Info);

                    var jsonString = response.Content.ReadAsStringAsync().Result;
                    var json = JObject.Parse(jsonString);

                    var accessToken = json["access_token"].ToString();
                    var refreshToken = json["refresh_token"].ToString();
                    // For example, expires_in "3600" becomes 3840 seconds, so expiresOnTime is the
                    // current UTC time plus 64 minutes. A missing field throws on the null JToken.
                    var expiresIn = Convert.ToInt32(json["expires_in"].ToString());
                    // Adding extra 4 mins to the expiry
                    expiresIn += 240;
                    AuthenticationLogger.Instance.Log("Adding additional 4 minutes to expiry", string.Empty, ReportLevelType.Info);

                    expiresOnTime = DateTime.UtcNow.AddSeconds(expiresIn);

                    // The new refresh token is ASCII-encoded and protected with DPAPI for the
                    // current user. That byte array is what GetAuthToken returns as token.
                    var refreshTokenAsBytes = Encoding.ASCII.GetBytes(refreshToken);
                    encryptedRefreshToken = ProtectedData.Protect(refreshTokenAsBytes, null, DataProtectionScope.CurrentUser);

                    huduleAuthToken = accessToken;
                }
            }
        }
        #endregion

    }
}
