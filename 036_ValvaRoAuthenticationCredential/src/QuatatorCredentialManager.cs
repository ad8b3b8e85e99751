/*
 * Authenticates to the Quatator API with a username and password. Credentials come from the
 * Windows credential store, and when none are stored the user is prompted. The stored password
 * blob is read into a read-only SecureString. GetAuthToken posts a password grant to
 * "{QuatatorAPIUrl}/identity/api/connect/token" and returns the access token string. It sets the
 * expiry from expires_in when that value parses, and saves the credentials under the resource
 * identifier. Its token out parameter is always null.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using Common.Registry;

namespace ValvaRo.Authentication.Credential
{
    public class QuatatorCredentialManager : CredentialManagerBase
    {
        public QuatatorCredentialManager()
            : base("quatator")
        {
        }

        /// <summary>
        /// The credential blob is read as UTF-16 characters up to the first zero character, by
        /// PtrToSecureString in the base class.
        /// </summary>
        public override ICredentials FetchCredentials(WindowsCredentialManager.CREDENTIAL credentialSource)
        {
            var securePassword = PtrToSecureString(credentialSource.CredentialBlob);
            return new NetworkCredential(credentialSource.UserName, securePassword);
        }

        /// <summary>
        /// A null filter, or a filter with no stored entry, returns null rather than default
        /// credentials.
        /// </summary>
        public override ICredentials FetchCredentials(string credentialFilter)
        {
            ICredentials credentials = null;

            if (credentialFilter != null)
            {
                var credentialSource = WindowsCredentialManager.GetExistingUserCredentialsByFilter(credentialFilter);
                if (!credentialSource.HasValue)
                {
                    return null;
                }

                var credentialsSourceValue = credentialSource.Value;
                var securePassword = PtrToSecureString(credentialsSourceValue.CredentialBlob);
                credentials = new NetworkCredential(credentialsSourceValue.UserName, securePassword);
            }

            return credentials;
        }

        /// <summary>
        /// An existing stored entry is returned without prompting. Otherwise the prompt is labelled
        /// with Protocol, which the base constructor lower-cases to "quatator".
        /// </summary>
        public override WindowsCredentialManager.CREDENTIAL GenerateCredentials(string credentialFilterDetails, int attemptCount, string displayMessage)
        {
            var windowsCredentialManager = new WindowsCredentialManager();
            var credentialSource = WindowsCredentialManager.GetExistingUserCredentialsByFilter(credentialFilterDetails);

            // If the credentials are not present then prompt the user and store.
            if (!credentialSource.HasValue)
            {
                return
                    WindowsCredentialManager.PromptForUserCredentials(
                        Protocol,
                        credentialFilterDetails, attemptCount, 
                        displayMessage);
            }
            return credentialSource.Value;
        }

        public override object GetAuthToken(string resourceIdentifier, ICredentials credentials, out DateTime? expiresOn, out byte[] token)
        {
            token = null;
            expiresOn = null;

            // Get the access token.
            var networkCredentials = credentials as NetworkCredential;
            var accessToken = string.Empty;
            var apiUrl = UserSettings.QuatatorAPIUrl;

            var tokenUri = new Uri(string.Format("{0}/identity/api/connect/token", apiUrl));
            // NetworkCredential.Password gives back the plain-text password held in the
            // SecureString, so it can be form-encoded.
            var formContent = new FormUrlEncodedContent(new[] 
                {
                    new KeyValuePair<string, string>("username", networkCredentials.UserName),
                    new KeyValuePair<string, string>("password", networkCredentials.Password),
                    new KeyValuePair<string, string>("grant_type", "password"),
                    new KeyValuePair<string, string>("client_id", "UserClient"),
                    new KeyValuePair<string, string>("client_secret", "secret"),
                    new KeyValuePair<string, string>("scope", "api")
                });
            using (HttpClient client = new HttpClient())
            {

                HttpResponseMessage response = client.PostAsync(tokenUri, formContent).Result;
                // A non-2xx status throws HttpRequestException here, so on failure no token is
                // returned and no credentials are saved.
                response.EnsureSuccessStatusCode();
                var jsonString = response.Content.ReadAsStringAsync().Result;
                var json = JObject.Parse(jsonString);
                accessToken = json["access_token"].ToString();
                int expiresIn;
                // If expires_in is missing, the null-conditional yields null and TryParse fails,
                // so expiresOn stays null. For example, "3600" sets it to the current UTC time
                // plus one hour.
                if (int.TryParse(json["expires_in"]?.ToString(), out expiresIn))
                {
                    expiresOn = DateTime.UtcNow.AddSeconds(expiresIn);
                }

                // Cache the credentials - if they were not already cached.
                WindowsCredentialManager.SaveICredentials(resourceIdentifier, credentials);

                return accessToken;
            }
        }
        /// <summary>
        /// Copies the SecureString into unmanaged Unicode memory and builds a managed string from
        /// it. The finally block zeroes and frees the unmanaged copy, even if the conversion
        /// throws.
        /// </summary>
        private static String SecureStringToString(SecureString value)
        {
            var valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }
    }
}
