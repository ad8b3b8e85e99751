using System.Collections.Generic;

namespace ValvaRo.Telemetry
{
    /// <summary>
    /// No-op client — used when telemetry is disabled in config.
    /// Also the safe default so no code path ever encounters a null client.
    /// </summary>
    public class NullTelemetryClient : ITelemetryClient
    {
        /// <summary>
        /// Every member does nothing, so this client never throws.
        /// </summary>
        public void Initialize(TelemetryConfig config) { }
        public void Identify(string email, string appVersion, string licenseType,
            string installType, string authMethod, string accountId, string accountName) { }
        public void Track(string eventName, Dictionary<string, object> properties = null) { }
        public void TrackPreAggregatedFilingData() { }
        public void Shutdown() { }
    }
}
