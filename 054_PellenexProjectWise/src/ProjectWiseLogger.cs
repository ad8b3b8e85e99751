/*
 * Provides one shared logger titled "ProjectWise", created lazily on first use and released on
 * demand.
 */
using System;
using Pellenex.Diagnostics;
using System.Security.Principal;

namespace Pellenex.ProjectWise
{
    public sealed class ProjectWiseLogger : Pellenex.Diagnostics.Logger
    {
        /// <summary>
        /// Volatile so a thread that skips the lock never sees a partly built instance through the
        /// unlocked null check.
        /// </summary>
        private static volatile ProjectWiseLogger uniqueLoggerInstance;
        private static object syncRoot = new Object();

        private ProjectWiseLogger(string logFileTitle)
            : base(logFileTitle)
        { }

        public static ProjectWiseLogger Instance
        {
            get
            {
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        // Rechecked inside the lock because another thread may have created the
                        // instance while this one waited.
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new ProjectWiseLogger("ProjectWise");
                        }
                    }
                }

                return uniqueLoggerInstance;
            }
        }
        /// <summary>
        /// Disposes the shared logger and clears the field, so the next Instance read builds a
        /// fresh one; with no current instance it does nothing.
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
