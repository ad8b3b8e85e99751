/*
 * Provides one process-wide Procore logger on top of the Logger base. It is created lazily on
 * first access to Instance and torn down by ReleaseCurrentInstance.
 */
using Pellenex.Diagnostics;

namespace ValvaRo.Procore
{
    public sealed class ProcoreLogger : Logger
    {
        /// <summary>
        /// volatile so that the unlocked null check on another thread sees a fully constructed
        /// instance.
        /// </summary>
        private static volatile ProcoreLogger uniqueLoggerInstance;
        private static object syncRoot = new object();
        private ProcoreLogger(string logFileTitle) : base(logFileTitle)
        {

        }

        public static ProcoreLogger Instance
        {
            get
            {
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        // The second check under the lock stops two threads that both saw null
                        // from each creating a logger.
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new ProcoreLogger("Procore");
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
                        // After release, the next Instance access builds a fresh logger with the
                        // same title.
                        uniqueLoggerInstance.Dispose();
                        uniqueLoggerInstance = null;
                    }
                }
            }
        }
    }
}
