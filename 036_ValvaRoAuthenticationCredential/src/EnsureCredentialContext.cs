/*
 * An internal holder with a single settable IAuthenticationInfoStore reference and no behaviour.
 */
namespace ValvaRo.Authentication.Credential
{
    internal sealed class EnsureCredentialContext
    {
        public IAuthenticationInfoStore Store { get; set; }
    }
}
