/*
 * Provides one process-wide Logger that writes under the title "ElectronSearch". It is created
 * lazily on first use and can be disposed on demand, after which the next access builds a fresh
 * instance.
 */
using Pellenex.Diagnostics;

namespace ValvaRo.ElectronSearch.Core
{
    public class Logger : Pellenex.Diagnostics.Logger
    {
        /// <summary>
        /// Volatile so that a thread skipping the lock on the outer null check sees a fully
        /// constructed instance.
        /// </summary>
        private static volatile Logger uniqueLoggerInstance;
        private static object syncRoot = new object();

        private Logger(string logFileTitle) : base(logFileTitle) { }

        /// <summary>
        /// Gets single instance of Logger
        /// </summary>
        public static Logger Instance
        {
            get
            {
                if (uniqueLoggerInstance == null)//avoid unnessesary locking.
                {
                    lock (syncRoot)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance while this one waited.
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new Logger("ElectronSearch");
                        }
                    }
                }
                return uniqueLoggerInstance;
            }
        }

        /// <summary>
        /// Release current instance of Logger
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
