/*
 * Provides one shared, lazily created logger titled "Telemetry" for the telemetry code, and lets
 * it be disposed and later recreated.
 */
using System;
using Pellenex.Diagnostics;

namespace ValvaRo.Telemetry
{
    public class TelemetryLogger : Logger
    {
        /// <summary>
        /// Volatile so that, under double-checked locking, a thread that reads a non-null reference
        /// outside the lock sees a fully constructed logger.
        /// </summary>
        volatile static TelemetryLogger uniqueLoggerInstance;
        static private object syncRoot = new Object();

        TelemetryLogger(string logFileTitle)
            : base(logFileTitle, new TimeSpan(0, 0, 10)) // Log with 10secs interval
        {
        }

        static public TelemetryLogger Instance
        {
            get
            {
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new TelemetryLogger("Telemetry");
                        }
                    }
                }

                return uniqueLoggerInstance;
            }
        }

        /// <summary>
        /// Disposes and clears the singleton under the lock. The next Instance access builds a new
        /// logger, which lets logging go on after the telemetry client shuts down.
        /// </summary>
        static public void ReleaseCurrentInstance()
        {
            if (uniqueLoggerInstance != null)
            {
                lock (syncRoot)
                {
                    if (uniqueLoggerInstance != null)
                    {
                        uniqueLoggerInstance.Dispose();
                        uniqueLoggerInstance = null;
                    }
                }
            }
        }
    }
}
