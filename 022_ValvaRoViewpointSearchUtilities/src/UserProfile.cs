/*
 * Forces a reset of the stored authentication entry for "ViewPoint" and "viewpoint" through the
 * shared AuthenticationInfoProvider instance.
 */
using ValvaRo.Authentication;

namespace ValvaRo.Viewpoint.SearchUtilities
{
    public static class UserProfile
    {
        public static void ResetAuthentication()
        {
            AuthenticationInfoProvider.Instance.ForceResetAuthenticationInfo("ViewPoint", "viewpoint");
        }
    }
}
