/*
 * Provides one process-wide logger named "Quatator", created lazily on first access and disposable
 * through ReleaseCurrentInstance, after which the next access builds a fresh one.
 */
using System;
using Pellenex.Diagnostics;

namespace ValvaRo.Quatator
{
    public sealed class QuatatorLogger : Logger
    {
        #region Data members

        /// <summary>
        /// Volatile so a thread checking outside the lock never sees a half-published instance
        /// during double-checked locking.
        /// </summary>
        private static volatile QuatatorLogger uniqueLoggerInstance;
        private static object syncRoot = new Object();

        #endregion

        #region Constructor & destructor

        private QuatatorLogger(string logFileTitle) : base(logFileTitle)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The outer null check skips the lock on the common path, and the second check inside the
        /// lock stops two threads that both saw null from each creating a logger.
        /// </summary>
        public static QuatatorLogger Instance
        {
            get 
            {
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new QuatatorLogger("Quatator");
                        }
                    }
                }

                return uniqueLoggerInstance;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Disposes the current logger and clears the field under the same lock that Instance uses,
        /// so a later Instance call creates a new logger rather than returning a disposed one.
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

        #endregion
    }
}
