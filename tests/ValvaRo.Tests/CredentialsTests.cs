using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Common.Registry;
using Microsoft.Win32;
using ValvaRo.Authentication;
using ValvaRo.Authentication.Credential;
using Xunit;

namespace ValvaRo.Tests
{
    /// <summary>
    /// Points mmAuthStore.db at a temporary folder (Mono takes LocalApplicationData from XDG_DATA_HOME)
    /// and creates it through the store, as the credential pass does on its first run.
    /// </summary>
    public sealed class AuthStoreFolder : IDisposable
    {
        private readonly string saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public AuthStoreFolder()
        {
            Folder = Path.Combine(Path.GetTempPath(), "auth-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
            new AuthenticationInfoStore(true).Dispose();
        }

        public string Folder { get; }

        private static byte[] Protect(string text) => ProtectedData.Protect(Encoding.ASCII.GetBytes(text), null, DataProtectionScope.CurrentUser);

        /// <summary>Writes the row a finished sign-in leaves through the product's store, or updates the row there is.</summary>
        public static IAuthenticationInfo SignIn(string source, string protocol, string accessToken, string cache = null, DateTime? expiresOn = null, AuthenticationInfoStatus status = AuthenticationInfoStatus.Available)
        {
            using (var authStore = new AuthenticationInfoStore())
            {
                var info = authStore.GetAuthenticationInfo(source, protocol) ?? new AuthenticationInfo { CredentialSourceName = source, Protocol = protocol };
                info.Status = status;
                info.AuthenticationToken = accessToken == null ? null : Protect(accessToken);
                info.Token = cache == null ? info.Token : Protect(cache);
                info.ExpiresOn = expiresOn;
                if (info.Id == 0)
                    authStore.CreateAuthenticationInfo(info);
                else
                    authStore.UpdateAuthenticationInfo(info);
                return authStore.GetAuthenticationInfo(source, protocol);
            }
        }

        private static string B64(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>An MSAL (v3) token cache as an interactive Graph sign-in of GraphCredentialManager leaves it.</summary>
        public static string MsalCache(string accessToken, DateTime expires)
        {
            long exp = new DateTimeOffset(expires).ToUnixTimeSeconds();
            const string client = "00000000-0000-0000-0000-000000000000";
            string idToken = B64("{\"alg\":\"none\"}") + "." + B64("{\"aud\":\"" + client + "\",\"iss\":\"https://login.microsoftonline.com/utid/v2.0\",\"tid\":\"utid\",\"oid\":\"uid\",\"preferred_username\":\"user@contoso.com\",\"exp\":" + exp + "}") + ".";
            string common = "\"home_account_id\":\"uid.utid\",\"environment\":\"login.microsoftonline.com\",\"realm\":\"utid\",\"client_id\":\"" + client + "\"";
            return "{\"Account\":{\"a\":{\"home_account_id\":\"uid.utid\",\"environment\":\"login.microsoftonline.com\",\"realm\":\"utid\",\"local_account_id\":\"uid\",\"username\":\"user@contoso.com\",\"authority_type\":\"MSSTS\"}}," +
                   "\"RefreshToken\":{\"r\":{\"home_account_id\":\"uid.utid\",\"environment\":\"login.microsoftonline.com\",\"client_id\":\"" + client + "\",\"credential_type\":\"RefreshToken\",\"secret\":\"rt\"}}," +
                   "\"IdToken\":{\"i\":{" + common + ",\"credential_type\":\"IdToken\",\"secret\":\"" + idToken + "\"}}," +
                   "\"AccessToken\":{\"t\":{" + common + ",\"credential_type\":\"AccessToken\",\"secret\":\"" + accessToken + "\",\"target\":\"Files.ReadWrite.All Sites.ReadWrite.All Mail.ReadWrite User.Read MailboxSettings.ReadWrite Mail.Read.Shared\"," +
                   "\"cached_at\":\"" + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + "\",\"expires_on\":\"" + exp + "\",\"extended_expires_on\":\"" + exp + "\"}}}";
        }

        public void Dispose()
        {
            AuthenticationLogger.ReleaseCurrentInstance();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    public class CredentialsTests : IClassFixture<AuthStoreFolder>
    {
        private readonly AuthStoreFolder store;

        public CredentialsTests(AuthStoreFolder store)
        {
            this.store = store;
        }

        private static string Unprotect(byte[] data) => Encoding.ASCII.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));

        [Fact]
        public void StoredTokenIsReadBackByTheProviderAndAMissingRowIsCreated()
        {
            AuthStoreFolder.SignIn("Qeep", "qeep", "qeep-token", null, DateTime.UtcNow.AddHours(1));

            IAuthenticationInfo stored = AuthenticationInfoProvider.Instance.GetAuthenticationInfo("Qeep", "qeep");
            IAuthenticationInfo missing = AuthenticationInfoProvider.Instance.GetAuthenticationInfo("Procore", "procore");
            // A OneDrive host's Graph row is made under the tenant's name, which is the name it is read back by.
            IAuthenticationInfo personal = AuthenticationInfoProvider.Instance.GetAuthenticationInfo("tailspin-my.sharepoint.com", "graph");

            Assert.Equal(AuthenticationInfoStatus.ValidAccessToken, stored.Status);
            Assert.Equal("qeep-token", stored.AuthenticationTokenAsString);
            Assert.Equal(AuthenticationInfoStatus.Unavailable, missing.Status);
            Assert.NotEqual(0, new AuthenticationInfoStore().GetAuthenticationInfo("procore", "PROCORE").Id);
            Assert.Equal(AuthenticationInfoStatus.Unavailable, personal.Status);
            Assert.Equal("tailspin.sharepoint.com", personal.CredentialSourceName);
        }

        [Fact]
        public void GraphManagerReturnsTheStoredAccessTokenWithoutAWindow()
        {
            DateTime expires = DateTime.UtcNow.AddHours(1);
            AuthStoreFolder.SignIn("contoso.sharepoint.com", "graph", "old", AuthStoreFolder.MsalCache("graph-access-token", expires), expires);

            object accessToken = new GraphCredentialManager().GetAuthToken("contoso.sharepoint.com", null, out DateTime? expiresOn, out byte[] cache);

            Assert.Equal("graph-access-token", accessToken);
            Assert.InRange(expiresOn.Value, expires.AddSeconds(-2), expires.AddSeconds(2));
            Assert.Contains("graph-access-token", Unprotect(cache));
        }

        [Fact]
        public void TheTenancyCheckAsksGraphAtItsSettingForTheRootSite()
        {
            using (var server = new SharePointServer())
            {
                string graph = server.Root.Replace("/sharepoint", "/graph/v1.0");
                using (var client = new WebClient())
                {
                    // Naming the tenant by its host makes its root site on the stand-in.
                    client.Headers["Authorization"] = "Bearer setup";
                    client.DownloadString(graph + "/sites/contoso.sharepoint.com:");
                }
                using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
                    mirror.SetValue("GraphBaseUrl", graph);
                try
                {
                    MethodInfo check = typeof(GraphCredentialManagerBase).GetMethod("IsValidHostNameForTenancy", BindingFlags.NonPublic | BindingFlags.Instance);

                    Assert.True((bool)check.Invoke(new GraphCredentialManager(), new object[] { "graph-token", "contoso.sharepoint.com" }));
                    Assert.False((bool)check.Invoke(new GraphCredentialManager(), new object[] { "graph-token", "fabrikam.sharepoint.com" }));
                }
                finally
                {
                    using (var mirror = Registry.CurrentUser.CreateSubKey(MirroredSettings.MirrorPath))
                        mirror.DeleteValue("GraphBaseUrl", false);
                }
            }
        }

        [Fact]
        public void ExpiredAndUndatedSynergyTokensAreResetToUnavailable()
        {
            AuthStoreFolder.SignIn("vp-expired", "viewpoint", "vp-token", null, DateTime.UtcNow.AddMinutes(-1));
            AuthStoreFolder.SignIn("Synergy", "synergy", "{}", null, null);

            IAuthenticationInfo expired = AuthenticationInfoProvider.Instance.GetAuthenticationInfo("vp-expired", "viewpoint");
            IAuthenticationInfo undated = AuthenticationInfoProvider.Instance.GetAuthenticationInfo("Synergy", "synergy");

            Assert.Equal(AuthenticationInfoStatus.Unavailable, expired.Status);
            Assert.Equal("vp-token", expired.AuthenticationTokenAsString);
            Assert.Equal(AuthenticationInfoStatus.Unavailable, undated.Status);
        }

        [Fact]
        public void TokensAreRefreshedWhenInvalidatedOrWithinFiveMinutesOfExpiry()
        {
            var manager = new ViewPointCredentialManager();
            Func<AuthenticationInfoStatus, DateTime?, bool> refresh = (status, expiresOn) =>
                manager.ShouldRefreshToken(new AuthenticationInfo { Status = status, ExpiresOn = expiresOn });

            Assert.True(refresh(AuthenticationInfoStatus.Unavailable, null));
            Assert.True(refresh(AuthenticationInfoStatus.Available, DateTime.UtcNow.AddMinutes(4)));
            Assert.False(refresh(AuthenticationInfoStatus.Available, DateTime.UtcNow.AddMinutes(6)));
            Assert.False(refresh(AuthenticationInfoStatus.Available, null));
        }

        [Fact]
        public void PersonalAndAdminSharePointSitesShareTheTenantRow()
        {
            using (var authStore = new AuthenticationInfoStore())
            {
                authStore.CreateAuthenticationInfo(new AuthenticationInfo { CredentialSourceName = "fabrikam-my.sharepoint.com", Protocol = "SharePoint", Status = AuthenticationInfoStatus.Available });

                Assert.Equal("fabrikam.sharepoint.com", authStore.GetAuthenticationInfo("fabrikam-admin.sharepoint.com", "sharepoint").CredentialSourceName);
            }
        }

        [Fact]
        public void EnsureCredentialCreatesRepairsAndReadsTheCachedIdToken()
        {
            var manager = new GraphCredentialManager();
            AuthStoreFolder.SignIn("broken.sharepoint.com", "graph", "x", "not a cache", DateTime.UtcNow.AddHours(1));
            AuthStoreFolder.SignIn("fresh.sharepoint.com", "graph", "x", AuthStoreFolder.MsalCache("x", DateTime.UtcNow.AddHours(1)), DateTime.UtcNow.AddHours(1));

            Assert.Equal(EnsureCredentialOutcome.Created, manager.EnsureCredential("new.sharepoint.com"));
            Assert.Equal(EnsureCredentialOutcome.AwaitingRefresh, manager.EnsureCredential("new.sharepoint.com"));
            Assert.Equal(EnsureCredentialOutcome.Repaired, manager.EnsureCredential("broken.sharepoint.com"));
            Assert.Null(new AuthenticationInfoStore().GetAuthenticationInfo("broken.sharepoint.com", "graph").Token);
            Assert.Equal(EnsureCredentialOutcome.AlreadyAvailable, manager.EnsureCredential("fresh.sharepoint.com"));
            Assert.NotNull(((INowModeGraphCredentialReader)manager).AcquireIdToken("fresh.sharepoint.com"));
        }

        [Fact]
        public void AStoreFailureIsReportedAsFailed()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(store.Folder, "missing"));
            try
            {
                Assert.Equal(EnsureCredentialOutcome.Failed, new GraphCredentialManager().EnsureCredential("contoso.sharepoint.com"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", store.Folder);
            }
        }
    }
}
