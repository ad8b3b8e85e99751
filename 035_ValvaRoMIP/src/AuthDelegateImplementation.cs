/*
 * Supplies access tokens to the MIP SDK from the shared ValvaRo authentication provider. A
 * cancelled sign-in becomes a MIPTokenNotProvidedException whose message is the marker that
 * Protection.Unprotect looks for.
 */
using ValvaRo.Authentication;
using Microsoft.InformationProtection;

namespace ValvaRo.MIP
{
    public class AuthDelegateImplementation : IAuthDelegate
    {
        public const string VALVARO_MIP_TOKEN_UNAVAILABLE = "VALVARO_MIP_TOKEN_UNAVAILABLE";

        public string AcquireToken(Identity identity, string authority, string resource, string claims)
        {
            IAuthenticationInfo authenticationInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo("MIP", "mip");
            
            // Only Cancelled is handled; any other status returns the token string as is.
            if (authenticationInfo.Status == AuthenticationInfoStatus.Cancelled)
            {
                throw new MIPTokenNotProvidedException(VALVARO_MIP_TOKEN_UNAVAILABLE);
            }

            return authenticationInfo.AuthenticationTokenAsString;
        }
    }
}
