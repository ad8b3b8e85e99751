/*
 * Reads and resets the stored Quatator authentication entry through the shared authentication
 * provider.
 */
using ValvaRo.Authentication;
using Pellenex.Diagnostics;

namespace ValvaRo.Quatator
{
    public class UserProfile
    {
        #region Public Static Methods

        public static bool AuthenticateFromStore(out string token)
        {
            IAuthenticationInfo authenticationInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo("Quatator", "quatator");
            // The token is copied out whatever the status is, so callers may receive a token even
            // when the method returns false.
            token = authenticationInfo.AuthenticationTokenAsString;

            // Returns true only when the provider reports the stored information as Valid.
            return authenticationInfo.Status == AuthenticationInfoStatus.Valid;
        }

        public static void ResetAuthentication()
        {
            AuthenticationInfoProvider.Instance.ForceResetAuthenticationInfo("Quatator", "quatator");
        }

        #endregion
    }
}
