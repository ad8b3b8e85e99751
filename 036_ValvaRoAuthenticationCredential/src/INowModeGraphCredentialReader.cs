/*
 * Declares one method that maps a resource identifier to an id-token string.
 */
namespace ValvaRo.Authentication.Credential
{
    public interface INowModeGraphCredentialReader
    {
        string AcquireIdToken(string resourceIdentifier);
    }
}
