/**************** Class  : UserProfile *******************/
/*Description : Manages the user authentication profile   */
/*************************************************/


#region Using Directives

using ValvaRo.Authentication;

#endregion

namespace ValvaRo.Viewpoint
{
    /// <summary>
    /// A class to manage users authentication profile
    /// </summary>
    public class UserProfile
    {
        /// <summary>
        /// Returns the stored token whatever its status, and reports whether that status is Valid.
        /// </summary>
        public static bool AuthenticateFromStore(string serverUriPath, out string token)
        {
            var authInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo("ViewPoint", "viewpoint");
            token = authInfo.AuthenticationTokenAsString;
            bool isvalid = authInfo.Status == AuthenticationInfoStatus.Valid;
            if (!isvalid)
            {
                // Invalid stored info is force-reset before false is returned, so the failed state
                // is not kept.
                AuthenticationInfoProvider.Instance.ForceResetAuthenticationInfo("ViewPoint", "viewpoint");
            }
            return isvalid;
        }
    }
}
