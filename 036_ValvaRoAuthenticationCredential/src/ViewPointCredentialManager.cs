/*
 * Handles username and password credentials kept in the Windows credential manager and exchanges
 * them for a token. GetAuthToken posts a JSON body to an STS endpoint and reads IssueResult.Token
 * from the reply. The credentials are saved under resourceIdentifier only after a token comes
 * back.
 */
using System;
using System.Net;
using Newtonsoft.Json;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Security;
using System.ServiceModel;
using FourProjectsAPI.STSService;
using ValvaRo.Authentication.Credential;

namespace ValvaRo.Authentication.Credential
{
	public class ViewPointCredentialManager : CredentialManagerBase
	{
		private string SecretKey { get { return "YOUR_VIEWPOINT_SECRET_KEY"; } }
		private string AppID { get { return "00000000-0000-0000-0000-000000000000"; } }

		public ViewPointCredentialManager() : base("viewpoint") { }

		public override ICredentials FetchCredentials(WindowsCredentialManager.CREDENTIAL credentialSource)
		{
			// PtrToSecureString converts the stored credential blob into a SecureString for the
			// NetworkCredential.
			SecureString password = PtrToSecureString(credentialSource.CredentialBlob);

			return new NetworkCredential(credentialSource.UserName, password);
		}

		public override ICredentials FetchCredentials(string credentialFilter)
		{
			ICredentials networkCredentials = null;
			// A null filter, like a filter with no match, yields null without a prompt.
			if (credentialFilter != null)
			{
				var credential = WindowsCredentialManager.GetExistingUserCredentialsByFilter(credentialFilter);
				if (credential == null)
				{
					return null;
				}

				// The stored credential is a nullable struct; null was handled above, so this
				// unwraps the value.
				var credentialSource = credential.GetValueOrDefault();

				SecureString password = PtrToSecureString(credentialSource.CredentialBlob);

				networkCredentials = new NetworkCredential(credentialSource.UserName, password);
			}
			return networkCredentials;
		}

		public override WindowsCredentialManager.CREDENTIAL GenerateCredentials(string credentialFilterDetails, int attemptCount, string displayMessage)
		{
			return WindowsCredentialManager.PromptForUserCredentials(Protocol, credentialFilterDetails, attemptCount, displayMessage);
		}

		public override object GetAuthToken(string resourceIdentifier, ICredentials credentials, out DateTime? expiresOn, out byte[] token)
		{
			expiresOn = null;
			token = null;

			string authToken = string.Empty;
			try
			{
				// The credentials must be a NetworkCredential, because UserName and the plain
				// Password are read from it below.
				var networkCredential = credentials as NetworkCredential;
				using (var httpClient = new System.Net.Http.HttpClient())
				{
					HttpContent content = new StringContent(
						JsonConvert.SerializeObject(new
						{
							Email = networkCredential.UserName,
							Password = networkCredential.Password,
							SecretKey = SecretKey,
							AppID = new Guid(AppID)
						}),
						Encoding.UTF8, "application/json");

					// Blocking on Result means network errors surface as AggregateException, which
					// the FaultException handler below does not catch.
					var response = httpClient.PostAsync("https://apiv2.4projects.com/STS", content).Result;
					string responseString;
					if (response.IsSuccessStatusCode)
					{
						responseString = response.Content.ReadAsStringAsync().Result;
						var r = JObject.Parse(responseString);
						// A missing IssueResult or Token gives null, while a non-success status
						// leaves the empty string; the save step below skips both.
						authToken = r["IssueResult"]?["Token"]?.ToString();
					}
				}
				// The credentials are saved only when a token came back.
				if (!string.IsNullOrEmpty(authToken))
				{
					WindowsCredentialManager.SaveICredentials(resourceIdentifier, credentials);
				}
				return authToken;
			}
			catch (FaultException<FaultInfo> ex)
			{
				// Fault number 4012 becomes a plain Exception, and any other fault is rethrown
				// unchanged.
				if (ex.Detail.Number == 4012)
				{
					throw new Exception(authToken);
				}
				else
				{
					throw;
				}
			}

		}
	}
}
