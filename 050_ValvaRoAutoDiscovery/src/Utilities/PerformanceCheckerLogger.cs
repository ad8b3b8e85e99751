/*
 * Provides one process-wide logger for performance checks, created lazily on the first Instance
 * access with a fixed log title passed to the base logger.
 */
namespace ValvaRo.AutoDiscovery.Utilities
{
    /// <summary>
    /// Singleton logger for performance checks.
    /// </summary>
    public class PerformanceCheckerLogger : Pellenex.Diagnostics.Logger
    {
        private static volatile PerformanceCheckerLogger uniqueLoggerInstance;
        private static object syncRoot = new object();

        private PerformanceCheckerLogger(string logFileTitle) : base(logFileTitle)
        {
        }

        public static PerformanceCheckerLogger Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // the inner one stops two racing threads from both creating it, and volatile makes
                // the assigned instance visible to other threads.
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new PerformanceCheckerLogger("PerformanceCheckerLogger");
                        }
                    }
                }
                return uniqueLoggerInstance;
            }
        }
    }
}
