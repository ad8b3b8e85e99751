namespace ValvaRo.Authentication.Credential
{
    using System;

    /// <summary>
    /// Decision gate for which cached credential rows are eligible for automatic refresh
    /// when now-mode auto refresh is enabled.
    /// </summary>
    internal static class NowModeCredentialGate
    {
        /// <summary>
        /// Identifies which rule made a row refreshable, so callers can tell a now-mode tenant
        /// match from a tenant-site match.
        /// </summary>
        internal enum NowModeRefreshBranch
        {
            NowModeTenant,
            TenantSiteForSharePointBrowser
        }

        /// <summary>
        /// True if <paramref name="info" /> is a cached graph credential row whose tenant prefix
        /// matches either <paramref name="nowModeTenantSetting" /> or any entry in the
        /// comma-separated <paramref name="tenantSiteSetting" /> config string.
        /// </summary>
        /// <param name="info">Cached credential row.</param>
        /// <param name="nowModeEnabled">Whether now-mode auto refresh is enabled.</param>
        /// <param name="nowModeTenantSetting">Now-mode tenant setting.</param>
        /// <param name="tenantSiteSetting">Comma-separated list of tenant site URLs.</param>
        /// <returns><c>true</c> when either branch matches.</returns>
        public static bool IsNowModeRefreshable(
            IAuthenticationInfo info,
            bool nowModeEnabled,
            string nowModeTenantSetting,
            string tenantSiteSetting)
        {
            return GetMatchedBranch(info, nowModeEnabled, nowModeTenantSetting, tenantSiteSetting).HasValue;
        }

        /// <summary>
        /// Two-branch match. Returns null when nothing matches.
        /// </summary>
        internal static NowModeRefreshBranch? GetMatchedBranch(
            IAuthenticationInfo info,
            bool nowModeEnabled,
            string nowModeTenantSetting,
            string tenantSiteSetting)
        {
            // With now-mode disabled nothing is refreshable, regardless of either setting.
            if (!nowModeEnabled)
            {
                return null;
            }

            // Only graph rows qualify. info.Protocol must be non-null or this throws.
            if (!info.Protocol.Equals("graph", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // The now-mode tenant is checked first, so a row matching both settings reports
            // NowModeTenant.
            if (MatchesNowModeTenantBranch(info, nowModeTenantSetting))
            {
                return NowModeRefreshBranch.NowModeTenant;
            }

            if (MatchesConfiguredTenantSiteBranch(info, tenantSiteSetting))
            {
                return NowModeRefreshBranch.TenantSiteForSharePointBrowser;
            }

            return null;
        }

        /// <summary>
        /// Single-value match against the tenant domain prefix (the part before the first ".").
        /// </summary>
        private static bool MatchesNowModeTenantBranch(IAuthenticationInfo info, string nowModeTenantSetting)
        {
            var nowModeTenant = (nowModeTenantSetting ?? string.Empty).Trim();

            var dotIndex = nowModeTenant.IndexOf('.');
            // Requires dotIndex > 0: a setting starting with "." is kept whole. For example,
            // "contoso.sharepoint.com" becomes "contoso".
            if (dotIndex > 0)
            {
                nowModeTenant = nowModeTenant.Substring(0, dotIndex);
            }

            // The trailing "." stops partial matches. With prefix "contoso",
            // "contoso.sharepoint.com" matches but "contosoltd.sharepoint.com" does not. An empty
            // setting never matches.
            return nowModeTenant.Length > 0
                && info.CredentialSourceName != null
                && info.CredentialSourceName.StartsWith(nowModeTenant + ".", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Walk the comma-separated tenant site list. Each entry is normalised to its
        /// first hostname segment via <see cref="DeriveTenantPrefix" /> and then matched
        /// against the cache key using the "&lt;prefix&gt;." boundary rule.
        /// </summary>
        private static bool MatchesConfiguredTenantSiteBranch(IAuthenticationInfo info, string tenantSiteSetting)
        {
            if (info.CredentialSourceName == null)
            {
                return false;
            }

            var entries = (tenantSiteSetting ?? string.Empty).Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var entry in entries)
            {
                var prefix = DeriveTenantPrefix(entry);
                if (string.IsNullOrEmpty(prefix))
                {
                    continue;
                }

                if (info.CredentialSourceName.StartsWith(prefix + ".", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Strips "https://" or "http://", drops anything after the first "/", then takes
        /// the segment before the first ".". Returns <see cref="string.Empty" /> for
        /// empty/whitespace input.
        /// </summary>
        internal static string DeriveTenantPrefix(string tenantSiteEntry)
        {
            if (string.IsNullOrWhiteSpace(tenantSiteEntry))
            {
                return string.Empty;
            }

            var entry = tenantSiteEntry.Trim();

            if (entry.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                entry = entry.Substring("https://".Length);
            }
            else if (entry.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                entry = entry.Substring("http://".Length);
            }

            var slashIndex = entry.IndexOf('/');
            // A path is cut off before looking for the dot, so dots in the path cannot shorten the
            // prefix. For example, "host/a.b" gives "host".
            if (slashIndex >= 0)
            {
                entry = entry.Substring(0, slashIndex);
            }

            if (entry.Length == 0)
            {
                return string.Empty;
            }

            var dotIndex = entry.IndexOf('.');
            if (dotIndex < 0)
            {
                // A dotless host is returned whole and matched as "<host>."
                return entry;
            }

            return entry.Substring(0, dotIndex);
        }
    }
}
