/*
 * Hands out authentication records for a source name and protocol, backed by the SQLite store, so
 * that each one returned is either usable or marked Unavailable. A lookup that finds nothing
 * inserts an Unavailable placeholder. An Available record whose expiry has passed, or a Synergy
 * record with no expiry, is reset to Unavailable. The list and force-reset calls both go through
 * the single-record lookup, so the same rules apply to them.
 */
using System;
using System.Collections.Generic;
using ValvaRo.Common.Native;
using Pellenex.Diagnostics;

namespace ValvaRo.Authentication
{
    /// <summary>
    /// Default implementation of the <see cref="IAuthenticationInfoProvider"/> interface.
    /// </summary>
    public class AuthenticationInfoProvider : IAuthenticationInfoProvider
    {
        #region PRIVATE

        /// <summary>
        /// Name of the registered message that is broadcast after a row is created or reset by the
        /// lookup.
        /// </summary>
        private static string WM_COLLECTIONS_UPDATE = "ValvaRo-Collections-Update";

        /// <summary>
        /// Maintains an instace of <see cref="IAuthenticationInfoStore"/>
        /// </summary>
        private readonly IAuthenticationInfoStore authenticationInfoStore;

        #endregion

        /// <summary>
        /// Gets <see cref="IAuthenticationInfoProvider"/> instance
        /// </summary>
        public static IAuthenticationInfoProvider Instance
        {
            get
            {
                // Each access builds a fresh provider with its own store; no instance is shared
                // between callers.
                return new AuthenticationInfoProvider();
            }
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="AuthenticationInfoProvider"/> class from being created.
        /// </summary>
        private AuthenticationInfoProvider()
        {
            // The parameterless store constructor does not create or upgrade the database, so the
            // AuthInfo table must already exist, for example from a store built with true.
            this.authenticationInfoStore = new AuthenticationInfoStore();
        }

        /// <summary>
        /// Authentication info is returned if it is found in the database; otherwise it is created first.
        /// </summary>
        /// <param name="credentialSourceName"></param>
        /// <param name="protocol"></param>
        /// <returns></returns>
        public IAuthenticationInfo GetAuthenticationInfo(string credentialSourceName, string protocol)
        {
            // The store compares both keys in lower case and maps -my and -admin SharePoint-family
            // names onto the main site, so such variants reach the same row; null means no row
            // matched.
            IAuthenticationInfo authenticationInfo = authenticationInfoStore.GetAuthenticationInfo(credentialSourceName, protocol);
            if (authenticationInfo == null)
            {
                AuthenticationLogger.Instance.Log($"AuthenticationInfo not found for {protocol}:{credentialSourceName}",
                    "about to create", Pellenex.Diagnostics.ReportLevelType.Information);
                // The new row starts Unavailable with no token, so callers can see that it needs
                // credentials.
                authenticationInfo = CreateAuthenticationInfo(credentialSourceName, protocol);
                ValvaRo.Common.Native.Wrappers.BroadcastRegisteredMessage(WM_COLLECTIONS_UPDATE);
            }

            // Unavailable records are returned unchanged; only Available ones are checked for
            // staleness.
            if (authenticationInfo.Status == AuthenticationInfoStatus.Available)
            {
                if (authenticationInfo.ExpiresOn != null)
                {
                    // The stored time is converted to UTC before comparing, and an expiry equal to
                    // now counts as expired: an expiry of 12:00 UTC checked at 12:00 UTC triggers
                    // a reset.
                    if (((DateTime)authenticationInfo.ExpiresOn).ToUniversalTime() <= DateTime.UtcNow)
                    {
                        AuthenticationLogger.Instance.Log($"AuthenticationInfo expired for {protocol}:{credentialSourceName}.",
                            "about to reset", Pellenex.Diagnostics.ReportLevelType.Information);
                        authenticationInfo = ResetAuthenticationInfo(authenticationInfo);
                        ValvaRo.Common.Native.Wrappers.BroadcastRegisteredMessage(WM_COLLECTIONS_UPDATE);
                    }
                }
                // Synergy records must carry an expiry; the stored protocol is compared ignoring
                // case. After an expiry reset the reread record still holds its expiry, so this
                // branch does not reset it a second time.
                if (authenticationInfo.Protocol.Equals("Synergy", System.StringComparison.OrdinalIgnoreCase))
                {
                    if (authenticationInfo.ExpiresOn == null)
                    {
                        AuthenticationLogger.Instance.Log($"AuthenticationInfo available but expiry date unavailable for {protocol}:{credentialSourceName}.",
                            "about to reset", Pellenex.Diagnostics.ReportLevelType.Information);
                        authenticationInfo = ResetAuthenticationInfo(authenticationInfo);
                        ValvaRo.Common.Native.Wrappers.BroadcastRegisteredMessage(WM_COLLECTIONS_UPDATE);
                    }
                }
            }
            return authenticationInfo;
        }

        /// <summary>
        /// List of all available authentication info in the database.
        /// </summary>
        /// <returns></returns>
        public IList<IAuthenticationInfo> GetAuthenticationInfoList(string protocol)
        {
            IList<IAuthenticationInfo> authenticationInfoList = new List<IAuthenticationInfo>();

            IList<IAuthenticationInfo> cachedAuthenticationInfoList = authenticationInfoStore.GetAuthenticationInfoList(protocol);
            foreach (IAuthenticationInfo credentialKey in cachedAuthenticationInfoList)
            {
                // Each row is fetched again through GetAuthenticationInfo with its own stored name
                // and protocol, so expired rows are reset and broadcast while listing.
                IAuthenticationInfo authenticationInfo = this.GetAuthenticationInfo(credentialKey.CredentialSourceName, credentialKey.Protocol);
                authenticationInfoList.Add(authenticationInfo);
            }

            return authenticationInfoList;
        }

        /// <summary>
        /// Runs the normal lookup first, which may create the row or reset it already, then marks
        /// it Unavailable whatever its expiry; no broadcast follows this final reset.
        /// </summary>
        public IAuthenticationInfo ForceResetAuthenticationInfo(string credentialSourceName, string protocol)
        {
            AuthenticationLogger.Instance.Log($"Force resetting AuthenticatioInfo for {protocol}:{credentialSourceName}.",
                       "about to reset", Pellenex.Diagnostics.ReportLevelType.Information);
            var authenticationInfo = this.GetAuthenticationInfo(credentialSourceName, protocol);
            return this.ResetAuthenticationInfo(authenticationInfo);
        }


        #region PRIVATE METHODS

        private IAuthenticationInfo CreateAuthenticationInfo(string credentialSourceName, string protocol)
        {
            AuthenticationLogger.Instance.Log($"Creating AuthenticatioInfo for {protocol}:{credentialSourceName}.", 
                                              "creating", ReportLevelType.Information);
            IAuthenticationInfo authenticationInfo = new AuthenticationInfo
            {
                Protocol = protocol,
                CredentialSourceName = credentialSourceName,
                AuthenticationToken = null,
                Status = AuthenticationInfoStatus.Unavailable
            };
            // INSERT OR IGNORE leaves an existing row with the same name and protocol untouched;
            // the reread returns the stored row with its database-assigned Id.
            authenticationInfoStore.CreateAuthenticationInfo(authenticationInfo);
            authenticationInfo = authenticationInfoStore.GetAuthenticationInfo(credentialSourceName, protocol);
            return authenticationInfo;
        }

        private IAuthenticationInfo ResetAuthenticationInfo(IAuthenticationInfo authenticationInfo)
        {
            AuthenticationLogger.Instance.Log($"Resetting AuthenticatioInfo for {authenticationInfo.Protocol}:{authenticationInfo.CredentialSourceName}.",
                           "resetting", Pellenex.Diagnostics.ReportLevelType.Information);
            // Only Status changes; tokens and expiry are written back unchanged, and the update
            // matches on Id, so the record must have come from the store.
            authenticationInfo.Status = AuthenticationInfoStatus.Unavailable;
            authenticationInfoStore.UpdateAuthenticationInfo(authenticationInfo);
            // Rereading returns the stored state rather than the caller's object.
            authenticationInfo = authenticationInfoStore.GetAuthenticationInfo(
            authenticationInfo.CredentialSourceName, authenticationInfo.Protocol);
            return authenticationInfo;
        }

        #endregion

    }
}
