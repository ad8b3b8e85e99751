using System;
using Pellenex.Diagnostics;

namespace Pellenex.ValvaRo.SharePoint.Base
{
    /// <summary>
    /// Logger class for SharePoint operations
    /// </summary>
    public class SharePointLogger : Logger
    {
        /// <summary>
        /// Single shared instance of the logger
        /// </summary>
        private static volatile SharePointLogger uniqueLoggerInstance;

        /// <summary>
        /// Synchronization Object to protec critical section - single instance required
        /// </summary>
        private static object syncRoot = new Object();

        /// <summary>
        /// Initializes a new instance of the SharePointLogger class
        /// </summary>
        /// <param name="logFileTitle">title of the trace file to be created</param>
        private SharePointLogger(string logFileTitle)
            : base(logFileTitle)
        {
        }

        /// <summary>
        /// Gets a singleton object of SharePointLogger
        /// </summary>
        public static SharePointLogger Instance
        {
            get
            {
                // Duuble Checking singleton logic used to make as thread-safe.
                if (uniqueLoggerInstance == null)
                {
                    // Double-checked locking on a volatile field. The second check stops a thread
                    // that waited on the lock from creating a second logger.
                    lock (syncRoot)
                    {
                        if (uniqueLoggerInstance == null)
                        {
                            // All instances write to one trace titled "SharePoint".
                            uniqueLoggerInstance = new SharePointLogger("SharePoint");
                        }
                    }
                }

                return uniqueLoggerInstance;
            }
        }

        /// <summary>
        /// Releases the existing instance of the singleton class
        /// </summary>
        public static void ReleaseCurrentInstance()
        {
            // After release, the next access to Instance creates a new logger. Constructing any
            // PellenexSharePointException afterwards does that too.
            if (uniqueLoggerInstance != null)
            {
                lock (syncRoot)
                {
                    if (uniqueLoggerInstance != null)
                    {
                        // Dispose happens under the lock, so no thread can pick up the instance
                        // while it is being disposed.
                        uniqueLoggerInstance.Dispose();
                        uniqueLoggerInstance = null;
                    }
                }
            }
        }
    }
}
