using System.Collections.Generic;

namespace ValvaRo.Telemetry
{
    /// <summary>
    /// Provider-agnostic telemetry interface.
    /// Helpers define WHAT to send; the client defines HOW.
    /// All implementations must guarantee that no exception propagates to callers —
    /// telemetry failures must never surface in production.
    /// </summary>
    public interface ITelemetryClient
    {
        /// <summary>Wire up the SDK.</summary>
        void Initialize(TelemetryConfig config);

        /// <summary>
        /// Bind the current user to the tenant and set per-user user attributes.
        /// <paramref name="accountId"/> is the connection GUID; used as both PX account ID and account name.
        /// </summary>
        void Identify(string email, string appVersion, string licenseType,
            string installType, string authMethod, string accountId, string accountName);

        /// <summary>Fire an event. No-op if called before Identify.</summary>
        void Track(string eventName, Dictionary<string, object> properties = null);

        /// <summary>Flush queued events and release resources.</summary>
        void Shutdown();
    }
}
