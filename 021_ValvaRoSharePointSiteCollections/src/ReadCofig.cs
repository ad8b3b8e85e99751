/*
 * Holds the tenant admin URL and the host site collection URL as static, settable values. Both are
 * read from user settings once, when the type is first used. The host URL is the admin URL with
 * every "-admin" removed, so a host named x-admin.y becomes x.y, and an empty setting gives an
 * empty host URL.
 */
namespace ValvaRo.SharePointSiteCollections
{
    using global::Common.Registry;

    /// <summary>
    /// The class Read Config.
    /// </summary>
    public static class ReadCofig
    {
        #region Private variables
        /// <summary>
        /// private variable.
        /// </summary>
        private static string sharePointTenantAdminSiteURL = UserSettings.SharePointTenantAdminSiteURL;

        /// <summary>
        /// private variable sharePointHostSiteURL.
        /// </summary>
        private static string sharePointHostSiteCollectionURL = string.IsNullOrEmpty(UserSettings.SharePointTenantAdminSiteURL) ?
                                                                string.Empty : UserSettings.SharePointTenantAdminSiteURL.Replace("-admin", "");
        #endregion

        #region Properties
        /// <summary>
        /// Getting SharePointHostSiteURL.
        /// </summary>
        public static string hostSiteCollectionURL
        {
            get
            {
                return sharePointHostSiteCollectionURL;
            }
            // Setting the host URL leaves the admin URL unchanged; after initialization the two
            // values are independent.
            set
            {
                sharePointHostSiteCollectionURL = value;
            }
        }

        /// <summary>
        /// Getting SharePointTenantAdminSiteURL.
        /// </summary>
        public static string tenantAdminSiteURL
        {
            get
            {
                return sharePointTenantAdminSiteURL;
            }
            // Setting the admin URL does not recompute the host URL, so callers that change one
            // must also set the other.
            set
            {
                sharePointTenantAdminSiteURL = value;
            }
        }
        #endregion
    }
}
