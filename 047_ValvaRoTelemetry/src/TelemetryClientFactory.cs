namespace ValvaRo.Telemetry
{
    /// <summary>
    /// Holds the active <see cref="ITelemetryClient"/> reference.
    /// Default is <see cref="NullTelemetryClient"/> so no code path ever sees null.
    /// <see cref="Set"/> replaces the reference in a single assignment.
    /// </summary>
    public static class TelemetryClientFactory
    {
        /// <summary>
        /// Initialized eagerly so Instance never returns null, even before Set is called.
        /// </summary>
        private static ITelemetryClient _instance = new NullTelemetryClient();

        public static ITelemetryClient Instance => _instance;

        /// <summary>
        /// Replaces the active client. Passing null installs <see cref="NullTelemetryClient"/>.
        /// </summary>
        public static void Set(ITelemetryClient client)
        {
            // Set has no lock. Readers see either the old client or the new one, but a client that
            // was replaced is not shut down.
            _instance = client ?? new NullTelemetryClient();
        }
    }
}
