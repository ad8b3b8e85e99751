/*
 * Holds one lazily created, process-wide logger with the title SharePointBrowserLogger. Creation
 * uses double-checked locking, and the logger can be disposed on demand. After
 * ReleaseCurrentInstance, the next read of Instance creates a fresh logger.
 */
namespace ValvaRo.SharePointLocationsBrowser.Logger
{
    using Pellenex.Diagnostics;
    using System;

    public sealed class SharePointBrowserLogger : Logger
    {
        /// <summary>
        /// Marked volatile so that a thread reading it outside the lock sees the fully assigned
        /// reference.
        /// </summary>
        private static volatile SharePointBrowserLogger uniqueLoggerInstance;

        private static object syncRoot = new Object();

        private SharePointBrowserLogger(string logFileTitle)
                    : base(logFileTitle, new TimeSpan(0, 0, 10))
        {
        }

        public static SharePointBrowserLogger Instance
        {
            get
            {
                // The line: if (uniqueLoggerInstance == null)....is necessary to improve efficiency a bit,
                // because there's no need to lock the object when the instance (uniqueLoggerInstance) is not null
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance while this one waited.
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new SharePointBrowserLogger("SharePointBrowserLogger");
                        }
                    }
                }

                return uniqueLoggerInstance;
            }
        }

        /// <summary>
        /// Disposes and clears the logger under the same lock that creation uses. When no instance
        /// exists it does nothing.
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
