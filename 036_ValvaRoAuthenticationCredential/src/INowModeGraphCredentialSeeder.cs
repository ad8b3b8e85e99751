/*
 * Declares one method that returns an EnsureCredentialOutcome for a resource identifier.
 */
namespace ValvaRo.Authentication.Credential
{
    public interface INowModeGraphCredentialSeeder
    {
        EnsureCredentialOutcome EnsureCredential(string resourceIdentifier);
    }
}
