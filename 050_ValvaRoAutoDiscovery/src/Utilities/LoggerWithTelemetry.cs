/*
 * Writes central-discovery and ProjectWise log lines through Logger and, when Globals.Settings
 * enables telemetry, mirrors them as telemetry events or exceptions. The event overload accepts
 * only listed protocol and event pairs: each writes the caller's text or a default message, then
 * tracks a short fixed event code, and any unlisted pair throws NotImplementedException. The
 * exception overloads log the exception and track it as an exception rather than as an event.
 */
using System;
using System.Collections.Generic;

namespace ValvaRo.AutoDiscovery.Utilities
{
    /// <summary>
    /// Logs events and exceptions, also sending them to telemetry when it is enabled.
    /// </summary>
    public static class LoggerWithTelemetry
    {
        /// <summary>
        /// Example: (CentralDiscovery, CentralAutoDiscoveryEnd, "Finished ...") logs that text
        /// instead of the default and tracks its code with no properties; (CentralDiscovery,
        /// ProjectWiseAutoDiscoveryStart) throws, because each event is matched only within its own
        /// protocol.
        /// </summary>
        public static void Log(LogProtocol logProtocol, LogEvent logEvent, string text = null, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {
            switch (logProtocol)
            {
                case LogProtocol.CentralDiscovery:
                    switch (logEvent)
                    {
                        case LogEvent.CentralAutoDiscoveryStart:
                            // The default message is used only when text is null.
                            Logger.Log(LogProtocol.CentralDiscovery, text ?? "Central Auto Discovery Started");
                            if (Globals.Settings.Telemetry.Enabled) { Telemetry.TrackEvent("CADS", null, null); }
                            break;
                        case LogEvent.CentralAutoDiscoveryEnd:
                            Logger.Log(LogProtocol.CentralDiscovery, text ?? "Central Auto Discovery Ended");
                            if (Globals.Settings.Telemetry.Enabled) { Telemetry.TrackEvent("CADE", null, null); }
                            break;
                        default:
                            // An unlisted event fails at the logging call itself, before any line
                            // is written or tracked.
                            throw new NotImplementedException("Logging with Telemetry not implemented for Protocol:CentralAutoDiscovery and Event:" + logEvent.ToString());
                    }
                    break;
                case LogProtocol.ProjectWise:
                    switch (logEvent)
                    {
                        case LogEvent.ProjectWiseAutoDiscoveryStart:
                            Logger.Log(LogProtocol.ProjectWise, text ?? "ProjectWise Auto Discovery Started");
                            if (Globals.Settings.Telemetry.Enabled) { Telemetry.TrackEvent("PWADS", null, null); }
                            break;
                        case LogEvent.ProjectWiseAutoDiscoveryEnd:
                            Logger.Log(LogProtocol.ProjectWise, text ?? "ProjectWise Auto Discovery Ended");
                            if (Globals.Settings.Telemetry.Enabled) { Telemetry.TrackEvent("PWADE", null, null); }
                            break;
                        case LogEvent.UserCacheGenerationEnd:
                            Logger.Log(LogProtocol.ProjectWise, text ?? "UserCache Generation Ended");
                            if (Globals.Settings.Telemetry.Enabled) { Telemetry.TrackEvent("UCGE", null, null); }
                            break;
                        case LogEvent.ProjectWiseAutoDiscoveryData:
                            Logger.Log(LogProtocol.ProjectWise, text ?? "ProjectWise Auto Discovery DataSource Data");
                            // Only the two data events forward the caller's properties; the other
                            // events track none.
                            if (Globals.Settings.Telemetry.Enabled) { Telemetry.TrackEvent("PWADD", properties, null); }
                            break;
                        default:
                            throw new NotImplementedException("Logging with Telemetry not implemented for Protocol:ProjectWise and Event:" + logEvent.ToString());
                    }
                    break;
                case LogProtocol.ProjectWiseUserCache:
                    switch (logEvent)
                    {
                        case LogEvent.UserCacheGenerationStart:
                            Logger.Log(LogProtocol.ProjectWiseUserCache, text ?? "UserCache Generation Started");
                            if (Globals.Settings.Telemetry.Enabled) { Telemetry.TrackEvent("UCGS", null, null); }
                            break;
                        case LogEvent.UserCacheGenerationData:
                            Logger.Log(LogProtocol.ProjectWise, text ?? "UserCache Generation DataSource Data");
                            if (Globals.Settings.Telemetry.Enabled) { Telemetry.TrackEvent("UCGD", properties, null); }
                            break;
                        default:
                            throw new NotImplementedException("Logging with Telemetry not implemented for Protocol:ProjectWiseUserCache and Event:" + logEvent.ToString());
                    }
                    break;
                default:
                    throw new NotImplementedException("Logging with Telemetry not implemented for Protocol:" + logProtocol.ToString());
            }
        }

        public static void Log(LogProtocol logProtocol, Exception e)
        {
            Logger.Log(logProtocol, e);
            // Logger writes the exception whatever the telemetry setting; only the tracking
            // depends on it.
            if (Globals.Settings.Telemetry.Enabled)
            {
                Telemetry.TrackException(e);
            }
        }

        public static void Log(LogProtocol logProtocol, Exception e, string text)
        {
            // The context text is written first, so it comes before the exception entry in the
            // log.
            Logger.Log(logProtocol, text);
            Logger.Log(logProtocol, e);
            if (Globals.Settings.Telemetry.Enabled)
            {
                Telemetry.TrackException(e);
            }
        }
    }
}
