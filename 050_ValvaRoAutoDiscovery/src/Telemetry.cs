/*
 * Sends events and exceptions to Application Insights when the global settings enable it. The
 * static client is built once, from Globals.Settings.Telemetry, when the type initialises.
 * Settings must therefore be loaded before Telemetry is first used, and later changes are not
 * picked up. When telemetry is disabled the client is null, and the Enabled check turns both
 * tracking calls into no-ops.
 */
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.WindowsServer.TelemetryChannel;
using System;
using System.Collections.Generic;

namespace ValvaRo.AutoDiscovery
{
    public class TelemetrySettings
    {
        public string User { get; set; }
        public string ConnectionString { get; set; }= "";
        public bool DebugMode { get; set; } = true;
        public bool Enabled { get; set; }
    }

    public static class Telemetry
    {
        private const string _version = "1.0.1";

        /// <summary>
        /// Runs before any static field of Telemetry is first used. GetAppInsightsClient also sets
        /// Enabled as a side effect.
        /// </summary>
        private static TelemetryClient _telemetry = GetAppInsightsClient();

        public static bool Enabled { get; private set; }

        private static TelemetryClient GetAppInsightsClient()
        {
            Enabled = Globals.Settings.Telemetry.Enabled;

            if (Enabled)
            {
                TelemetryConfiguration config = new TelemetryConfiguration();
                config.ConnectionString = Globals.Settings.Telemetry.ConnectionString;
                config.TelemetryChannel = new ServerTelemetryChannel();
                // DeveloperMode is true by default in TelemetrySettings, and it makes the channel
                // send items at once instead of batching them.
                config.TelemetryChannel.DeveloperMode = Globals.Settings.Telemetry.DebugMode;

                // Session Id is the local time at creation, written
                // day-month-year-hour-minute-second with dashes, so one session covers the whole
                // process run.
                return new TelemetryClient(config)
                {
                    Context =
                    {
                        Component =
                        {
                            Version = _version
                        },
                        Session =
                        {
                            Id = DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss")
                        },
                        User =
                        {
                            Id = Globals.Settings.Telemetry.User
                        },
                        Device =
                        {
                            OperatingSystem = Environment.OSVersion.ToString()
                        }
                    }
                };
            }
            else
            {
                return null;
            }
        }

        public static void TrackEvent(string key,
                                      IDictionary<string, string> properties = null,
                                      IDictionary<string, double> metrics = null)
        {
            if (Enabled)
            {
                _telemetry.TrackEvent(key, properties, metrics);
            }
        }

        public static void TrackException(Exception exception)
        {
            if (Enabled && exception != null)
            {
                var exceptionTelemetry = new ExceptionTelemetry(exception);
                _telemetry.TrackException(exceptionTelemetry);
                // Exceptions are flushed at once so they are sent even if the process ends soon
                // after.
                Flush();
            }
        }

        internal static void Flush()
        {
            _telemetry.Flush();
        }
    }
}
