/*
 * Obtains a Synergy access token through a stored refresh token or an interactive web login; it
 * does not use Windows stored credentials. GetAuthToken runs LaunchSynergyAuthUI on a dedicated
 * STA thread through StartSTATask and blocks until the whole flow ends. LaunchSynergyAuthUI first
 * tries a refresh with the token JSON kept in AuthenticationInfoStore. If that gives nothing, it
 * opens SynergyAuthenticationWindow and exchanges the returned code at GetAccessToken. Both paths
 * return an anonymous object that GetAuthToken reads dynamically, so its three property names must
 * stay in step with that code.
 */
using Common.Registry;
using ValvaRo.AuthenticationUI;
using Newtonsoft.Json.Linq;
using Pellenex.Diagnostics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace ValvaRo.Authentication.Credential
{
	public class SynergyCredentialManager : CredentialManagerBase
	{
		/// <summary>
		/// These form values go into both the refresh and the code-exchange requests; the grant
		/// type stays "authorization_code" even for the refresh call.
		/// </summary>
		static readonly string applicationkey = "YOUR_SYNERGY_APPLICATION_KEY";
		static readonly string applicationsecret = "YOUR_SYNERGY_APPLICATION_SECRET";
		static readonly string granttype = "authorization_code";

		/// <summary>
		/// Read once when the type is initialised, so a later change to the setting is not seen by
		/// either URL.
		/// </summary>
		static readonly string apiUrl = UserSettings.SynergyAPIBaseUrl;
		static readonly string refreshTokenApiUrl = $"{apiUrl}/api/v2/Oauth2/RefreshAccessToken";

		public SynergyCredentialManager() : base("synergy")
		{ }

		/// <summary>
		/// Not applicable for this authentication protocol, returns the default credentials associated with the application running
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

		/// <summary>
		/// Synergy requirment to pass tokens using web methods
		/// Authentication with Synergy means lauching their standard web login screen, returning tokens stored 
		/// outside of credential manager, referenced at runtime
		/// </summary>
		/// <param name="resourceIdentifier">Not Implemented</param>
		/// <param name="credentials">Not Implemented</param>
		public override object GetAuthToken(string resourceIdentifier, ICredentials credentials, out DateTime? expiresOn, out byte[] token)
		{
			expiresOn = null;
			token = null;

			// The async lambda makes StartSTATask yield a nested task: the outer one completes
			// when the lambda hands back its task, the inner one when the whole login flow has
			// finished.
			Task<Task<object>> task = StartSTATask(async () =>
			{
				return await LaunchSynergyAuthUI();				
			});

			try
			{
				// Blocks the caller on both tasks; any failure arrives as an AggregateException,
				// handled below.
				dynamic result = task.Result.Result;
				// A refresh that succeeded reports AuthenticationCompleted as true; otherwise the
				// value comes from the window, and false is treated as the user cancelling.
				if(result.AuthenticationCompleted == false)
				{
					throw new OnDialogCancelException();
				}
				if(string.IsNullOrEmpty(result.SynergyAuthToken))
				{
					throw new Exception("Unable to retrieve token for Synergy");
				}
				// The returned token is the whole JSON response body, not only the access token
				// field.
				expiresOn = result.ExpiresOn;
				return result.SynergyAuthToken;
			}
			catch (Exception ex)
			{
				// Flatten unwraps the nested aggregates from the two tasks, so a name-resolution
				// failure is rethrown by its own type; any other error is rethrown as the original
				// aggregate.
				if(ex is AggregateException)
				{
					foreach (Exception innerException in (ex as AggregateException).Flatten().InnerExceptions)
					{
						if(innerException is OnNameResolutionFailureException)
						{
							throw innerException;
						}
					}
				}
				throw;
			}
		}

		/// <summary>
		/// Run a function in an STA thread.
		/// Needed as the UI window uses WPF and needs an STA thread
		/// </summary>
		/// <returns>A task wrapping the function call.</returns>
		public Task<T> StartSTATask<T>(Func<T> func)
		{
			// The completion source carries func's result or exception back from the new thread.
			// Here func returns a Task, so only exceptions thrown before its first await are
			// stored through SetException.
			var tcs = new TaskCompletionSource<T>();
			var thread = new Thread(() =>
			{
				try
				{
					tcs.SetResult(func());
				}
				catch (Exception e)
				{
					tcs.SetException(e);
				}
			});
			// The apartment state must be set before Start, or the thread runs as MTA.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			return tcs.Task;
		}

		/// <summary>
		/// Launch Synergy authentication UI
		/// </summary>
		private async Task<object> LaunchSynergyAuthUI()
		{
			string synergyAuthToken = string.Empty;
			DateTime? expiresOn = null;
			var authenticationCompleted = false;
			// The store is disposed before the window opens, so the window path gets no access to
			// it.
			using (IAuthenticationInfoStore authenticationInfoStore = new AuthenticationInfoStore())
			{
				try
				{
					var authInfo = authenticationInfoStore.GetAuthenticationInfo("Synergy", "synergy");
					// With no stored token, the refresh is skipped and control goes straight to
					// the window.
					if (authInfo.AuthenticationTokenAsString != null)
					{
						JObject authTokenObject = JObject.Parse(authInfo.AuthenticationTokenAsString);
						var accessToken = authTokenObject["accessToken"].ToString();
						var refreshToken = authTokenObject["refreshToken"].ToString();
						string expires = authTokenObject["expires"].ToString();// 25/08/2021 3:34:54 PM

						// The refresh path uses blocking GetResult calls rather than await. That
						// keeps execution on the STA thread until the window is created; an
						// earlier await could resume on a thread-pool thread.
						using (HttpClient client = new HttpClient())
						{
							// This sets a process-wide setting, so it affects every
							// ServicePointManager connection in the process, not only this client.
							ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
							var formContent = new FormUrlEncodedContent(new Dictionary<string, string>
							{
								{ "applicationKey", applicationkey },
								{ "ApplicationSecret", applicationsecret },
								{ "refreshToken", refreshToken },
								{ "grant_type", granttype},
							});
							var response = client.PostAsync(refreshTokenApiUrl, formContent).GetAwaiter().GetResult();
							// A non-success status falls through to the interactive window without
							// logging.
							if (response.IsSuccessStatusCode)
							{
								var contentStream = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

								JObject authObject = JObject.Parse(contentStream);
								var aToken = authObject["accessToken"].ToString();
								var rToken = authObject["refreshToken"].ToString();
								string expiresOnString = authObject["expires"].ToString();// 25/08/2021 3:34:54 PM
								var jsonAuthInfo = contentStream;
								synergyAuthToken = jsonAuthInfo;
								// The day must be written as d (one or two digits), the month as
								// two digits, and the hour as h with an AM/PM marker. A month
								// written as "8" throws FormatException, which the catch below
								// logs before the window is shown. AssumeUniversal followed by
								// ToUniversalTime keeps the value in UTC.
								expiresOn = DateTime.ParseExact(expiresOnString, "d'/'MM'/'yyyy h':'mm':'ss tt", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();
								authenticationCompleted = true;
								return new { SynergyAuthToken = synergyAuthToken, ExpiresOn = expiresOn, AuthenticationCompleted = authenticationCompleted };
							}
						}
					}
				}
				catch(Exception ex)
				{
					// Only the direct inner exception is checked for NameResolutionFailure. That
					// case propagates to GetAuthToken; every other refresh error is logged and the
					// interactive login is used instead.
					var wex = ex.InnerException as WebException;
					if (wex != null && wex.Status == WebExceptionStatus.NameResolutionFailure)
					{
						throw new OnNameResolutionFailureException("Synergy error attempting to refresh token", wex);
					}
					AuthenticationLogger.Instance.Log("Synergy error attempting to refresh token. Ignoring.", ex);
				}
			}

			var syn = new SynergyAuthenticationWindow();
			syn.Activate();
			syn.ShowBrowser();
			// AuthenticationCompleted and TokenRequestCode are read right after ShowBrowser
			// returns.
			authenticationCompleted = syn.AuthenticationCompleted;

			var tokenRequestCode = syn.TokenRequestCode;
			// Without a code the method returns an empty token, and GetAuthToken then throws
			// either the cancel exception or the retrieval exception.
			if (string.IsNullOrEmpty(tokenRequestCode) == false)
			{
				using (HttpClient client = new HttpClient())
				{
					ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
					var formContent = new FormUrlEncodedContent(new Dictionary<string, string>
						{
							{ "applicationKey", applicationkey },
							{ "ApplicationSecret", applicationsecret },
							{ "code", tokenRequestCode },
							{ "grant_type", granttype},
						}); ;

					var apiUrlRequest = $"{apiUrl}/api/v2/Oauth2/GetAccessToken";

					// Exceptions from this await are not caught in this method; they fault the
					// inner task that GetAuthToken waits on.
					var response = await client.PostAsync(apiUrlRequest, formContent);
					// On a failed status the token stays empty while AuthenticationCompleted keeps
					// the window's value, so GetAuthToken throws "Unable to retrieve token".
					if (response.IsSuccessStatusCode)
					{
						var contentStream = await response.Content.ReadAsStringAsync();
						JObject authObject = JObject.Parse(contentStream);
						var accessToken = authObject["accessToken"].ToString();
						var refreshToken = authObject["refreshToken"].ToString();
						string expiresOnString = authObject["expires"].ToString();// 25/08/2021 3:34:54 PM
						var jsonAuthInfo = contentStream;
						synergyAuthToken = jsonAuthInfo;
						expiresOn = DateTime.ParseExact(expiresOnString, "d'/'MM'/'yyyy h':'mm':'ss tt", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();
					}
					return new { SynergyAuthToken = synergyAuthToken, ExpiresOn = expiresOn, AuthenticationCompleted = authenticationCompleted };
				}
			}
			return new { SynergyAuthToken = synergyAuthToken, ExpiresOn = expiresOn, AuthenticationCompleted = authenticationCompleted };
		}
	}

}
