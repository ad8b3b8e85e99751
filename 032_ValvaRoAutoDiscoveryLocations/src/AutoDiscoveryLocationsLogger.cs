using Common.Registry;
using Pellenex.Diagnostics;
using System;
using System.Threading.Tasks;

namespace ValvaRo.AutoDiscoveryLocations
{
    /// <summary>
    /// Singleton class which manages logging for the AutoDiscoveryLocations Task
    /// </summary>
    public sealed class AutoDiscoveryLocationsLogger : Logger
    {
        /// <summary>
        /// Shared lock for creating and releasing the single instance, so Instance and
        /// ReleaseCurrentInstance never run their checked sections at the same time.
        /// </summary>
        private static object syncRoot = new Object();

        /// <summary>
        /// Volatile so the unlocked null check in Instance sees a fully assigned reference written
        /// by another thread.
        /// </summary>
        private static volatile AutoDiscoveryLocationsLogger uniqueLoggerInstance = null;

        /// <summary>
        /// Gets the unique instance of AutoDiscoveryLocationsLogger.  Create the instance if it doesn't currently exist.
        /// </summary>
        public static AutoDiscoveryLocationsLogger Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check stops
                // two threads that both saw null from each creating a logger.
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new AutoDiscoveryLocationsLogger("AutoDiscoveryLocations");
                        }
                    }
                }
                // After ReleaseCurrentInstance the next read creates a fresh logger with the same
                // title.
                return uniqueLoggerInstance;
            }
        }

        /// <summary>
        /// Private constructor
        /// </summary>
        /// <param name="logFileTitle"></param>
        private AutoDiscoveryLocationsLogger(string logFileTitle) : base(logFileTitle)
        {
            //do not set up a new logger instance here with Logger.Instance, as we are already defining one in the singleton property
        }

        /// <summary>
        /// Release the current logger instance
        /// </summary>
        public static void ReleaseCurrentInstance()
        {
            // Dispose and null are done under the lock so a concurrent Instance call either gets
            // the old logger before release or builds a new one after.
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
