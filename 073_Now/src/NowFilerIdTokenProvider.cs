/*
 * Obtains an ID token for a tenant's SharePoint resource. It first reads the token silently
 * through the injected credential reader, and when that yields nothing it asks the injected seeder
 * to ensure a credential exists. Only an AlreadyAvailable seed outcome triggers a second read;
 * sign-in outcomes log a diagnostic and, once per process, a warning if the Nowmode setting is
 * off. A token that was obtained is parsed as a JWT only to log its validity window and account,
 * and a failure there never changes the returned value. Any other failure is logged and becomes a
 * null result.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using Common;
using Common.Registry;
using ValvaRo.Authentication.Credential;
using ValvaRo.Now.Filer;

internal sealed class NowFilerIdTokenProvider
{
    private readonly string _tenant;
    private readonly INowModeGraphCredentialReader _reader;
    private readonly INowModeGraphCredentialSeeder _seeder;
    private readonly Action<string> _diagnostics;
    /// <summary>
    /// Process-wide flag shared by all instances: 0 until the Nowmode-off warning has been logged,
    /// then 1, set atomically so concurrent callers log it at most once.
    /// </summary>
    private static int _nowModeOffWarned;

    internal NowFilerIdTokenProvider(
        string tenant,
        INowModeGraphCredentialReader reader,
        INowModeGraphCredentialSeeder seeder,
        Action<string>? diagnostics = null)
    {
        _tenant = tenant ?? throw new ArgumentNullException(nameof(tenant));
        _reader = reader ?? throw new ArgumentNullException(nameof(reader));
        _seeder = seeder ?? throw new ArgumentNullException(nameof(seeder));
        // Diagnostics is optional; when it is null, LogDiagnostic falls back to Util.Log.
        _diagnostics = diagnostics;
    }

    public string? GetIdToken()
    {
        try
        {
            // A whitespace-only tenant passes the constructor's null check but is treated here as
            // no tenant, returning null without calling the reader or seeder.
            if (string.IsNullOrWhiteSpace(_tenant))
            {
                Util.Log("GetIdToken: no tenant configured - skipping (file-system-only install)");
                return null;
            }

            // For example, tenant "t1" gives "t1.sharepoint.com", which serves both as the reader
            // and seeder resource and in the logged source name.
            var resourceIdentifier = _tenant + ".sharepoint.com";

            // A read that returns null or empty is treated like a failed one, because
            // TryAcquireIdTokenSilently reports true whenever the reader does not throw.
            if (!TryAcquireIdTokenSilently(resourceIdentifier, out var idToken) || string.IsNullOrEmpty(idToken))
            {
                var seedOutcome = _seeder.EnsureCredential(resourceIdentifier);
                var source = "graph:" + resourceIdentifier;
                switch (seedOutcome)
                {
                    // These outcomes leave idToken null, so this call returns null and only logs
                    // that sign-in is still awaited.
                    case EnsureCredentialOutcome.SignInInProgress:
                    case EnsureCredentialOutcome.BlindRefreshAttempted:
                    case EnsureCredentialOutcome.SignInPending:
                        LogDiagnostic($"{source}: awaiting Filer Core sign-in (outcome={seedOutcome})");
                        WarnOnceIfNowModeSettingIsOff(resourceIdentifier);
                        break;

                    case EnsureCredentialOutcome.AlreadyAvailable:
                        LogDiagnostic($"{source}: outcome=AlreadyAvailable; re-reading once");
                        // The single retry; its result overwrites idToken, which can still be null
                        // or empty if this read also fails.
                        TryAcquireIdTokenSilently(resourceIdentifier, out idToken);
                        break;

                    default:
                        LogDiagnostic($"{source}: EnsureCredential outcome={seedOutcome}");
                        break;
                }
            }

            if (!string.IsNullOrEmpty(idToken))
            {
                // The nested try keeps a malformed token or a logging error from reaching the
                // outer catch, so the token is still returned.
                try
                {
                    var handler = new JwtSecurityTokenHandler();
                    var jwt = handler.ReadJwtToken(idToken);

                    Util.Log($"ID token for tenant {_tenant} acquired");

                    Util.Log("UTC Times:");
                    Util.Log($"  Current Time:      {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}");
                    Util.Log($"  Token valid from:  {jwt?.ValidFrom:yyyy-MM-dd HH:mm:ss}");
                    Util.Log($"  Token valid until: {jwt?.ValidTo:yyyy-MM-dd HH:mm:ss}");

                    Util.Log($"Local Times ({TimeZoneInfo.Local.DisplayName}):");
                    Util.Log($"  Current Time:      {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
                    Util.Log($"  Token valid from:  {jwt?.ValidFrom.ToLocalTime():yyyy-MM-dd HH:mm:ss}");
                    Util.Log($"  Token valid until: {jwt?.ValidTo.ToLocalTime():yyyy-MM-dd HH:mm:ss}");

                    string? userName = jwt?.Claims.FirstOrDefault(c => c.Type == "name")?.Value;
                    string? userEmail = GetUserIdentifier(jwt);

                    Util.Log($"Account: {userName}");
                    Util.Log($"Email: {userEmail}");
                }
                catch (Exception exDiagnostic)
                {
                    // Diagnostic logging shouldn't break token flow
                    Util.LogException($"GetIdToken diagnostics - {_tenant}", exDiagnostic);
                }
            }

            return idToken;
        }
        catch (Exception ex)
        {
            Util.LogException($"GetIdToken - {_tenant}", ex);
            return null;
        }
    }

    private bool TryAcquireIdTokenSilently(string resourceIdentifier, out string idToken)
    {
        try
        {
            idToken = _reader.AcquireIdToken(resourceIdentifier);
            return true;
        }
        catch (Exception ex)
        {
            idToken = null;
            LogDiagnostic("GetIdToken: silent read failed for tenant " + _tenant + " - "
                          + ex.GetType().FullName + ": " + ex.Message);
            return false;
        }
    }

    private static void WarnOnceIfNowModeSettingIsOff(string graphCredentialSourceName)
    {
        try
        {
            // When Nowmode is on, the condition short-circuits and the flag stays 0, so a later
            // call with the setting off can still warn; Exchange returns the previous value, so
            // only the first caller to see 0 logs.
            if (UserSettings.Nowmode || System.Threading.Interlocked.Exchange(ref _nowModeOffWarned, 1) == 1)
            {
                return;
            }

            Util.Log($"Now Mode check: graph:{graphCredentialSourceName} will not be signed in by Filer Core: Nowmode setting is off");
        }
        catch (Exception ex)
        {
            Util.LogException("Now Mode check: reading the Nowmode setting", ex);
        }
    }

    private void LogDiagnostic(string message)
    {
        if (_diagnostics is not null)
        {
            _diagnostics(message);
        }
        else
        {
            Util.Log(message);
        }
    }

    /// <summary>
    /// Prefers readable identifiers in the listed order, then prefixed object or subject ids; e.g.
    /// a token with upn and oid but no preferred_username returns the upn value unprefixed.
    /// </summary>
    private static string? GetUserIdentifier(JwtSecurityToken? token)
    {
        if (token is null) return null;

        var claimTypes = new[] { "preferred_username", "upn", "email" };
        foreach (var claimType in claimTypes)
        {
            var value = token.Claims.FirstOrDefault(c => c.Type == claimType)?.Value;
            if (!string.IsNullOrEmpty(value)) return value;
        }

        var oid = token.Claims.FirstOrDefault(c => c.Type == "oid")?.Value;
        if (!string.IsNullOrEmpty(oid)) return "oid:" + oid;

        var sub = token.Claims.FirstOrDefault(c => c.Type == "sub")?.Value;
        if (!string.IsNullOrEmpty(sub)) return "sub:" + sub;

        return null;
    }
}
