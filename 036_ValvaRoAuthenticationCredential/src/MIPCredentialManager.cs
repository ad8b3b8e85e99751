using Common.Registry;

namespace ValvaRo.Authentication.Credential
{
    /// <summary>
    /// Token for the Microsoft Information Protection SDK, stored under "mip" (read by ValvaRo.MIP's auth delegate).
    /// </summary>
    public class MIPCredentialManager : GraphCredentialManagerBase
    {
        public MIPCredentialManager()
            : base("MIP")
        {
            // The MIP application's id, as ValvaRo.MIP registers it; blank falls back to the built-in id.
            string id = UserSettings.MIPAppId;
            if (string.IsNullOrWhiteSpace(id))
                id = "00000000-0000-0000-0000-000000000000";

            clientId = id;
            scopes = new[] { "https://aadrm.com/user_impersonation" };
            title = "MIP Authentication";
            // The row is named "MIP", not after a host.
            performHostnameCheck = false;
        }
    }
}
