using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Common.Registry;
using Newtonsoft.Json.Linq;
using Pellenex.Diagnostics;
using ValvaRo.Authentication.UI;

namespace ValvaRo.Authentication.Credential
{
    /// <summary>
    /// Gets Procore tokens through the OAuth code flow of ProcoreAuthenticationWindow. The refresh
    /// token is kept DPAPI-protected in the row's Token, so later passes renew without a window.
    /// </summary>
    public class ProcoreCredentialManager : CredentialManagerBase
    {
        public ProcoreCredentialManager()
            : base("procore")
        {
        }

        /// <summary>
        /// Procore sign-in never uses stored user names and passwords.
        /// </summary>
        public override ICredentials FetchCredentials(string credentialFilter)
        {
            return CredentialCache.DefaultCredentials;
        }

        public override ICredentials FetchCredentials(WindowsCredentialManager.CREDENTIAL credentialSource)
        {
            throw new NotSupportedException();
        }

        public override WindowsCredentialManager.CREDENTIAL GenerateCredentials(string credentialFilterDetails, int attemptCount, string displayMessage)
        {
            throw new NotSupportedException();
        }

        public override object GetAuthToken(string resourceIdentifier, ICredentials credentials, out DateTime? expiresOn, out byte[] token)
        {
            var values = new Dictionary<string, string>
            {
                { "client_id", UserSettings.ProcoreClientID },
                { "client_secret", UserSettings.ProcoreKey },
                { "redirect_uri", "urn:ietf:wg:oauth:2.0:oob" }
            };

            string refreshToken = ReadRefreshToken(resourceIdentifier);
            if (refreshToken != null)
            {
                values["grant_type"] = "refresh_token";
                values["refresh_token"] = refreshToken;
                string refreshed = CallTokenApi(values, out expiresOn, out token);
                if (!string.IsNullOrEmpty(refreshed))
                    return refreshed;
                values.Remove("refresh_token");
            }

            string code = StaWindowHost.Dispatcher.Invoke(() =>
            {
                var window = new ProcoreAuthenticationWindow();
                window.Activate();
                window.ShowBrowser();
                return window.AuthenticationCompleted ? window.TokenRequestCode : null;
            });
            if (code == null)
                throw new OnDialogCancelException();

            values["grant_type"] = "authorization_code";
            values["code"] = code;
            string accessToken = CallTokenApi(values, out expiresOn, out token);
            if (string.IsNullOrEmpty(accessToken))
                throw new Exception("Unable to retrieve token for Procore");
            return accessToken;
        }

        private string ReadRefreshToken(string resourceIdentifier)
        {
            try
            {
                using (IAuthenticationInfoStore store = new AuthenticationInfoStore())
                {
                    var info = store.GetAuthenticationInfo(resourceIdentifier, Protocol);
                    if (info?.Token != null)
                        return Encoding.ASCII.GetString(ProtectedData.Unprotect(info.Token, null, DataProtectionScope.CurrentUser));
                }
            }
            catch (Exception ex)
            {
                AuthenticationLogger.Instance.Log("Procore refresh token unreadable", ex, ReportLevelType.Warning);
            }
            return null;
        }

        /// <summary>
        /// Posts to {ProcoreAuthenticationUrl}/oauth/token; an unsuccessful answer gives an empty token.
        /// </summary>
        private static string CallTokenApi(Dictionary<string, string> values, out DateTime? expiresOn, out byte[] encryptedRefreshToken)
        {
            expiresOn = null;
            encryptedRefreshToken = null;
            using (var client = new HttpClient())
            {
                var response = client.PostAsync(UserSettings.ProcoreAuthenticationUrl + "/oauth/token", new FormUrlEncodedContent(values)).Result;
                if (!response.IsSuccessStatusCode)
                {
                    AuthenticationLogger.Instance.Log("Procore token request failed", response.StatusCode.ToString(), ReportLevelType.Warning);
                    return string.Empty;
                }

                var json = JObject.Parse(response.Content.ReadAsStringAsync().Result);
                expiresOn = DateTime.UtcNow.AddSeconds((int)json["expires_in"]);
                encryptedRefreshToken = ProtectedData.Protect(Encoding.ASCII.GetBytes(json["refresh_token"].ToString()), null, DataProtectionScope.CurrentUser);
                return json["access_token"].ToString();
            }
        }
    }
}
