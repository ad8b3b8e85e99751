/*
 * Provides one lazily created, process-wide logger built on the Logger base class, titled
 * "Resiliency" with a ten-second span. ReleaseCurrentInstance disposes it and clears the field, so
 * the next Instance call builds a new one.
 */
using System;
using Pellenex.Diagnostics;

namespace ValvaRo.Resiliency
{
    public sealed class ResiliencyLogger : Logger
    {
        private static object syncRoot = new Object();
        /// <summary>
        /// volatile, so an unlocked null check sees the reference only after its assignment inside
        /// the lock.
        /// </summary>
        private static volatile ResiliencyLogger uniqueLoggerInstance;

        private ResiliencyLogger(String logFileTitle) : base(logFileTitle, new TimeSpan(0, 0, 10)) { }

        public static ResiliencyLogger Instance
        {
            get
            {
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        // Rechecked under the lock so two threads that both passed the outer test
                        // cannot create two loggers.
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new ResiliencyLogger("Resiliency");
                        }
                    }
                }
                return uniqueLoggerInstance;
            }
        }

        public static void ReleaseCurrentInstance()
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
