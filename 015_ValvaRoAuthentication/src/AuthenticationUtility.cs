/*
 * Exposes the user setting that switches the credential manager on.
 */
using Common.Registry;

namespace ValvaRo.Authentication
{
    public class AuthenticationUtility
    {
        public static bool IsCredManagerEnabled { get => UserSettings.EnableCredentialManager; }
    }
}
