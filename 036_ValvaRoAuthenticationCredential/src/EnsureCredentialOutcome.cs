/*
 * Lists the outcomes a credential-ensuring call can report, each fixed to an explicit integer
 * value.
 */
namespace ValvaRo.Authentication.Credential
{
    public enum EnsureCredentialOutcome
    {
        AlreadyAvailable = 0,
        AwaitingRefresh = 1,
        Created = 2,
        Failed = 3,
        NoTenant = 4,
        Repaired = 5,
        SignInInProgress = 6,
        SignInPending = 7,
        BlindRefreshAttempted = 8,
    }
}
