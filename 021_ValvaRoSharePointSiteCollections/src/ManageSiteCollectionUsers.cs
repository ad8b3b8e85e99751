/*
 * Adds a user to, or removes a user from, a named group on a given site collection; each call
 * opens and disposes its own authenticated context. SharePoint errors are not caught here and
 * reach the caller.
 */
namespace ValvaRo.SharePointSiteCollections
{
    using ValvaRo.SharePointSiteCollections.Logger;
    using Microsoft.SharePoint.Client;

    /// <summary>
    /// The class manage site collection users.
    /// </summary>
    public class ManageSiteCollectionUsers
    {
        /// <summary>
        /// Adding users.
        /// </summary>
        /// <param name="siteCollectionUrl">siteCollectionUrl.</param>
        /// <param name="groupName">groupName.</param>
        /// <param name="userName">userName.</param>
        public static void AddUser(string siteCollectionUrl, string groupName, string userName)
        {
            SharePointSiteCollectionsLogger.Instance.Profile();
            CredentialsManager credentialsManager = new CredentialsManager(siteCollectionUrl);
            using (ClientContext clientContext = credentialsManager.GetClientContext())
            {
                Group members = clientContext.Web.SiteGroups.GetByName(groupName);
                // EnsureUser resolves the login and adds the user to the site if absent. It is
                // batched with the group lookup and the add, so one ExecuteQuery sends all three
                // steps.
                User toBeAdded = clientContext.Web.EnsureUser(userName);
                members.Users.AddUser(toBeAdded);
                clientContext.ExecuteQuery();
            }
        }

        #region To delete users from sharepoint security group
        /// <summary>
        /// Deleting users.
        /// </summary>
        /// <param name="groupName">groupName.</param>
        /// <param name="loginName">loginName.</param>
        /// <param name="siteCollectionUrl">siteCollectionUrl.</param>
        public static void DeleteUser(string groupName, string loginName, string siteCollectionUrl)
        {
            SharePointSiteCollectionsLogger.Instance.Profile();
            CredentialsManager credentialsManager = new CredentialsManager(siteCollectionUrl);
            using (ClientContext clientContext = credentialsManager.GetClientContext())
            {
                Group members = clientContext.Web.SiteGroups.GetByName(groupName);
                User oUser = clientContext.Web.EnsureUser(loginName);
                // The user is loaded and executed first because RemoveByLoginName needs the
                // resolved login string, which exists only after this round trip.
                clientContext.Load(oUser);
                clientContext.ExecuteQuery();

                // The group was never loaded; the reference from GetByName is resolved on the
                // server during this second query.
                members.Users.RemoveByLoginName(oUser.LoginName);
                clientContext.ExecuteQuery();
            }

        }
        #endregion
    }
}
