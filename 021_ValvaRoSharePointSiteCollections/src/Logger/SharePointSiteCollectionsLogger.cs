/*
 * Provides one shared logger for the whole application, built on the Pellenex base logger with a
 * fixed log file title and a ten-second interval. Instance creates it lazily under a lock, and
 * ReleaseCurrentInstance disposes it and clears the field, so a later Instance call builds a fresh
 * logger.
 */
using System;
using Pellenex.Diagnostics;

namespace ValvaRo.SharePointSiteCollections.Logger
{
    public sealed class SharePointSiteCollectionsLogger : Pellenex.Diagnostics.Logger
    {
        #region constants
        //Log file title
        private const string LogFileTitle = "SharePointSiteCollectionsLogger";
        private static TimeSpan m_LOG_FLUSH_INTERVAL = new TimeSpan(0, 0, 10);

        /// <summary>
        /// volatile lets the unlocked null check see the instance only after another thread has
        /// fully published it.
        /// </summary>
        private static volatile SharePointSiteCollectionsLogger uniqueLoggerInstance;
        
        private static object syncRoot = new object();
        #endregion constants

        /// <summary>
        /// Constructor for class
        /// </summary>
        /// <param name="logFileTitle">title of the log file</param>
        private SharePointSiteCollectionsLogger(string logFileTitle) : base(logFileTitle, m_LOG_FLUSH_INTERVAL) { }

        /// <summary>
        /// This creates a single instance of this class. 
        /// </summary>
        public static SharePointSiteCollectionsLogger Instance
        {
            get
            {
                //Double-Checked Locking

                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        // The outer check skips locking once the logger exists; this inner check
                        // stops two threads that both saw null from each creating a logger.
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new SharePointSiteCollectionsLogger(LogFileTitle);
                        }
                    }
                }
                return uniqueLoggerInstance;
            }
        }

        /// <summary>
        /// function to release current instance
        /// </summary>
        public static void ReleaseCurrentInstance()
        {
            if (uniqueLoggerInstance != null)
            {
                lock (syncRoot)
                {
                    if (uniqueLoggerInstance != null)
                    {
                        // Disposal happens under the lock, so no thread can create a replacement
                        // while the old logger is being torn down.
                        uniqueLoggerInstance.Dispose(); 
                        uniqueLoggerInstance = null;
                    }
                }
            }
        }
    }
}
