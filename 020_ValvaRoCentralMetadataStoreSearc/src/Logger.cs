/*
 * Holds a single, lazily created logger titled CentralMetadataStore for the whole process.
 * Instance builds it under a lock with a second null check, so callers racing on first use share
 * one object. ReleaseCurrentInstance disposes it and resets the field, so a later Instance call
 * starts a new one.
 */
using Pellenex.Diagnostics;

namespace ValvaRo.CentralMetadataStore.SearchUtilities
{
    public class Logger : Pellenex.Diagnostics.Logger
    {
        private static object syncRoot = new object();
        private static volatile Logger uniqueLoggerInstance;

        private Logger(string logFileTitle)
            : base(logFileTitle)
        { }

        public static Logger Instance
        {
            get
            {
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new Logger("CentralMetadataStore");
                        }
                    }
                }

                return uniqueLoggerInstance;
            }
        }

        /// <summary>
        /// A reference taken from Instance before this call points to a disposed logger afterwards.
        /// </summary>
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
