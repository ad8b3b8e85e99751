using System;
using System.IO;

namespace ValvaRo.Telemetry
{
    /// <summary>
    /// Settings passed to Initialize. The defaults apply when a property is not set.
    /// </summary>
    public class TelemetryConfig
    {
        /// <summary>When false, all tracking is a no-op.</summary>
        public bool Enabled { get; set; } = true;

        /// <summary>Product tag passed to Gainsight. Required when Enabled is true.</summary>
        public string ProductTag { get; set; }

        /// <summary>Directory for the durable local queue file.</summary>
        public string QueueDirectory { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ValvaRo", "Data", "GainsightCache");

        /// <summary>Maximum events held in the local queue.</summary>
        public int QueueLimit { get; set; } = 1000;

        /// <summary>Whether engagement delivery is enabled for this product tag.</summary>
        public bool EngagementsEnabled { get; set; } = false;

        /// <summary>Whether NOW-mode telemetry context should be attached to events.</summary>
        public bool NowModeEnabled { get; set; } = false;

        /// <summary>"EU" or "US" — routes to the correct Gainsight data center.</summary>
        public string DataCenter { get; set; } = "EU";

        /// <summary>
        /// Number of minutes of inactivity after which a session is considered expired.
        /// </summary>
        public int SessionTimeoutMinutes { get; set; } = 30;

        /// <summary>e.g. "addin", "exe", "javafrontend", "javabackend"</summary>
        public string ClientType { get; set; } = "unknown";
    }
}
