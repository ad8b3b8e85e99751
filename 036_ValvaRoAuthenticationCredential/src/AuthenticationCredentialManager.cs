/*
 * Runs one serialized pass that refreshes stored authentication rows. The rows come from the
 * authentication store, and the pass renews those that need it. It first keeps only rows whose
 * protocol has a registered credential manager that asks for a refresh. It then drops rows that no
 * enabled feature, loaded collection or filing location still uses. For each remaining row it
 * fetches or prompts for credentials and asks the matching manager for a token, which it encrypts
 * for the current user and writes back to the store. Static dictionaries shared by every pass
 * count failed attempts per "protocol:name" key, capping them at three, and remember the last
 * error. A once-only set throttles the NowMode gate log lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using Common.Registry;
using FourProjectsAPI.STSService;
using Microsoft.Identity.Client;
using Microsoft.SharePoint.Client;
using ValvaRo.Authentication;
using ValvaRo.Common.Native;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Locations;
using Pellenex.ValvaRo.StoresDb;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;

namespace ValvaRo.Authentication.Credential
{
    public class AuthenticationCredentialManager
    {
        /// <summary>
        /// Failed-attempt counts per row for the life of the process. Keys are the lowercased
        /// "protocol:name" strings built by GetAuthenticationInfoKey, and values are counts. A key
        /// is absent until the first failure and is removed again on success or when the user
        /// agrees to retry after the limit. The main loop reads it to cap attempts.
        /// </summary>
        private static readonly Dictionary<string, int> authenticationAttemptDictionary = new Dictionary<string, int>();
        
        // DESK-1282: names of (rows visited, candidates accepted) already written through to the
        // authentication log, so the [CheckForNowMode] trace fires at most once per distinct
        // outcome rather than on every ~5-minute re-auth pass. Process-lifetime, matching the
        // per-process guard in SharepointGraphCredentialManager.
        private static readonly HashSet<string> nowModeGateResultsLogged = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Last error message per row, keyed like the attempt counter (lowercased "protocol:name").
        /// It is written on each caught failure and passed into the next credential prompt so the
        /// prompt can show why the previous attempt failed.
        /// </summary>
        private static readonly Dictionary<string, string> authenticationErrorDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Name of the registered window message broadcast after a row gets a new token.
        /// </summary>
        private const string WM_CREDENTIALS_UPDATED = "ValvaRo-Credentials-Updated";

        /// <summary>
        /// Static, so the lock serializes passes across every instance of the manager and not just
        /// within one object.
        /// </summary>
        private static readonly object generateMissingCredentialsLock = new object();

        /// <summary>
        /// Upper bound on attempts per row. The while loop in GenerateMissingCredentials runs only
        /// while the count is below it, and HasAuthentcationAttemptExceeded skips rows that already
        /// reached it on an earlier pass.
        /// </summary>
        private const int MAX_AUTHENTICATION_ATTEMPT_COUNT = 3;

        /// <summary>
        /// Shared list of filing locations used by the fallback match in HasLoadedLocations. It is
        /// refreshed only when a pass finds rows that need tokens, so AllLocations holds whatever
        /// the most recent refresh loaded.
        /// </summary>
        private static readonly FilingLocationManager<FilingLocation> locationManager = new FilingLocationManager<FilingLocation>(GetFolderSeparators(), true);

        [STAThread] // Added to resolve OM-48 error
        public void GenerateCredentials()
        {
            lock (generateMissingCredentialsLock)
            {
                GenerateMissingCredentials();
            }
        }

        /// <summary>
        /// Builds the protocol-to-separator map handed to the location manager. Every listed
        /// protocol uses a single backslash as its folder separator.
        /// </summary>
        private static Dictionary<string, string> GetFolderSeparators()
        {
            return new Dictionary<string, string>
            {
                { "File", @"\" },
                { "Sharepoint", @"\" },
                { "Outlook", @"\" },
                { "Pw", @"\" },
                { "Viewpoint", @"\" },
                { "Synergy", @"\" },
                { "Quatator", @"\" },
                { "Procore", @"\" },
                { "Huddle", @"\" }
            };
        }

        /// <summary>
        /// False until the first store is opened. The first call to GetAuthenticationInfoStore
        /// passes true to the store constructor, which the log line there describes as a
        /// create-or-upgrade, and every later call passes false.
        /// </summary>
        private static bool authenticationDatabaseExists = false;

#pragma warning disable DESK647 // Synchronous method calls over network should be replaced with async versions (HIGH)
#pragma warning disable DESK650 // Calling async method without await inside a lock statement (HIGH)
        private static void GenerateMissingCredentials()
        {
            
            // DESK-1553: steer WebView2 (the embedded Forms/Graph sign-in browser) to the
            // per-user authentication-store folder, so an installed per-user MIP plugin folder
            // cannot collide with it at '<exe dir>\EBWebView'. Set once, before the first
            // WebView2 interaction below.
            //
            // DESK-1561: only assign when the value actually differs. The CLR environment block
            // is mutated through libc putenv(), which is NOT synchronised with the kernel-side
            // CRT copy that SxSGetRuntimeInformation reads. On first logon with DISABLE_ME3 the
            // DESK-1160 deferred-load thread calls GetRuntimeInformation while this synchronous
            // credential pass is writing the variable; the putenv reallocates the environ buffer,
            // the CRT frees the old strings, and the read walks freed memory, faulting in ntdll
            // (ACCESS_VIOLATION) on Outlook startup. Gating the write to genuine changes lets the
            // later runs - where the variable already holds the per-user folder - skip the
            // environment mutation entirely and closes the overlap.
            if (global::Common.Registry.UserSettings.EnableWebview2Authentication)
            {
                string envVariableName = "WEBVIEW2_USER_DATA_FOLDER";
                string webview2ProfileFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "ValvaRo", "Data", "AuthStorage");

                // The comparison ignores case, so an existing value that names the same folder in
                // different letter case counts as equal and is left alone. A missing (null) or
                // empty value always causes the write.
                string existingValue = System.Environment.GetEnvironmentVariable(envVariableName);
                if (string.IsNullOrEmpty(existingValue) ||
                    !webview2ProfileFolder.Equals(existingValue, System.StringComparison.OrdinalIgnoreCase))
                {
                    System.Environment.SetEnvironmentVariable(envVariableName, webview2ProfileFolder);
                }
            }
            
            // The store is disposed when the pass ends, including the early return for NowMode and
            // any exception that escapes the loop.
            using (var authenticationInfoStore = GetAuthenticationInfoStore())
            {
                // The && short-circuits: a GraphCredentialManager is created and asked to
                // bootstrap only when NowMode is on. A successful bootstrap ends the whole pass,
                // so no other row is refreshed in that pass.
                if (UserSettings.Nowmode && new GraphCredentialManager().BootstrapNowModeCredential(authenticationInfoStore))
                {
                    return;
                }

                // Built fresh from user settings on every pass, so turning a feature on or off
                // changes which protocols can be refreshed from the next pass on.
                var credentialManagers = GetCredentialManagers();

                // Rows whose protocol has no manager are dropped here (GetCredentialManager logs
                // them), as are rows whose manager reports no refresh is needed.
                List<IAuthenticationInfo> missingAuthenticationInfoList = GetMissingAuthenticationInfoList(authenticationInfoStore, credentialManagers);

                // The collection path lists start empty and are filled only when there is work.
                // With no missing rows the loop below never runs, so the store reads and the
                // location refresh are skipped.
                IList<string> sharepointCollectionPaths = new List<string>();
                IList<string> viewpointCollectionPaths = new List<string>();
                IList<string> procoreCollectionPaths = new List<string>();
                IList<string> synergyCollectionPaths = new List<string>();
                IList<string> quatatorCollectionPaths = new List<string>();
                IList<string> qeepCollectionPaths = new List<string>();

                if (missingAuthenticationInfoList.Count > 0)
                {
                    AuthenticationLogger.Instance.Log("About to generate missing credentials", missingAuthenticationInfoList.Count.ToString());

                    // Reloads the filing locations before any row is matched against them, so the
                    // fallback check in HasLoadedLocations sees current locations.
                    locationManager.Refresh();

                    sharepointCollectionPaths = GetLoadedSharepointCollectionPaths();
                    viewpointCollectionPaths = GetLoadedViewpointCollectionPaths();
                    procoreCollectionPaths = GetLoadedProcoreCollectionPaths();
                    synergyCollectionPaths = GetLoadedSynergyCollectionPaths();
                    quatatorCollectionPaths = GetLoadedQuatatorCollectionPaths();
                    qeepCollectionPaths = GetLoadedQeepCollectionPaths();
                }

                foreach (var missingAuthenticationInfo in missingAuthenticationInfoList)
                {
                    // Blank names must be skipped before the location checks: IndexOf with an
                    // empty search string returns 0, so an empty name would match every tenant,
                    // collection and configuration path.
                    if (string.IsNullOrEmpty(missingAuthenticationInfo.CredentialSourceName)) continue;

                    // Catches whitespace-only names such as "   ", which the null-or-empty test
                    // above lets through.
                    if (missingAuthenticationInfo.CredentialSourceName.Trim() == string.Empty) continue;

                    // A row that no feature or location still uses is left alone: no prompt, no
                    // token request and no attempt counted.
                    if (!HasLoadedLocations(missingAuthenticationInfo, sharepointCollectionPaths, viewpointCollectionPaths, procoreCollectionPaths, synergyCollectionPaths, quatatorCollectionPaths, qeepCollectionPaths))
                    {
                        continue;
                    }

                    ICredentialManager credentialManager = GetCredentialManager(credentialManagers, missingAuthenticationInfo);
                    if (credentialManager == null) continue;

                    // Only SharePoint-protocol rows whose name does not resolve to a
                    // sharepoint.com address are skipped here. Graph and other protocols never
                    // take this branch.
                    if (IsSharepointOnPremisesSite(missingAuthenticationInfo))
                    {
                        AuthenticationLogger.Instance.Log($"Skipping generating authentication token for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ", "on-premises site");
                        continue;
                    }

                    // The attempt count survives between passes for the life of the process. A row
                    // that hit the limit earlier, for example after a cancelled dialog, is skipped
                    // on every later pass until its counter is removed.
                    if (HasAuthentcationAttemptExceeded(missingAuthenticationInfo))
                    {
                        AuthenticationLogger.Instance.Log($"Skipping generating authentication token for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ", "authentication attempt count exceeded");
                        continue;
                    }

                    // Each iteration is one attempt. Every failing path in the two helpers adds at
                    // least one to the count, so a row that keeps failing leaves the loop after at
                    // most three iterations. Example: failures take the count to 1, 2 and then 3,
                    // and the condition then ends the loop. The exception is an IdcrlException at
                    // the limit: if the user agrees to retry, the counter is removed, the count
                    // drops back to 0 and the loop starts over.
                    while (GetCurrentAuthenticationAttemptCount(missingAuthenticationInfo) < MAX_AUTHENTICATION_ATTEMPT_COUNT)
                    {
                        // Variable needs to be local otherwise GetAuthCookies removes access tokens between calls
                        ICredentials credentialsForMissingAuthenticationInfo = credentialManager.FetchCredentials(missingAuthenticationInfo.CredentialSourceName);
                        if (credentialsForMissingAuthenticationInfo == null)
                        {
                            // When the manager holds no stored credentials, the user is prompted,
                            // and the ref argument receives the credentials built from that
                            // prompt. A false result has already counted an attempt, so continue
                            // re-tests the loop condition rather than spinning.
                            if (!GenerateCredentialsForMissingAuthenticationInfo(missingAuthenticationInfo, credentialManager, ref credentialsForMissingAuthenticationInfo))
                            {
                                AuthenticationLogger.Instance.Log($"Skipping generating authentication token for {GetAuthenticationInfoKey(missingAuthenticationInfo)}", "unable to generate credentials");
                                continue;
                            }
                        }

                        try
                        {
                            // A false return means the token request failed and was counted. The
                            // loop then tries again, fetching credentials afresh each time, until
                            // the count reaches the limit.
                            if (GenerateAuthenticationTokenForMissingAutehenticationInfo(missingAuthenticationInfo, credentialManager, credentialsForMissingAuthenticationInfo, authenticationInfoStore))
                            {
                                // Other listeners are told that credentials changed only after the
                                // new token has been saved to the store.
                                ValvaRo.Common.Native.Wrappers.BroadcastRegisteredMessage(WM_CREDENTIALS_UPDATED);
                                break;
                            }
                        }
                        catch (OnNameResolutionFailureException)
                        {
                            // A name resolution failure ends the attempts for this row without
                            // counting one, so the row is tried again on the next pass. The outer
                            // foreach moves on to the next row.
                            AuthenticationLogger.Instance.Log($"Skipping generating authentication token for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ", "name resolution failure");
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A row is kept only if a manager exists for its protocol and that manager's
        /// ShouldRefreshToken returns true for it. Rows with no manager are logged as critical
        /// during this filtering.
        /// </summary>
        private static List<IAuthenticationInfo> GetMissingAuthenticationInfoList(IAuthenticationInfoStore authenticationInfoStore, List<ICredentialManager> credentialManagers)
        {
            return authenticationInfoStore.GetAuthenticationInfoList()
                .Where(a => { ICredentialManager m = GetCredentialManager(credentialManagers, a); return m != null && m.ShouldRefreshToken(a); }).ToList();
        }

        /// <summary>
        /// Decides whether anything still needs this row. The checks run in a fixed order, the
        /// first one that holds returns true and logs its name, and later checks are not evaluated.
        /// NowMode is checked first so that an admitted graph row is kept before the other
        /// graph-protocol checks run. If no feature check holds, the row is matched against the
        /// loaded filing locations.
        /// </summary>
        private static bool HasLoadedLocations(
            IAuthenticationInfo missingAuthenticationInfo,
            IList<string> sharepointCollectionPaths,
            IList<string> viewpointCollectionPaths,
            IList<string> procoreCollectionPaths,
            IList<string> synergyCollectionPaths,
            IList<string> quatatorCollectionPaths,
            IList<string> qeepCollectionPaths)
        {
            // CheckForNowMode returns false at once for non-graph rows or when NowMode is off, so
            // those rows fall through to the checks below.
            if (CheckForNowMode(missingAuthenticationInfo))
            {
                AuthenticationLogger.Instance.Log($"CheckForNowMode succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }

            if (CheckForSharePointAutoDiscoveryV2(missingAuthenticationInfo))
            {
                AuthenticationLogger.Instance.Log($"CheckForSharePointAutoDiscoveryV2 succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }

            if (CheckForSharepointFeatures(missingAuthenticationInfo, sharepointCollectionPaths))
            {
                AuthenticationLogger.Instance.Log($"CheckForSharepointFeatures succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }

            if (CheckForCloudLocationsSync(missingAuthenticationInfo))
            {
                AuthenticationLogger.Instance.Log($"CheckForCloudLocationsSync succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }

            if (CheckForTeamsAutoDiscovery(missingAuthenticationInfo))
            {
                AuthenticationLogger.Instance.Log($"CheckForTeamsAutoDiscovery succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }

            if (CheckForViewpointFeatures(missingAuthenticationInfo, viewpointCollectionPaths))
            {
                AuthenticationLogger.Instance.Log($"CheckForViewpointFeatures succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }

            if (CheckForProcoreFeatures(missingAuthenticationInfo, procoreCollectionPaths))
            {
                AuthenticationLogger.Instance.Log($"CheckForProcoreFeatures succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }

            if (CheckForSynergyFeatures(missingAuthenticationInfo, synergyCollectionPaths))
            {
                AuthenticationLogger.Instance.Log($"CheckForSynergyFeatures succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }

            if (CheckForQuatatorFeatures(missingAuthenticationInfo, quatatorCollectionPaths))
            {
                AuthenticationLogger.Instance.Log($"CheckForQuatatorFeatures succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }

            if (CheckForQeepFeatures(missingAuthenticationInfo, qeepCollectionPaths))
            {
                AuthenticationLogger.Instance.Log($"CheckForQeepFeatures succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }

            if (CheckForHuddleFeatures(missingAuthenticationInfo))
            {
                AuthenticationLogger.Instance.Log($"CheckForQuatatorFeatures succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }

            if (CheckForMIPSDK(missingAuthenticationInfo))
            {
                AuthenticationLogger.Instance.Log($"CheckForMIPSDK succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }

            if (CheckForExchangeFeatures(missingAuthenticationInfo))
            {
                AuthenticationLogger.Instance.Log($"CheckForExchangeFeatures succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }

            if (CheckForGraphSharepointScanning(missingAuthenticationInfo))
            {
                AuthenticationLogger.Instance.Log($"CheckForGraphSharepointScanning succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }

            if (CheckForCyredorPDEFavourites(missingAuthenticationInfo))
            {
                AuthenticationLogger.Instance.Log($"CheckFor CyredorPDE Favourites succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }            

            if (CheckForCentralMetadataStoreIndexing(missingAuthenticationInfo))
            {
                AuthenticationLogger.Instance.Log($"CheckForCentralMetadataStoreIndexing succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }

            if (CheckForSharepointMetadataPopulatorEnabled(missingAuthenticationInfo))
            {
                AuthenticationLogger.Instance.Log($"CheckForSharepointMetadataPopulatorEnabled succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }            

            if (CheckForCentralIndexUploadEnabled(missingAuthenticationInfo))
            {
                AuthenticationLogger.Instance.Log($"CheckForCentralIndexUpload succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }

            if (CheckForCentralIndexIndexerProjectwiseEnabled(missingAuthenticationInfo))
            {
                AuthenticationLogger.Instance.Log($"CheckForCentralIndexIndexerProjectwise succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }

            if (CheckForHybridSearchEnabled(missingAuthenticationInfo))
            {
                AuthenticationLogger.Instance.Log($"CheckForHybridSearchEnabled succeeded for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ");
                return true;
            }

            // Fallback: a location counts when its protocol matches the row's protocol and its
            // path passes the protocol-specific name test. The && means
            // DoesLocationMatchCredentialSourceName is called only for protocol-matching
            // locations, and that method throws NotImplementedException for protocols it does not
            // list.
            return locationManager.AllLocations.Any(location => DoesLocationMatchProtocol(location.Protocol, missingAuthenticationInfo.Protocol) &&
                                                                DoesLocationMatchCredentialSourceName(location.Protocol, location.Path, missingAuthenticationInfo.Protocol, missingAuthenticationInfo.CredentialSourceName));
        }

        // DESK-1282: NowMode bootstraps no AuthenticationInfo/location rows and runs no token
        // acquisition, so it must short-circuit here and always keep its admitted row alive. Because
        // such a mode-admitted row sits on a long-lived refresh interval the scheduler reaches it
        // every ~5 minutes regardless of the network/sharepoint intervals, and - never matching any
        // AutoDiscoverySharepointTenant location - would otherwise fall through and be handed to
        // GraphCredentialManager.ShouldRefreshToken (reads the empty blob -> true) then
        // BootstrapNowModeCredential again: a steady tick-every-cycle loop.
        private static bool CheckForNowMode(IAuthenticationInfo authenticationInfo)
        {
            // Anything other than a graph row while NowMode is on is left to the remaining checks
            // rather than rejected.
            if (!UserSettings.Nowmode || !authenticationInfo.Protocol.Equals("graph", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // DESK-336 / DESK-1562: classify the credential row against live settings using the
            // shared NowModeCredentialGate. A NowMode row persists in the auth store across logins,
            // so if the per-tenant SharePoint browser settings were removed since it was created,
            // falling through would let ShouldRefreshToken reap it on the very next refresh and
            // force NowMode off on every logon. A strict search-only branch (legacy no-prompt row,
            // or a non-empty NowModeTenant with a TenantSiteForSharePointBrowser list that does not
            // name it) is deliberately NOT admitted - that is the DESK-1509 divergent-tenant fix and
            // its non-admission is correct and wanted, not a regression.
            NowModeCredentialGate.NowModeRefreshBranch? matchedBranch = NowModeCredentialGate.GetMatchedBranch(
                authenticationInfo,
                UserSettings.Nowmode,
                UserSettings.NowModeTenant,
                UserSettings.TenantSiteForSharePointBrowser);

            // A row the gate does not admit returns false here, and the caller then tries the
            // other checks for it.
            if (!matchedBranch.HasValue)
            {
                // DESK-1562 evidence: this is the "NowMode admits no row" vs "every row rejected"
                // gate, and a not-admitted row is about to be reaped by ShouldRefreshToken's
                // !CheckForNowMode(...) branch. That invariant is load-bearing (NowMode20Maintenance
                // asserts it) and must not be inverted here - the trace records the current outcome.
                // DESK-1282: logged once per distinct candidate row so the healthy steady state writes
                // nothing, while the FIRST observed outcome per row is still preserved verbatim for DESK-1562.
                LogNowModeGateResultOnce(authenticationInfo, "not matched", () => $"NowModeTenant='{UserSettings.NowModeTenant}', TenantSiteForSharePointBrowser prefix='{NowModeCredentialGate.DeriveTenantPrefix(UserSettings.TenantSiteForSharePointBrowser)}'", ReportLevelType.Warning);
            }
            else
            {
                // DESK-1509 finding 4: the admitting branch is otherwise invisible in the placement
                // log, which is exactly what DESK-1562 (NowMode20Maintenance outcome still to be
                // recorded) needs to observe.
                LogNowModeGateResultOnce(authenticationInfo, "admitted", () => $"Matched branch={matchedBranch}", ReportLevelType.Information);
            }

            // True only when the gate named an admitting branch.
            return matchedBranch.HasValue;
        }

        // DESK-1282: routes a CheckForNowMode outcome to the authentication log at most once per
        // distinct (candidate, result) pair. unifiedHost.log deliberately has no file appender
        // (AUTH_LOG-1, commit 64e5a66), so AuthenticationLogger.Instance is simultaneously the
        // sole-file role and B1 secrets-exempt - any line written through Log() bypasses the
        // diagnostic-gating blacklist by construction, so gating lives HERE rather than in
        // ValvaRo.Logging. result + rows identify a persistent gate decision; the nondeterministic
        // part of the message (SSO/MSAL Exception.ToString() text, a FriendlyErrorString with an error
        // code, an interpolated cache path) varies every ~5-minute re-auth pass and is deliberately
        // NOT part of the key, so one re-auth pass yields exactly one line instead of ~8-10.
        private static void LogNowModeGateResultOnce(IAuthenticationInfo authenticationInfo, string result, Func<string> describe, ReportLevelType level)
        {
            // The once-only key joins the row key and the outcome, e.g.
            // "graph:tenant.sharepoint.com|admitted". The set ignores case, so the same row and
            // outcome in different letter case log only once.
            string rowKey = GetAuthenticationInfoKey(authenticationInfo);
            // The lock guards only the set update. The log write happens outside it, and the
            // describe callback runs only for the first occurrence, so its string is never built
            // for suppressed lines.
            lock (nowModeGateResultsLogged)
            {
                // Add returns false when the pair was already recorded, which is how repeats are
                // suppressed. A row whose outcome flips from "admitted" to "not matched" logs
                // again because the key changes.
                if (!nowModeGateResultsLogged.Add(rowKey + "|" + result))
                {
                    return;
                }
            }

            AuthenticationLogger.Instance.Log(
                "[CheckForNowMode] Graph row " + result + " for " + rowKey,
                describe(),
                level);
        }

        private static bool CheckForGraphSharepointScanning(IAuthenticationInfo authenticationInfo)
        {
            return authenticationInfo.Protocol.Equals("Graph", StringComparison.OrdinalIgnoreCase) &&
                   UserSettings.GraphSharepointScanningEnabled &&
                   GetSharepointTenantPaths().Any(path => path.IndexOf(authenticationInfo.CredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Same shape as the other graph checks: the tenant-site setting is read only when the
        /// feature flag is on, because &amp;&amp; stops at the first false operand.
        /// </summary>
        private static bool CheckForCentralMetadataStoreIndexing(IAuthenticationInfo authenticationInfo)
        {
            return authenticationInfo.Protocol.Equals("Graph", StringComparison.OrdinalIgnoreCase) &&
                   UserSettings.AllowCentralMetadataStoreIndexing && UserSettings.CentralMetadataStoreTenantSite.IndexOf(authenticationInfo.CredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Graph rows pass when the metadata populator is enabled and its tenant-site setting
        /// contains the row name, compared ignoring case.
        /// </summary>
        private static bool CheckForSharepointMetadataPopulatorEnabled(IAuthenticationInfo authenticationInfo)
        {
            return authenticationInfo.Protocol.Equals("Graph", StringComparison.OrdinalIgnoreCase) &&
                   UserSettings.SharepointMetadataPopulatorEnabled && UserSettings.SharepointMetadataPopulatorTenantSite.IndexOf(authenticationInfo.CredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Graph rows pass when central index upload is enabled and its tenant URL contains the row
        /// name.
        /// </summary>
        private static bool CheckForCentralIndexUploadEnabled(IAuthenticationInfo authenticationInfo)
        {
            return authenticationInfo.Protocol.Equals("Graph", StringComparison.OrdinalIgnoreCase) &&
                   UserSettings.CentralIndexUploadEnabled && UserSettings.CentralIndexTenantUrl.IndexOf(authenticationInfo.CredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Graph rows pass when the central index indexer flag is on and its tenant URL contains
        /// the row name.
        /// </summary>
        private static bool CheckForCentralIndexIndexerProjectwiseEnabled(IAuthenticationInfo authenticationInfo)
        {
            return authenticationInfo.Protocol.Equals("Graph", StringComparison.OrdinalIgnoreCase) &&
                   UserSettings.CentralIndexIndexerProjectwiseEnabled && UserSettings.CentralIndexIndexerProjectwiseTenantUrl.IndexOf(authenticationInfo.CredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Graph rows pass when hybrid search is enabled and its tenant URL contains the row name.
        /// </summary>
        private static bool CheckForHybridSearchEnabled(IAuthenticationInfo authenticationInfo)
        {
            return authenticationInfo.Protocol.Equals("Graph", StringComparison.OrdinalIgnoreCase) &&
                   UserSettings.HybridSearchEnabled && UserSettings.HybridSearchTenantUrl.IndexOf(authenticationInfo.CredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Needs no name match: any row of this protocol passes while filing, indexing or discovery
        /// is enabled for it.
        /// </summary>
        private static bool CheckForHuddleFeatures(IAuthenticationInfo missingAuthenticationInfo)
        {
            return missingAuthenticationInfo.Protocol.Equals("Huddle", StringComparison.OrdinalIgnoreCase) &&
                   (UserSettings.AllowHuddleFiling || UserSettings.AllowHuddleIndexing || UserSettings.DiscoverHuddleLocations);
        }

        /// <summary>
        /// A SharePoint-related row passes if any one of four sources still needs it: graph auto
        /// discovery, the location browser, the shared configuration folder or a loaded collection.
        /// </summary>
        private static bool CheckForSharepointFeatures(IAuthenticationInfo authenticationInfo, IList<string> sharepointCollectionPaths)
        {
            return CheckForSharepointAutoDiscovery(authenticationInfo) ||
                   CheckForSharepointLocationBrowser(authenticationInfo) ||
                   CheckForSharepointSharedConfigurationFolder(authenticationInfo) ||
                   CheckForSharepointCollection(authenticationInfo, sharepointCollectionPaths);
        }

        /// <summary>
        /// Applies to graph rows only; the SharePoint-protocol variants are the browser, shared
        /// folder and collection checks.
        /// </summary>
        private static bool CheckForSharepointAutoDiscovery(IAuthenticationInfo authenticationInfo)
        {
            return authenticationInfo.Protocol.Equals("Graph", StringComparison.OrdinalIgnoreCase) &&
                   UserSettings.DiscoverSharePointLocations &&
                   GetSharepointTenantPaths().Any(path => path.IndexOf(authenticationInfo.CredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// SharePoint-protocol rows pass when the browser is enabled and the name appears within a
        /// configured tenant path.
        /// </summary>
        private static bool CheckForSharepointLocationBrowser(IAuthenticationInfo authenticationInfo)
        {
            return authenticationInfo.Protocol.Equals("SharePoint", StringComparison.OrdinalIgnoreCase) &&
                   UserSettings.EnableSharePointBrowser &&
                   GetSharepointTenantPaths().Any(path => path.IndexOf(authenticationInfo.CredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static bool CheckForSharepointSharedConfigurationFolder(IAuthenticationInfo authenticationInfo)
        {
            // Here the name may appear anywhere in the shared configuration path, unlike the
            // Viewpoint, Procore, Synergy and Quatator checks, which need a "name:" prefix.
            return authenticationInfo.Protocol.Equals("SharePoint", StringComparison.OrdinalIgnoreCase) &&
                   SharedConfig.Path.IndexOf(authenticationInfo.CredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Matches by substring against the visible SharePoint collection paths, which are empty
        /// when the pass had no missing rows.
        /// </summary>
        private static bool CheckForSharepointCollection(IAuthenticationInfo authenticationInfo, IList<string> sharepointCollectionPaths)
        {
            return authenticationInfo.Protocol.Equals("SharePoint", StringComparison.OrdinalIgnoreCase) && sharepointCollectionPaths.Any(path => path.IndexOf(authenticationInfo.CredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Two protocol/flag pairings qualify, graph with cloud sync and sharepointGraph with its
        /// own flag. Both then need the row name inside a configured tenant path. The tenant match
        /// is computed even when neither pairing holds.
        /// </summary>
        private static bool CheckForCloudLocationsSync(IAuthenticationInfo authenticationInfo)
        {
            bool isApplicableProtocol =
                (authenticationInfo.Protocol.Equals("Graph", StringComparison.OrdinalIgnoreCase) && UserSettings.EnableCloudLocationsSync) ||
                (authenticationInfo.Protocol.Equals("sharepointGraph", StringComparison.OrdinalIgnoreCase) && UserSettings.EnableSharePointGraphAuthentication);

            bool isMatchingSharepointTenant =
                GetSharepointTenantPaths().Any(path => path.IndexOf(authenticationInfo.CredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0);

            return isApplicableProtocol && isMatchingSharepointTenant;
        }

        /// <summary>
        /// SharePoint-protocol rows pass when auto discovery v2 is on and the name appears within a
        /// configured tenant path.
        /// </summary>
        private static bool CheckForSharePointAutoDiscoveryV2(IAuthenticationInfo authenticationInfo)
        {
            return authenticationInfo.Protocol.Equals("SharePoint", StringComparison.OrdinalIgnoreCase) &&
                   UserSettings.EnableSharePointAutoDiscoveryV2 &&
                   GetSharepointTenantPaths().Any(path => path.IndexOf(authenticationInfo.CredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Teams rows are matched against the same SharePoint tenant list as the SharePoint checks,
        /// gated by the Teams discovery flag.
        /// </summary>
        private static bool CheckForTeamsAutoDiscovery(IAuthenticationInfo authenticationInfo)
        {
            return authenticationInfo.Protocol.Equals("Teams", StringComparison.OrdinalIgnoreCase) &&
                   UserSettings.DiscoverTeamsLocations &&
                   GetSharepointTenantPaths().Any(path => path.IndexOf(authenticationInfo.CredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Protocol and flag only: while the flag is on, every row of this protocol is kept
        /// regardless of its name.
        /// </summary>
        private static bool CheckForMIPSDK(IAuthenticationInfo authenticationInfo)
        {
            if (authenticationInfo.Protocol.Equals("MIP", StringComparison.OrdinalIgnoreCase) && UserSettings.EnableMIPSDK)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Protocol and flag only, so every row of this protocol passes while favourites are
        /// enabled.
        /// </summary>
        private static bool CheckForCyredorPDEFavourites (IAuthenticationInfo authenticationInfo)
        {
            if (authenticationInfo.Protocol.Equals("CyredorPDE", StringComparison.OrdinalIgnoreCase) && UserSettings.EnableCyredorPDEFavourites)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Protocol and flag only, so every row of this protocol passes while migration is enabled.
        /// </summary>
        private static bool CheckForExchangeFeatures(IAuthenticationInfo authenticationInfo)
        {
            if (authenticationInfo.Protocol.Equals("Exchange", StringComparison.OrdinalIgnoreCase) && UserSettings.EnableExchangeMigration)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Splits the comma-separated tenant setting and drops empty entries. Example:
        /// "a.sharepoint.com,,b.sharepoint.com" gives two entries, and a null setting gives an
        /// empty array, so every Any over it is false.
        /// </summary>
        private static string[] GetSharepointTenantPaths()
        {
            return (UserSettings.TenantSiteForSharePointBrowser ?? string.Empty).Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Any of discovery, a loaded collection or the shared configuration folder keeps a row of
        /// this protocol.
        /// </summary>
        private static bool CheckForViewpointFeatures(IAuthenticationInfo authenticationInfo, IList<string> viewpointCollectionPaths)
        {
            return CheckForViewPointAutoDiscovery(authenticationInfo) ||
                   CheckForViewPointCollection(authenticationInfo, viewpointCollectionPaths) ||
                   CheckForViewPointSharedConfigurationFolder(authenticationInfo);
        }

        /// <summary>
        /// The discovery flag alone admits every row of this protocol, whatever its name.
        /// </summary>
        private static bool CheckForViewPointAutoDiscovery(IAuthenticationInfo authenticationInfo)
        {
            return authenticationInfo.Protocol.Equals("ViewPoint", StringComparison.OrdinalIgnoreCase) && UserSettings.DiscoverViewPointLocations;
        }

        private static bool CheckForViewPointCollection(IAuthenticationInfo authenticationInfo, IList<string> viewpointCollectionPaths)
        {
            return authenticationInfo.Protocol.Equals("ViewPoint", StringComparison.OrdinalIgnoreCase) && viewpointCollectionPaths.Any(path => path.IndexOf(authenticationInfo.CredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Requires the shared configuration path to start with "name:". Example: name "server1"
        /// matches the path "server1:/config" but not "x/server1:/config".
        /// </summary>
        private static bool CheckForViewPointSharedConfigurationFolder(IAuthenticationInfo authenticationInfo)
        {
            return (authenticationInfo.Protocol.Equals("ViewPoint", StringComparison.OrdinalIgnoreCase)) &&
                   SharedConfig.Path.IndexOf(authenticationInfo.CredentialSourceName + ":", StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Same three sources as the check above, applied to the Procore protocol.
        /// </summary>
        private static bool CheckForProcoreFeatures(IAuthenticationInfo authenticationInfo, IList<string> procoreCollectionPaths)
        {
            return CheckForProcoreAutoDiscovery(authenticationInfo) ||
                   CheckForProcoreCollection(authenticationInfo, procoreCollectionPaths) ||
                   CheckForProcoreSharedConfigurationFolder(authenticationInfo);
        }

        private static bool CheckForProcoreAutoDiscovery(IAuthenticationInfo authenticationInfo)
        {
            return authenticationInfo.Protocol.Equals("Procore", StringComparison.OrdinalIgnoreCase) && UserSettings.DiscoverProcoreLocations;
        }

        private static bool CheckForProcoreCollection(IAuthenticationInfo authenticationInfo, IList<string> procoreCollectionPaths)
        {
            return authenticationInfo.Protocol.Equals("Procore", StringComparison.OrdinalIgnoreCase) && procoreCollectionPaths.Any(path => path.IndexOf(authenticationInfo.CredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Prefix match on "name:" at the start of the shared configuration path, as in the other
        /// shared-folder checks.
        /// </summary>
        private static bool CheckForProcoreSharedConfigurationFolder(IAuthenticationInfo authenticationInfo)
        {
            return (authenticationInfo.Protocol.Equals("Procore", StringComparison.OrdinalIgnoreCase)) &&
                   SharedConfig.Path.IndexOf(authenticationInfo.CredentialSourceName + ":", StringComparison.OrdinalIgnoreCase) == 0;
        }
        /// <summary>
        /// Same three sources, applied to the Synergy protocol.
        /// </summary>
        private static bool CheckForSynergyFeatures(IAuthenticationInfo authenticationInfo, IList<string> synergyCollectionPaths)
        {
            return CheckForSynergyAutoDiscovery(authenticationInfo) ||
                   CheckForSynergyCollection(authenticationInfo, synergyCollectionPaths) ||
                   CheckForSynergySharedConfigurationFolder(authenticationInfo);
        }

        private static bool CheckForSynergyAutoDiscovery(IAuthenticationInfo authenticationInfo)
        {
            if (authenticationInfo.Protocol.Equals("Synergy", StringComparison.OrdinalIgnoreCase) && UserSettings.DiscoverSynergyLocations)
            {
                return true;
            }
            return false;
        }

        private static bool CheckForSynergyCollection(IAuthenticationInfo authenticationInfo, IList<string> synergyCollectionPaths)
        {
            return authenticationInfo.Protocol.Equals("Synergy", StringComparison.OrdinalIgnoreCase) && synergyCollectionPaths.Any(path => path.IndexOf(authenticationInfo.CredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// The shared configuration path must begin with the row name followed by a colon.
        /// </summary>
        private static bool CheckForSynergySharedConfigurationFolder(IAuthenticationInfo authenticationInfo)
        {
            return (authenticationInfo.Protocol.Equals("Synergy", StringComparison.OrdinalIgnoreCase)) &&
                   SharedConfig.Path.IndexOf(authenticationInfo.CredentialSourceName + ":", StringComparison.OrdinalIgnoreCase) == 0;
        }
        /// <summary>
        /// The three checks have no side effects, so their order here affects only how soon a true
        /// result stops the evaluation.
        /// </summary>
        private static bool CheckForQuatatorFeatures(IAuthenticationInfo authenticationInfo, IList<string> quatatorCollectionPaths)
        {
            return CheckForQuatatorCollection(authenticationInfo, quatatorCollectionPaths) ||
                   CheckForQuatatorSharedConfigurationFolder(authenticationInfo) ||
                   CheckForQuatatorAutoDiscovery(authenticationInfo)
                ;
        }

        private static bool CheckForQuatatorCollection(IAuthenticationInfo authenticationInfo, IList<string> quatatorCollectionPaths)
        {
            return authenticationInfo.Protocol.Equals("Quatator", StringComparison.OrdinalIgnoreCase) && quatatorCollectionPaths.Any(path => path.IndexOf(authenticationInfo.CredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static bool CheckForQuatatorSharedConfigurationFolder(IAuthenticationInfo authenticationInfo)
        {
            return (authenticationInfo.Protocol.Equals("Quatator", StringComparison.OrdinalIgnoreCase)) &&
                   SharedConfig.Path.IndexOf(authenticationInfo.CredentialSourceName + ":", StringComparison.OrdinalIgnoreCase) == 0;
        }

        private static bool CheckForQuatatorAutoDiscovery(IAuthenticationInfo authenticationInfo)
        {
            if (authenticationInfo.Protocol.Equals("Quatator", StringComparison.OrdinalIgnoreCase) && UserSettings.DiscoverQuatatorLocations)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the configured server path can keep a Qeep row, and that list is empty when reading
        /// the server failed.
        /// </summary>
        private static bool CheckForQeepFeatures(IAuthenticationInfo authenticationInfo, IList<string> qeepCollectionPaths)
        {
            return CheckForQeepCollection(authenticationInfo, qeepCollectionPaths);
        }

        private static bool CheckForQeepCollection(IAuthenticationInfo authenticationInfo, IList<string> qeepCollectionPaths)
        {
            return authenticationInfo.Protocol.Equals("Qeep", StringComparison.OrdinalIgnoreCase) && qeepCollectionPaths.Any(path => path.IndexOf(authenticationInfo.CredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Widens the location's protocol before comparing it with the row's. Example: with graph
        /// scanning enabled, a "SharePoint" location matches rows of protocol "sharepoint" or
        /// "graph". With scanning disabled it matches only "sharepoint".
        /// </summary>
        private static bool DoesLocationMatchProtocol(string locationProtocol, string authenticationInfoProtocol)
        {
            List<string> locationProtocols = new List<string> { locationProtocol };

            if (UserSettings.GraphSharepointScanningEnabled && locationProtocol.Equals("sharepoint", StringComparison.OrdinalIgnoreCase))

            {
                locationProtocols.Add("graph");
            }

            return locationProtocols.Any(p => p.Equals(authenticationInfoProtocol, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Chooses a test by the row's protocol. SharePoint and graph rows need a filing or
        /// indexing flag plus the name, or its personal or admin host variant, somewhere in the
        /// location path. The other listed protocols compare protocols only, some also gated by
        /// flags. Any other protocol throws.
        /// </summary>
        private static bool DoesLocationMatchCredentialSourceName(string locationProtocol, string locationPath, string authenticationInfoProtocol, string authenticationInfoCredentialSourceName)
        {
            if (authenticationInfoProtocol.Equals("Sharepoint", StringComparison.OrdinalIgnoreCase))
            {
                // Builds the personal and admin host variants of the name. Example:
                // "tenant.sharepoint.com" becomes "tenant-my.sharepoint.com" and
                // "tenant-admin.sharepoint.com", so locations on either host also keep the row.
                string personalUrl = Regex.Replace(authenticationInfoCredentialSourceName, ".sharepoint.com", "-my.sharepoint.com", RegexOptions.IgnoreCase);
                string adminUrl = Regex.Replace(authenticationInfoCredentialSourceName, ".sharepoint.com", "-admin.sharepoint.com", RegexOptions.IgnoreCase);
                return (UserSettings.AllowSharePointFiling || UserSettings.AllowSharePointIndexing) && (locationPath.IndexOf(authenticationInfoCredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0
                || locationPath.IndexOf(personalUrl, StringComparison.OrdinalIgnoreCase) >= 0
                || locationPath.IndexOf(adminUrl, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            if (authenticationInfoProtocol.Equals("Graph", StringComparison.OrdinalIgnoreCase))
            {
                // Same three-host test as the SharePoint branch, applied to graph rows.
                string personalUrl = Regex.Replace(authenticationInfoCredentialSourceName, ".sharepoint.com", "-my.sharepoint.com", RegexOptions.IgnoreCase);
                string adminUrl = Regex.Replace(authenticationInfoCredentialSourceName, ".sharepoint.com", "-admin.sharepoint.com", RegexOptions.IgnoreCase);
                return (UserSettings.AllowSharePointFiling || UserSettings.AllowSharePointIndexing) && (locationPath.IndexOf(authenticationInfoCredentialSourceName, StringComparison.OrdinalIgnoreCase) >= 0
                 || locationPath.IndexOf(personalUrl, StringComparison.OrdinalIgnoreCase) >= 0
                 || locationPath.IndexOf(adminUrl, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            if (authenticationInfoProtocol.Equals("Viewpoint", StringComparison.OrdinalIgnoreCase))
            {
                return (locationProtocol.Equals(authenticationInfoProtocol, StringComparison.OrdinalIgnoreCase)) && (UserSettings.AllowViewPointFiling || UserSettings.AllowViewPointIndexing);
            }

            if (authenticationInfoProtocol.Equals("Synergy", StringComparison.OrdinalIgnoreCase))
            {
                return (locationProtocol.Equals(authenticationInfoProtocol, StringComparison.OrdinalIgnoreCase)) && (UserSettings.AllowSynergyFiling || UserSettings.AllowSynergyIndexing);
            }

            // This branch needs both the filing and the indexing flag, while the two branches
            // before it accept either one.
            if (authenticationInfoProtocol.Equals("Procore", StringComparison.OrdinalIgnoreCase))
            {
                return UserSettings.AllowProcoreFiling && UserSettings.AllowProcoreIndexing && (locationProtocol.Equals(authenticationInfoProtocol, StringComparison.OrdinalIgnoreCase));
            }

            // No settings are consulted, so a protocol match alone satisfies this branch.
            if (authenticationInfoProtocol.Equals("Quatator", StringComparison.OrdinalIgnoreCase))
            {
                return (locationProtocol.Equals(authenticationInfoProtocol, StringComparison.OrdinalIgnoreCase));
            }

            if (authenticationInfoProtocol.Equals("Huddle", StringComparison.OrdinalIgnoreCase))
            {
                return (locationProtocol.Equals(authenticationInfoProtocol, StringComparison.OrdinalIgnoreCase));
            }
            // Reached for any row protocol not named above, such as Teams. The exception is not
            // caught in HasLoadedLocations.
            throw new NotImplementedException("Protocol " + authenticationInfoProtocol + " is not implemented");
        }

        /// <summary>
        /// Requests a token with the given credentials, and on success encrypts and saves it with
        /// its expiry and extra token bytes, clears the attempt counter and returns true. Every
        /// failure except name resolution is logged, counted and turned into a false return. Some
        /// failures also show a dialog tied to the attempt limit. Name resolution failures are
        /// rethrown so the caller can stop work on this row.
        /// </summary>
        private static bool GenerateAuthenticationTokenForMissingAutehenticationInfo
            (IAuthenticationInfo missingAuthenticationInfo,
            ICredentialManager credentialManager,
            ICredentials credentialsForMissingAuthenticationInfo,
            IAuthenticationInfoStore authenticationInfoStore)
        {
            try
            {
                AuthenticationLogger.Instance.Log($"Generating authentication token for {GetAuthenticationInfoKey(missingAuthenticationInfo)}");
                DateTime? expiresOn;
                byte[] token;
                // The manager returns the token plus, through out parameters, an optional expiry
                // and an optional byte array that is saved with the row as Token.
                var generatedToken = credentialManager.GetAuthToken(missingAuthenticationInfo.CredentialSourceName, credentialsForMissingAuthenticationInfo, out expiresOn, out token);
                // A null or empty token counts as an attempt and saves nothing, and the method
                // returns false.
                if (generatedToken == null || string.IsNullOrEmpty(generatedToken.ToString()))
                {
                    IncrementAuthenticationAttemptCount(missingAuthenticationInfo);
                    AuthenticationLogger.Instance.Log($"Error occured while getting authentication token for {GetAuthenticationInfoKey(missingAuthenticationInfo)}" , "authentication token is null", ReportLevelType.Error);
                }
                else if (!string.IsNullOrEmpty(generatedToken.ToString()))
                {
                    AuthenticationLogger.Instance.Log($"Authentication token for {GetAuthenticationInfoKey(missingAuthenticationInfo)}", "redacted");

                    if (missingAuthenticationInfo.Protocol.Equals("Sharepoint", StringComparison.OrdinalIgnoreCase))
                    {
                        // A regenerated SharePoint token equal to the row's current token string
                        // is reported as a warning and also written to the event log under id 210.
                        // It is still saved below.
                        if (missingAuthenticationInfo.AuthenticationTokenAsString != null &&
                            missingAuthenticationInfo.AuthenticationTokenAsString.Equals(generatedToken.ToString()))
                        {
                            string message = $"Generated authentication token matches existing for {GetAuthenticationInfoKey(missingAuthenticationInfo)} (DESK-359)";
                            AuthenticationLogger.Instance.Log(message, string.Empty, ReportLevelType.Warning);

                            // Also write directly to Application Event Log for visibility
                            Pellenex.Diagnostics.WinEventLog.WriteEvent("Authentication error: " + message, 210);
                        }
                    }

                    // Windows DPAPI with CurrentUser scope and no extra entropy: only the same
                    // Windows user account can decrypt the stored bytes.
                    byte[] encryptedGeneratedToken = ProtectedData.Protect(
                        Encoding.ASCII.GetBytes(generatedToken.ToString()),
                        null,
                        DataProtectionScope.CurrentUser);

                    // All four fields are set on the row before the single
                    // UpdateAuthenticationInfo call persists them together.
                    missingAuthenticationInfo.AuthenticationToken = encryptedGeneratedToken;
                    missingAuthenticationInfo.Status = AuthenticationInfoStatus.Authenticated;
                    missingAuthenticationInfo.ExpiresOn = expiresOn;
                    missingAuthenticationInfo.Token = token;
                    authenticationInfoStore.UpdateAuthenticationInfo(missingAuthenticationInfo);

                    AuthenticationLogger.Instance.Log($"Updated authentication db for {GetAuthenticationInfoKey(missingAuthenticationInfo)}");
                    
                    // Logs only that a refresh token exists, never its value, and only with
                    // verbose authentication on and a non-empty token.
                    if (UserSettings.EnableVerboseAuthentication && token != null && token.Length > 0)
                    {
                        AuthenticationLogger.Instance.Log($"Refresh token for {GetAuthenticationInfoKey(missingAuthenticationInfo)}", "redacted");
                    }

                    // Success clears the attempt counter so the next expiry starts again with
                    // three fresh attempts.
                    RemoveAuthenticationAttemptCounter(missingAuthenticationInfo);

                    return true;
                }
            }
            catch (IdcrlException ex)
            {
                IncrementAuthenticationAttemptCount(missingAuthenticationInfo);
                AddAuthenticationErrorMessageToDictionary(missingAuthenticationInfo, ex);
                // Counts first, then asks at exactly the limit. Example: the third failure takes
                // the count to 3 and the dialog appears. If the user confirms, the counter is
                // removed, the count reads 0 and the caller's loop keeps trying.
                if (GetCurrentAuthenticationAttemptCount(missingAuthenticationInfo) == MAX_AUTHENTICATION_ATTEMPT_COUNT)
                {
                    bool result = CustomMessageBox.Show($"Sign-in credentials failed after 3 attempts.\n\nError:{ex.Message}", true, true, true, "ValvaRo");
                    if (result)
                    {
                        RemoveAuthenticationAttemptCounter(missingAuthenticationInfo);
                    }
                }
                AuthenticationLogger.Instance.Log($"Error occured while getting authToken for {GetAuthenticationInfoKey(missingAuthenticationInfo)}. Skipping to next resource", ex, ReportLevelType.Error);
            }
            catch (OnTenantMismatchException ex)
            {
                IncrementAuthenticationAttemptCount(missingAuthenticationInfo);
                AddAuthenticationErrorMessageToDictionary(missingAuthenticationInfo, ex);
                // Below the limit the user sees the tenant mismatch text on each failure. At the
                // limit they are asked whether to retry, as in the IdcrlException case.
                if (GetCurrentAuthenticationAttemptCount(missingAuthenticationInfo) < MAX_AUTHENTICATION_ATTEMPT_COUNT)
                {
                    CustomMessageBox.Show($"Error occured getting authToken for {missingAuthenticationInfo.CredentialSourceName}.\n\n{ex.Message}", true, false, true, "ValvaRo");
                }
                else
                {
                    bool result = CustomMessageBox.Show($"Sign-in credentials failed after 3 attempts.\n\nError:{ex.Message}", true, true, true, "ValvaRo");
                    if (result)
                    {
                        RemoveAuthenticationAttemptCounter(missingAuthenticationInfo);
                    }
                }
                AuthenticationLogger.Instance.Log($"Error occured while getting authToken for {GetAuthenticationInfoKey(missingAuthenticationInfo)}. Skipping to next resource", ex, ReportLevelType.Error);
            }
            catch (FaultException<FaultInfo> ex)
            {
                if (GetCurrentAuthenticationAttemptCount(missingAuthenticationInfo) == MAX_AUTHENTICATION_ATTEMPT_COUNT)
                {
                    CustomMessageBox.Show(ex.Message + " Error Code : " + ex.Code, true, "ValvaRo");
                }
                // The stored error message includes the fault's detail number when the fault
                // carries detail.
                AddAuthenticationErrorMessageToDictionary(missingAuthenticationInfo, ex);
                IncrementAuthenticationAttemptCount(missingAuthenticationInfo);
                AuthenticationLogger.Instance.Log($"Error occured while getting authToken for {GetAuthenticationInfoKey(missingAuthenticationInfo)}. Skipping to next resource", ex, ReportLevelType.Error);
            }
            catch (OnDialogCancelException ex)
            {
                // Adding the full limit at once guarantees the count is at least three, so the
                // loop stops and later passes in this process skip the row.
                IncrementAuthenticationAttemptCount(missingAuthenticationInfo, MAX_AUTHENTICATION_ATTEMPT_COUNT);
                CustomMessageBox.Show($"You will be prompted for\n{missingAuthenticationInfo.CredentialSourceName}\nthe next time you restart Outlook", true, "ValvaRo - Sign-in credentials", MessageBoxIcon.Warning);
                AuthenticationLogger.Instance.Log($"Error occured while generating credentials for {GetAuthenticationInfoKey(missingAuthenticationInfo)}", ex, ReportLevelType.Error);
            }
            catch (OnNameResolutionFailureException ex)
            {
                AuthenticationLogger.Instance.Log($"Error occured while generating credentials for {GetAuthenticationInfoKey(missingAuthenticationInfo)}", ex, ReportLevelType.Error);
                // Rethrown unchanged and without counting an attempt. The main loop catches it and
                // moves on to the next row.
                throw;
            }
            catch (Exception ex)
            {
               
                if (GetCurrentAuthenticationAttemptCount(missingAuthenticationInfo) == MAX_AUTHENTICATION_ATTEMPT_COUNT)
                {
                    CustomMessageBox.Show(ex.Message, true, "ValvaRo");
                }
                AddAuthenticationErrorMessageToDictionary(missingAuthenticationInfo, ex);
                IncrementAuthenticationAttemptCount(missingAuthenticationInfo);
                AuthenticationLogger.Instance.Log($"Error occured while getting authToken for {GetAuthenticationInfoKey(missingAuthenticationInfo)}. Skipping to next resource", ex, ReportLevelType.Error);
            }
            return false;
        }

        /// <summary>
        /// Prompts for new credentials through the row's manager and converts them into
        /// ICredentials via the ref parameter. It returns false, after counting an attempt, when
        /// the user name comes back empty or when a counted failure is caught. Cancel and name
        /// resolution are handled as in the token method.
        /// </summary>
        private static bool GenerateCredentialsForMissingAuthenticationInfo(IAuthenticationInfo missingAuthenticationInfo, ICredentialManager credentialManager, ref ICredentials missingCredentials)
        {
            try
            {
                // The prompt receives the 1-based number of the upcoming attempt and the last
                // stored error. Example: after one failure the count is 1, so the prompt is told
                // this is attempt 2 along with the previous error text, or an empty string if none
                // was stored.
                int authenticate_attempt_count = GetCurrentAuthenticationAttemptCount(missingAuthenticationInfo);
                string lastErrorMessage = GetErrorMessageFromDictionary(missingAuthenticationInfo);
                var creds = credentialManager.GenerateCredentials(missingAuthenticationInfo.CredentialSourceName, authenticate_attempt_count + 1, lastErrorMessage);
                // An empty user name is treated as a failed attempt.
                if (string.IsNullOrEmpty(creds.UserName))
                {
                    IncrementAuthenticationAttemptCount(missingAuthenticationInfo);
                    AuthenticationLogger.Instance.Log($"Error occured while generating credentials for {GetAuthenticationInfoKey(missingAuthenticationInfo)}", "credential user name empty", ReportLevelType.Error);
                    return false;
                }
                // Only a non-empty user name reaches this point. The generated credentials are
                // passed back to the manager, which turns them into the ICredentials used for the
                // token request.
                missingCredentials = credentialManager.FetchCredentials(creds);
                return true;
            }
            catch (IdcrlException ex)
            {
                IncrementAuthenticationAttemptCount(missingAuthenticationInfo);
                AddAuthenticationErrorMessageToDictionary(missingAuthenticationInfo, ex);
                AuthenticationLogger.Instance.Log($"Error generating credentials for {GetAuthenticationInfoKey(missingAuthenticationInfo)}", ex, ReportLevelType.Error);
                // Asks at exactly the limit, and a confirmed retry removes the counter, as in the
                // token method.
                if (GetCurrentAuthenticationAttemptCount(missingAuthenticationInfo) == MAX_AUTHENTICATION_ATTEMPT_COUNT)
                {
                    bool result = CustomMessageBox.Show(String.Format("Sign-in failed after {0} attempts.\n\nError:{1}", MAX_AUTHENTICATION_ATTEMPT_COUNT, ex.Message), true, true, true, "ValvaRo");
                    if (result)
                    {
                        RemoveAuthenticationAttemptCounter(missingAuthenticationInfo);
                    }
                }
            }
            catch (OnDialogCancelException ex)
            {
                // Cancelling the sign-in prompt pushes the count to at least the limit, so the row
                // is not prompted again while this process runs.
                IncrementAuthenticationAttemptCount(missingAuthenticationInfo, MAX_AUTHENTICATION_ATTEMPT_COUNT);
                CustomMessageBox.Show($"You will be prompted for\n{missingAuthenticationInfo.CredentialSourceName}\nthe next time you restart Outlook", true, "ValvaRo - Sign-in credentials", MessageBoxIcon.Warning);
                AuthenticationLogger.Instance.Log($"Error occured while generating credentials for {GetAuthenticationInfoKey(missingAuthenticationInfo)}", ex, ReportLevelType.Error);
            }
            catch (OnNameResolutionFailureException ex)
            {
                AuthenticationLogger.Instance.Log($"Error occured while generating credentials for {GetAuthenticationInfoKey(missingAuthenticationInfo)}", ex, ReportLevelType.Warning);
                throw;
            }
            catch (Exception ex)
            {
                IncrementAuthenticationAttemptCount(missingAuthenticationInfo);
                AddAuthenticationErrorMessageToDictionary(missingAuthenticationInfo, ex);
                // The error text is shown only when this failure brings the count to exactly the
                // limit.
                if (GetCurrentAuthenticationAttemptCount(missingAuthenticationInfo) == MAX_AUTHENTICATION_ATTEMPT_COUNT)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
                AuthenticationLogger.Instance.Log($"Error occured while generating credentials for {GetAuthenticationInfoKey(missingAuthenticationInfo)}", ex, ReportLevelType.Critical);
            }
            return false;
        }

        /// <summary>
        /// Returns the first manager whose Protocol equals the row's protocol, ignoring case, so
        /// registration order decides which manager wins if two share a protocol. A null result is
        /// logged at critical level.
        /// </summary>
        private static ICredentialManager GetCredentialManager(List<ICredentialManager> credentialManagers, IAuthenticationInfo missingAuthenticationInfo)
        {
           ICredentialManager credentialManager = credentialManagers.FirstOrDefault(c => string.Equals(c.Protocol, missingAuthenticationInfo.Protocol, StringComparison.OrdinalIgnoreCase));
           if (credentialManager == null)
           {
               AuthenticationLogger.Instance.Log($"Unable to find credential manager for {GetAuthenticationInfoKey(missingAuthenticationInfo)} ", missingAuthenticationInfo.Protocol, ReportLevelType.Critical);
           }
           return credentialManager;
        }

        /// <summary>
        /// Exactly one SharePoint manager is registered, the PnP one or the classic one depending
        /// on the setting. The ViewPoint and Qeep managers are always added. The others depend on
        /// integration or feature flags.
        /// </summary>
        private static List<ICredentialManager> GetCredentialManagers()
        {
            var credentialManagers = new List<ICredentialManager>();

            if (UserSettings.EnableSharePointPnPAuthentication)
            {
                credentialManagers.Add(new SharePointPnPCredentialManager());
            }
            else
            {
                credentialManagers.Add(new SharePointCredentialManager());
            }

            if (UserSettings.EnableProcoreIntegration)
            {
                credentialManagers.Add(new ProcoreCredentialManager());
            }

            credentialManagers.Add(new ViewPointCredentialManager());

            if (UserSettings.EnableSynergyIntegration)
            {
                credentialManagers.Add(new SynergyCredentialManager());
            }

            if (UserSettings.EnableQuatatorIntegration)
            {
                credentialManagers.Add(new QuatatorCredentialManager());
            }

            // One graph manager serves every graph-based feature, so it is added when any of those
            // flags is on, NowMode included.
            if (UserSettings.EnableCloudLocationsSync || UserSettings.DiscoverSharePointLocations ||
                UserSettings.AllowCentralMetadataStoreIndexing || UserSettings.SharepointMetadataPopulatorEnabled || UserSettings.CentralIndexUploadEnabled || UserSettings.CentralIndexIndexerProjectwiseEnabled ||
                UserSettings.HybridSearchEnabled || UserSettings.GraphSharepointScanningEnabled ||
                UserSettings.Nowmode)
            {
                credentialManagers.Add(new GraphCredentialManager());
            }

            if (UserSettings.EnableSharePointGraphAuthentication)
            {
                credentialManagers.Add(new SharepointGraphCredentialManager());
            }

            if (UserSettings.DiscoverTeamsLocations)
            {
                credentialManagers.Add(new TeamsCredentialManager());
            }

            if (UserSettings.EnableExchangeMigration)
            {
                credentialManagers.Add(new ExchangeCredentialManager());
            }

            if (UserSettings.EnableMIPSDK)
            {
                credentialManagers.Add(new MIPCredentialManager());
            }

            // Added only when the integration is enabled and a client id is configured.
            if (UserSettings.EnableHuddleIntegration && !string.IsNullOrEmpty(UserSettings.HuddleClientId))
            {
                credentialManagers.Add(new HuddleCredentialManager());
            }

            if (UserSettings.EnableCyredorPDEFavourites)
            {
                credentialManagers.Add(new CyredorPDECredentialManager());
            }

            credentialManagers.Add(new QeepCredentialManager());

            return credentialManagers;
        }

        /// <summary>
        /// Opens a new store on every call. Only the first call in the process asks the store to
        /// create or upgrade the database; the flag is then set for later calls.
        /// </summary>
        private static IAuthenticationInfoStore GetAuthenticationInfoStore()
        {
            if (!authenticationDatabaseExists)
            {
                AuthenticationLogger.Instance.Log("About to create or upgrade authentication database");
            }

            AuthenticationInfoStore authenticationInfoStore = new AuthenticationInfoStore(!authenticationDatabaseExists);
            authenticationDatabaseExists = true;

            return authenticationInfoStore;
        }

        /// <summary>
        /// Builds the per-row key used by the logs and both dictionaries. Example: protocol
        /// "SharePoint" and name "tenant.sharepoint.com" give "SharePoint:tenant.sharepoint.com".
        /// </summary>
        private static string GetAuthenticationInfoKey(IAuthenticationInfo authenticationInfo)
        {
            return authenticationInfo.Protocol + ":" + authenticationInfo.CredentialSourceName;
        }

        /// <summary>
        /// True once a row has used up its attempts, including when a cancel added the full limit
        /// at once.
        /// </summary>
        private static bool HasAuthentcationAttemptExceeded(IAuthenticationInfo authenticationInfo)
        {
            int count = GetCurrentAuthenticationAttemptCount(authenticationInfo);
            return count >= MAX_AUTHENTICATION_ATTEMPT_COUNT;
        }
        
        /// <summary>
        /// Finds any existing entry by a linear scan that ignores case, then stores the sum under
        /// the lowercased key. Example: a first failure for "SharePoint:Tenant" writes
        /// "sharepoint:tenant" = 1, and a cancel afterwards makes it 1 + 3 = 4. A missing entry
        /// shows up as the default pair, whose key is null.
        /// </summary>
        private static void IncrementAuthenticationAttemptCount(IAuthenticationInfo authenticationInfo, int countIncrement = 1)
        {
            string authenticationAttemptDictionaryKey = GetAuthenticationInfoKey(authenticationInfo);
            KeyValuePair<string, int> pair = authenticationAttemptDictionary.FirstOrDefault(
                item => string.Equals(item.Key, authenticationAttemptDictionaryKey, StringComparison.OrdinalIgnoreCase));
            authenticationAttemptDictionary[authenticationAttemptDictionaryKey.ToLower()] = pair.Equals(default(KeyValuePair<string, int>)) ? countIncrement : pair.Value + countIncrement;
        }

        /// <summary>
        /// Removes the entry found by the case-insensitive scan, using its actual stored key. A
        /// missing entry is ignored.
        /// </summary>
        private static void RemoveAuthenticationAttemptCounter(IAuthenticationInfo authenticationInfo)
        {
            string authenticationAttemptDictionaryKey = GetAuthenticationInfoKey(authenticationInfo);
            KeyValuePair<string, int> pair = authenticationAttemptDictionary.FirstOrDefault(
                item => string.Equals(item.Key, authenticationAttemptDictionaryKey, StringComparison.OrdinalIgnoreCase));
            if (!pair.Equals(default(KeyValuePair<string, int>)))
            {
                authenticationAttemptDictionary.Remove(pair.Key);
            }
        }

        /// <summary>
        /// Returns 0 for a row that has never failed or whose counter was removed.
        /// </summary>
        private static int GetCurrentAuthenticationAttemptCount(IAuthenticationInfo authenticationInfo)
        {
            string authenticationAttemptDictionaryKey = GetAuthenticationInfoKey(authenticationInfo);
            KeyValuePair<string, int> pair = authenticationAttemptDictionary.FirstOrDefault(
                item => string.Equals(item.Key, authenticationAttemptDictionaryKey, StringComparison.OrdinalIgnoreCase));
            if (!pair.Equals(default(KeyValuePair<string, int>)))
            {
                return pair.Value;
            }
            return 0;
        }
        
        /// <summary>
        /// Overwrites any earlier message for the row, so only the most recent error is kept. For a
        /// fault with detail, the text becomes the message followed by " Fault code " and the
        /// detail's Number.
        /// </summary>
        private static void AddAuthenticationErrorMessageToDictionary(IAuthenticationInfo authenticationInfo, Exception authException)
        {
            string authenticationErrorDictionaryKey = GetAuthenticationInfoKey(authenticationInfo);
            string authenticationErrorMessage = authException.Message;

            if (authException is FaultException<FaultInfo>)
            {
                FaultException<FaultInfo> fex = authException as FaultException<FaultInfo>;
                authenticationErrorMessage = fex.Detail != null ? authException.Message + " Fault code " + fex.Detail.Number : authException.Message;
            }
            
            authenticationErrorDictionary[authenticationErrorDictionaryKey.ToLower()] = authenticationErrorMessage;
        }

        /// <summary>
        /// Drops the stored error for a row, locating it with the same case-insensitive scan used
        /// by the lookups.
        /// </summary>
        private static void RemoveErrorMessageFromDictionary(IAuthenticationInfo authenticationInfo)
        {
            string authenticationErrorDictionaryKey = GetAuthenticationInfoKey(authenticationInfo);
            KeyValuePair<string, string> keyValue = authenticationErrorDictionary.FirstOrDefault(
                item => string.Equals(item.Key, authenticationErrorDictionaryKey, StringComparison.OrdinalIgnoreCase));
            if (!keyValue.Equals(default(KeyValuePair<string, string>)))
            {
                authenticationErrorDictionary.Remove(keyValue.Key);
            }
        }

        /// <summary>
        /// Returns an empty string when no error is stored, which is what a first prompt receives.
        /// </summary>
        private static string GetErrorMessageFromDictionary(IAuthenticationInfo authenticationInfo)
        {
            string authenticationErrorDictionaryKey = GetAuthenticationInfoKey(authenticationInfo);
            KeyValuePair<string, string> keyValue = authenticationErrorDictionary.FirstOrDefault(
                item => string.Equals(item.Key, authenticationErrorDictionaryKey, StringComparison.OrdinalIgnoreCase));
            if (!keyValue.Equals(default(KeyValuePair<string, string>)))
            {
                return keyValue.Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Only SharePoint-protocol rows can count as on-premises. A name that is not a
        /// sharepoint.com address marks the row as on-premises.
        /// </summary>
        private static bool IsSharepointOnPremisesSite(IAuthenticationInfo authenticationInfo)
        {
            if (string.Equals(authenticationInfo.Protocol, "sharepoint", StringComparison.OrdinalIgnoreCase) && !IsSharepointOnlineSite(authenticationInfo.CredentialSourceName))
            {
                return true;
            }
            return false;
        }

        private static bool IsSharepointOnlineSite(string siteUrl)
        {
            Uri uri = new Uri(siteUrl.StartsWith("https", StringComparison.OrdinalIgnoreCase) ? siteUrl : $"https://{siteUrl}");
            if (uri.AbsoluteUri.IndexOf("sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each path loader opens its own Stores instance and disposes it after reading the visible
        /// collection paths of one collection type.
        /// </summary>
        public static List<string> GetLoadedSharepointCollectionPaths()
        {
            using (Stores stores = new Stores())
            {
                return stores.GetVisibleCollectionPaths("sharepointcollection");
            }
        }

        public static List<string> GetLoadedViewpointCollectionPaths()
        {
            using (Stores stores = new Stores())
            {
                return stores.GetVisibleCollectionPaths("viewpointcollection");
            }
        }

        public static List<string> GetLoadedProcoreCollectionPaths()
        {
            using (Stores stores = new Stores())
            {
                return stores.GetVisibleCollectionPaths("procorecollection");
            }
        }

        public static List<string> GetLoadedSynergyCollectionPaths()
        {
            using (Stores stores = new Stores())
            {
                return stores.GetVisibleCollectionPaths("synergycollection");
            }
        }

        public static List<string> GetLoadedQuatatorCollectionPaths()
        {
            using (Stores stores = new Stores())
            {
                return stores.GetVisibleCollectionPaths("quatatorcollection");
            }
        }

        /// <summary>
        /// Returns at most one entry, the configured server path. A SystemException while reading
        /// it yields an empty list, so no Qeep row is then kept by its collection check.
        /// </summary>
        public static List<string> GetLoadedQeepCollectionPaths()
        {
            List<string> qeepServerPaths = new List<string>();
            using (Stores stores = new Stores())
            {
                try
                {
                    qeepServerPaths.Add(stores.QeepServer());
                }
                catch (System.SystemException)
                {
                }               
            }

            return qeepServerPaths;
        }
    }
}
