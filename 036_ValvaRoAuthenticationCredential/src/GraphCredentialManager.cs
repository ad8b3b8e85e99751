using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Common.Registry;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pellenex.Diagnostics;

namespace ValvaRo.Authentication.Credential
{
	public class GraphCredentialManager : GraphCredentialManagerBase, INowModeGraphCredentialReader, INowModeGraphCredentialSeeder
	{
		private static readonly string protocol = "graph";

		/// <summary>
		/// Initialises Graph credential manager, defining Client ID, Redirect URI and Scopes
		/// </summary>
		public GraphCredentialManager() : base(protocol)
		{
			// Load client id or default
			string id = UserSettings.GraphCredentialManagerClientId;
			// A blank setting falls back to a fixed client id.
			if (string.IsNullOrWhiteSpace(id))
				id = "00000000-0000-0000-0000-000000000000";

			// Configure scopes
			List<string> scopes = new List<string>
			{
				"Files.ReadWrite.All",	// MS Graph Api scopes to read/write all files from all sites
				"Sites.ReadWrite.All",	// MS Graph Api scopes to read/write all document libraries
				"Mail.ReadWrite",		// MS Graph Api scopes for mail
				"User.Read",            // MS Graph Api scopes for signed-in users
				"MailboxSettings.ReadWrite",    // MS Graph Api scopes for mailbox settings, this is required to read and write automatic reply settings
			};

			// Check for shared mailbox migration setting
			if (UserSettings.EnableSharedMailboxMigration)
				scopes.Add("Mail.Read.Shared");

			// Set properties
			clientId = id;
			this.scopes = scopes.ToArray();
			title = "Graph Authentication";
		}

		/// <summary>
		/// Bootstraps a Graph API credential in Now Mode if none exist.
		/// This opens an interactive MSAL popup to sign in and discover the tenant hostname.
		/// </summary>
		internal bool BootstrapNowModeCredential(IAuthenticationInfoStore authenticationInfoStore)
		{
			try
			{
				// A configured tenant site means discovery is not needed, so no sign-in dialog is
				// shown.
				if (!string.IsNullOrEmpty(UserSettings.TenantSiteForSharePointBrowser))
					return false;

				var existingGraphAuth = authenticationInfoStore.GetAuthenticationInfoList("graph");
				// Only an existing row whose source name looks like a SharePoint host stops the
				// bootstrap; graph rows keyed by anything else do not count, so a second sign-in
				// can still happen alongside them.
				if (existingGraphAuth.Any(a => IsSharePointHostname(a.CredentialSourceName)))
					return false;

				AuthenticationLogger.Instance.Log("NowMode bootstrap", "No graph auth rows found, initiating tenant discovery", ReportLevelType.Info);

				byte[] msalCacheData = null;

				var pca = PublicClientApplicationBuilder.Create(ClientId)
					.WithAuthority(authority, true)
					.WithRedirectUri(RedirectUri)
					.Build();

				// MSAL only hands the serialized cache out through this callback, so it is
				// captured here while the interactive call runs and stays null if no state change
				// was reported; the row then stores a null Token.
				pca.UserTokenCache.SetAfterAccess((args) =>
				{
					if (args.HasStateChanged)
						msalCacheData = args.TokenCache.SerializeMsalV3();
				});

				// The interactive call is blocked on synchronously because this method returns a
				// plain bool; a cancelled dialog surfaces as an exception that may be wrapped,
				// which is why the first catch filter walks inner exceptions.
				var authResult = pca.AcquireTokenInteractive(Scopes)
					.WithCustomWebUi(new GraphCredentialWebUI("", Title))
					.ExecuteAsync().GetAwaiter().GetResult();

				if (authResult == null || string.IsNullOrEmpty(authResult.AccessToken))
				{
					AuthenticationLogger.Instance.Log("NowMode bootstrap", "Token acquisition returned null", ReportLevelType.Warning);
					return false;
				}

				// Discover site hostname, then fall back to UPN if Graph is inaccessible
				string hostname = DiscoverHostname(authResult);

				if (string.IsNullOrEmpty(hostname))
				{
					AuthenticationLogger.Instance.Log("NowMode bootstrap", "Failed to discover tenant hostname", ReportLevelType.Warning);
					return false;
				}

				AuthenticationLogger.Instance.Log("NowMode bootstrap", $"Discovered tenant hostname: {hostname}", ReportLevelType.Info);

				// Encrypt access token and MSAL cache
				byte[] accessTokenData = Encoding.ASCII.GetBytes(authResult.AccessToken);
				// Both the access token and the cache are encrypted with the current user's DPAPI
				// scope, so only the same Windows user can read them back.
				byte[] encryptedAccessToken = ProtectedData.Protect(accessTokenData, null, DataProtectionScope.CurrentUser);

				// Create and store the AuthenticationInfo row
				var authInfo = new AuthenticationInfo
				{
					Protocol = "graph",
					CredentialSourceName = hostname,
					AuthenticationToken = encryptedAccessToken,
					ExpiresOn = authResult.ExpiresOn.UtcDateTime,
					Status = AuthenticationInfoStatus.Available,
					Token = msalCacheData != null ? ProtectedData.Protect(msalCacheData, null, DataProtectionScope.CurrentUser) : null
				};
				authenticationInfoStore.CreateAuthenticationInfo(authInfo);

				// Persist the tenant short name
				int firstDot = hostname.IndexOf('.');
				// Keeps the label before the first dot, so "contoso.sharepoint.com" gives
				// "contoso"; with no dot, or a leading dot, the whole hostname is kept.
				string tenantShortName = firstDot > 0 ? hostname.Substring(0, firstDot) : hostname;
				// The short name is written to the config setting and then mirrored into the user
				// registry; the credential row is already stored before either write, so a failure
				// here still leaves the row and returns false.
				UserSettings.WriteConfigSetting("NowModeTenant", tenantShortName);
				var mirrorWriter = RegistryData.CreateUserWriter(@"Software\brineLix\ValvaRo\EmailSettingsCfg Mirror");
				mirrorWriter.Write("NowModeTenant", tenantShortName);

				AuthenticationLogger.Instance.Log("NowMode bootstrap", $"Successfully bootstrapped graph credential for tenant: {tenantShortName}", ReportLevelType.Info);
				return true;
			}
			catch (Exception ex) when (ContainsDialogCancelException(ex))
			{
				// User cancelled the sign-in dialog
				AuthenticationLogger.Instance.Log("NowMode bootstrap", "User cancelled sign-in dialog", ReportLevelType.Info);
			}
			catch (Exception ex)
			{
				AuthenticationLogger.Instance.Log("NowMode bootstrap failed", ex, ReportLevelType.Warning);
			}

			return false;
		}

		/// <summary>
		/// Discover the SharePoint hostname.
		/// Primary: the site collection hostname from Graph.
		/// Fallback: derive from UPN (user@contoso.com → contoso.sharepoint.com).
		/// </summary>
		private static string DiscoverHostname(AuthenticationResult authResult)
		{
			try
			{
				var hostname = GetSitesCollectionHostName(authResult.AccessToken);
				if (!string.IsNullOrEmpty(hostname))
					return hostname;
			}
			catch (Exception ex)
			{
				// A Graph failure is logged at Info and not rethrown, so the UPN fallback always
				// gets a chance.
				AuthenticationLogger.Instance.Log("NowMode bootstrap", $"Graph /sites/root failed, falling back to UPN: {ex.Message}", ReportLevelType.Info);
			}

			// Fallback: derive from UPN
			string username = authResult.Account?.Username;
			if (!string.IsNullOrEmpty(username))
			{
				AuthenticationLogger.Instance.Log("NowMode bootstrap", "Attempting fallback method using username", ReportLevelType.Info);
				int atIndex = username.IndexOf('@');
				// Requires at least one character after the '@'; "user@" and names without '@'
				// fall through to null.
				if (atIndex >= 0 && atIndex < username.Length - 1)
				{
					string domain = username.Substring(atIndex + 1);
					int dot = domain.IndexOf('.');
					string tenantName = dot > 0 ? domain.Substring(0, dot) : domain;
					return tenantName + ".sharepoint.com";
				}
			}

			return null;
		}

		private static bool IsSharePointHostname(string hostname)
		{
			if (string.IsNullOrEmpty(hostname))
				return false;

			// Matches anywhere in the name, case-insensitively, covering the commercial and
			// national cloud suffixes.
			return hostname.IndexOf("sharepoint.com", StringComparison.OrdinalIgnoreCase) >= 0
				|| hostname.IndexOf("sharepoint.us", StringComparison.OrdinalIgnoreCase) >= 0
				|| hostname.IndexOf("sharepoint.de", StringComparison.OrdinalIgnoreCase) >= 0
				|| hostname.IndexOf("sharepoint.cn", StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>
		/// Walks the exception graph (including AggregateException) looking for an
		/// OnDialogCancelException.
		/// </summary>
		private static bool ContainsDialogCancelException(Exception ex)
		{
			if (ex is OnDialogCancelException)
				return true;

			// Any inner exception of an aggregate counts, not only the first.
			if (ex is AggregateException aggregate)
				return aggregate.InnerExceptions.Any(inner => ContainsDialogCancelException(inner));

			// Non-aggregate exceptions are followed down their single inner chain.
			if (ex.InnerException != null)
				return ContainsDialogCancelException(ex.InnerException);

			return false;
		}

		/// <summary>
		/// Acquires the ID token for the resource and filters it through <see cref="NowModeIdToken.IsUsable"/>.
		/// </summary>
		string INowModeGraphCredentialReader.AcquireIdToken(string resourceIdentifier)
		{
			var result = AcquireIdToken(resourceIdentifier);
			// The interface path always passes the resource, so a dropped token is logged with its
			// resource name.
			return FilterUsableIdToken(result, resourceIdentifier);
		}

		/// <summary>
		/// Returns <paramref name="idTokenJwt"/> when it is present and has a valid expiry
		/// at least <see cref="GraphCredentialManagerBase.ExpiryHaste"/> in the future;
		/// otherwise returns <c>null</c> so callers treat the credential as unavailable.
		/// </summary>
		internal string FilterUsableIdToken(string idTokenJwt)
		{
			if (NowModeIdToken.IsUsable(idTokenJwt, ExpiryHaste, DateTime.UtcNow))
				return idTokenJwt;

			LogDroppedIdToken(idTokenJwt, null);
			return null;
		}

		/// <summary>
		/// As <see cref="FilterUsableIdToken(string)"/>, but when the token is dropped the log entry
		/// names the resource it was acquired for, so concurrent connectors do not look alike.
		/// </summary>
		internal string FilterUsableIdToken(string idTokenJwt, string resourceIdentifier)
		{
			// A null resource takes the plain overload so the log entry carries no resource
			// suffix.
			if (resourceIdentifier == null)
				return FilterUsableIdToken(idTokenJwt);

			if (NowModeIdToken.IsUsable(idTokenJwt, ExpiryHaste, DateTime.UtcNow))
				return idTokenJwt;

			LogDroppedIdToken(idTokenJwt, resourceIdentifier);
			return null;
		}

		/// <summary>Records a dropped ID token against its resource (when known) and its expiry instant.</summary>
		private static void LogDroppedIdToken(string idTokenJwt, string resourceIdentifier)
		{
			DateTime expires;
			try
			{
				// An unparseable token must not stop the drop from being logged; its expiry is
				// then shown as the default DateTime.
				expires = new JsonWebToken(idTokenJwt).ValidTo;
			}
			catch (Exception)
			{
				expires = default(DateTime);
			}

			string resource = resourceIdentifier == null ? string.Empty : $" for graph:{resourceIdentifier}";
			AuthenticationLogger.Instance.Log(
				$"[FilterUsableIdToken] Dropping a cached Now Mode ID token{resource}",
				$"Expired or expiring within ExpiryHaste (expiry={expires:O})",
				ReportLevelType.Info);
		}

		/// <summary>
		/// EnsureCredential orchestration. Resolves the Graph credential row for
		/// <paramref name="resourceIdentifier"/> to one of: Created, Repaired,
		/// AlreadyAvailable, AwaitingRefresh, NoTenant or Failed.
		/// </summary>
		public EnsureCredentialOutcome EnsureCredential(string resourceIdentifier)
		{
			try
			{
				// Store construction sits inside the try so its failure becomes a Failed outcome
				// rather than an exception.
				var context = new EnsureCredentialContext { Store = new AuthenticationInfoStore() };
				return EnsureCredential(resourceIdentifier, context);
			}
			catch (Exception ex)
			{
				return FailStoreOperation(ex, resourceIdentifier, "constructing the credential store");
			}
		}

		internal EnsureCredentialOutcome EnsureCredential(string resourceIdentifier, EnsureCredentialContext context)
		{
			// A blank resource has no tenant to key the row on, so nothing is read or created.
			if (string.IsNullOrWhiteSpace(resourceIdentifier))
				return EnsureCredentialOutcome.NoTenant;

			IAuthenticationInfo existing;
			try
			{
				// A failed read returns Failed without creating a row, so a store error is never
				// mistaken for an absent row.
				existing = context.Store.GetAuthenticationInfo(resourceIdentifier, "graph");
			}
			catch (Exception ex)
			{
				return FailStoreOperation(ex, resourceIdentifier, "reading the existing credential row");
			}

			// No row exists at all
			if (existing == null)
				return CreatePlaceholderRow(context, resourceIdentifier);

			// A row exists, so it is only AlreadyAvailable once the cache is readable
			// and carries a usable ID token.
			if (!TryReadStoredMsalCache(existing.Token, out string idTokenSecret))
			{
				// No cache on a row that is already Unavailable; leave it as it is.
				if (existing.Token == null && existing.Status == AuthenticationInfoStatus.Unavailable)
				{
					LogOutcome(resourceIdentifier, EnsureCredentialOutcome.AwaitingRefresh, "row already Unavailable with no cache");
					return EnsureCredentialOutcome.AwaitingRefresh;
				}

				return RepairUnreadableRow(context, existing, resourceIdentifier);
			}

			// The cache is readable but the row is still Unavailable.
			if (existing.Status == AuthenticationInfoStatus.Unavailable)
			{
				LogOutcome(resourceIdentifier, EnsureCredentialOutcome.AwaitingRefresh, "readable cache on an Unavailable row");
				return EnsureCredentialOutcome.AwaitingRefresh;
			}

			if (string.IsNullOrEmpty(idTokenSecret))
			{
				LogOutcome(resourceIdentifier, EnsureCredentialOutcome.AwaitingRefresh, "readable cache carries no ID token");
				return EnsureCredentialOutcome.AwaitingRefresh;
			}

			// A token about to lapse within ExpiryHaste is treated as not yet available.
			if (!NowModeIdToken.IsUsable(idTokenSecret, ExpiryHaste, DateTime.UtcNow))
			{
				LogOutcome(resourceIdentifier, EnsureCredentialOutcome.AwaitingRefresh, "cached ID token expired or within ExpiryHaste");
				return EnsureCredentialOutcome.AwaitingRefresh;
			}

			LogOutcome(resourceIdentifier, EnsureCredentialOutcome.AlreadyAvailable, "cached ID token usable");
			return EnsureCredentialOutcome.AlreadyAvailable;
		}

		private static void LogOutcome(string resourceIdentifier, EnsureCredentialOutcome outcome, string why)
		{
			AuthenticationLogger.Instance.Log($"[EnsureCredential] {outcome} for graph:{resourceIdentifier}", why, ReportLevelType.Info);
		}

		/// <summary>
		/// Creates a minimal placeholder row when no entry exists.
		/// Status starts at <see cref="AuthenticationInfoStatus.Unavailable"/>.
		/// </summary>
		private static EnsureCredentialOutcome CreatePlaceholderRow(EnsureCredentialContext context, string resourceIdentifier)
		{
			var info = new AuthenticationInfo
			{
				Protocol = "graph",
				CredentialSourceName = resourceIdentifier,
				Status = AuthenticationInfoStatus.Unavailable
			};

			try
			{
				context.Store.CreateAuthenticationInfo(info);
			}
			catch (Exception ex)
			{
				return FailStoreOperation(ex, resourceIdentifier, "creating the credential row");
			}

			LogOutcome(resourceIdentifier, EnsureCredentialOutcome.Created, "row absent");
			return EnsureCredentialOutcome.Created;
		}

		/// <summary>
		/// Clears an unreadable MSAL cache in place and returns the row to the
		/// Unavailable state used by CreatePlaceholderRow.
		/// </summary>
		private static EnsureCredentialOutcome RepairUnreadableRow(EnsureCredentialContext context, IAuthenticationInfo existing, string resourceIdentifier)
		{
			AuthenticationLogger.Instance.Log(
				$"[EnsureCredential] Clearing unreadable MSAL cache for graph:{resourceIdentifier}",
				DescribeUnreadableCacheFailure(existing.Token),
				ReportLevelType.Warning);

			// Only the cache and status are reset; Id, access token and expiry are carried over so
			// the update targets the same row.
			var repaired = new AuthenticationInfo
			{
				Id = existing.Id,
				Protocol = existing.Protocol,
				CredentialSourceName = existing.CredentialSourceName,
				Status = AuthenticationInfoStatus.Unavailable,
				AuthenticationToken = existing.AuthenticationToken,
				ExpiresOn = existing.ExpiresOn,
				Token = null
			};

			try
			{
				context.Store.UpdateAuthenticationInfo(repaired);
			}
			catch (Exception ex)
			{
				return FailStoreOperation(ex, resourceIdentifier, "clearing an unreadable credential cache");
			}

			LogOutcome(resourceIdentifier, EnsureCredentialOutcome.Repaired, "unreadable cache cleared");
			return EnsureCredentialOutcome.Repaired;
		}

		/// <summary>
		/// Names why a cache could not be read; used only on the repair path.
		/// </summary>
		private static string DescribeUnreadableCacheFailure(byte[] protectedMsalCache)
		{
			if (protectedMsalCache == null || protectedMsalCache.Length == 0)
				return "cache is empty";

			byte[] plain;
			try
			{
				plain = ProtectedData.Unprotect(protectedMsalCache, null, DataProtectionScope.CurrentUser);
			}
			catch (Exception)
			{
				return "decryption failed";
			}

			try
			{
				var root = JObject.Parse(Encoding.UTF8.GetString(plain));
				// Mirrors the account check in TryReadStoredMsalCache; "readable" is returned only
				// if the reader failed for some other reason.
				return root["Account"] is JObject account && account.Properties().Any()
					? "readable"
					: "parsing succeeded but no Account section was present";
			}
			catch (Exception)
			{
				return "parsing failed";
			}
		}

		/// <summary>
		/// Decrypts and parses the stored MSAL cache. Succeeds when the cache holds an
		/// account, and returns the first ID token secret found.
		/// </summary>
		private static bool TryReadStoredMsalCache(byte[] protectedMsalCache, out string idTokenSecret)
		{
			idTokenSecret = null;
			if (protectedMsalCache == null || protectedMsalCache.Length == 0)
				return false;

			try
			{
				byte[] plain = ProtectedData.Unprotect(protectedMsalCache, null, DataProtectionScope.CurrentUser);
				var root = JObject.Parse(Encoding.UTF8.GetString(plain));

				// An account section with no entries is treated the same as a missing one, making
				// the row unreadable.
				if (!(root["Account"] is JObject accountSection) || !accountSection.Properties().Any())
					return false;

				if (root["IdToken"] is JObject idTokenSection)
				{
					// Takes the first non-empty secret in property order; when several ID tokens
					// are cached, later ones are ignored.
					foreach (JProperty tokenProperty in idTokenSection.Properties())
					{
						string secret = tokenProperty.Value?["secret"]?.ToString();
						if (!string.IsNullOrEmpty(secret))
						{
							idTokenSecret = secret;
							break;
						}
					}
				}

				// A readable cache with no ID token still succeeds, leaving idTokenSecret null for
				// the caller to report AwaitingRefresh.
				return true;
			}
			catch (Exception)
			{
				// Decryption and JSON failures both report the cache as unreadable rather than
				// throwing.
				return false;
			}
		}

		/// <summary>
		/// Logs a store failure and reports it as a Failed outcome rather than letting
		/// the exception escape.
		/// </summary>
		private static EnsureCredentialOutcome FailStoreOperation(Exception ex, string resourceIdentifier, string what)
		{
			AuthenticationLogger.Instance.Log($"[EnsureCredential] Failed {what} for {protocol}:{resourceIdentifier}", ex, ReportLevelType.Warning);
			return EnsureCredentialOutcome.Failed;
		}
	}
}
