using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Common.Registry;
using Newtonsoft.Json.Linq;

namespace ValvaRo.Authentication.Credential
{
    /// <summary>
    /// Password sign-in to Qeep ({QeepUrl}/token). The user name and password live in the Windows
    /// credential store and are saved again after each successful token request.
    /// </summary>
    public class QeepCredentialManager : CredentialManagerBase
    {
        public QeepCredentialManager()
            : base("qeep")
        {
        }

        public override ICredentials FetchCredentials(WindowsCredentialManager.CREDENTIAL credentialSource)
        {
            return new NetworkCredential(credentialSource.UserName, PtrToSecureString(credentialSource.CredentialBlob));
        }

        public override ICredentials FetchCredentials(string credentialFilter)
        {
            var credentialSource = credentialFilter != null ? WindowsCredentialManager.GetExistingUserCredentialsByFilter(credentialFilter) : null;
            return credentialSource.HasValue ? FetchCredentials(credentialSource.Value) : null;
        }

        public override WindowsCredentialManager.CREDENTIAL GenerateCredentials(string credentialFilterDetails, int attemptCount, string displayMessage)
        {
            return WindowsCredentialManager.PromptForUserCredentials(Protocol, credentialFilterDetails, attemptCount, displayMessage);
        }

        public override object GetAuthToken(string resourceIdentifier, ICredentials credentials, out DateTime? expiresOn, out byte[] token)
        {
            token = null;
            expiresOn = null;

            var networkCredentials = credentials as NetworkCredential;
            var formContent = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "username", networkCredentials.UserName },
                { "password", networkCredentials.Password },
                { "grant_type", "password" }
            });
            using (var client = new HttpClient())
            {
                var response = client.PostAsync($"{UserSettings.QeepUrl}/token", formContent).Result;
                // Rejected credentials throw here, before they are saved.
                response.EnsureSuccessStatusCode();
                var json = JObject.Parse(response.Content.ReadAsStringAsync().Result);
                if (int.TryParse(json["expires_in"]?.ToString(), out int expiresIn))
                {
                    expiresOn = DateTime.UtcNow.AddSeconds(expiresIn);
                }

                WindowsCredentialManager.SaveICredentials(resourceIdentifier, credentials);
                return json["access_token"].ToString();
            }
        }
    }
}
