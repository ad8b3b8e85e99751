namespace Pellenex.ValvaRo.Preferences.Logger
{
    using System;

    using Diagnostics;

    /// <summary>
    /// Logger Class
    /// </summary>
    public sealed class PreferencesLogger : Logger
    {
        /// <summary>
        /// User defined type for Thread-safe singleton pattern
        /// </summary>
        private static volatile PreferencesLogger uniqueLoggerInstance;

        /// <summary>
        /// Object used to synchronize the access in multithreading in singleton pattern
        /// </summary>
        private static object syncRoot = new Object();

        /// <summary>
        /// Prevents a default instance of the <see cref="PreferencesLogger"/> class from being created.
        /// </summary>
        /// <param name="logFileTitle">The log file title.</param>
        private PreferencesLogger(string logFileTitle)
            : base(logFileTitle, new TimeSpan(0, 0, 10))
        {
        }

        /// <summary>
        ///  To retrieve unique and single instance of PreferencesLogger.
        /// </summary>
        public static PreferencesLogger Instance
        {
            get
            {
                // The first check skips the lock once the logger exists. The second check stops
                // two threads that both saw null from each creating a logger. Because the field is
                // volatile, other threads see the fully constructed instance.
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new PreferencesLogger("Preferences");
                        }
                    }
                }

                return uniqueLoggerInstance;
            }
        }

        /// <summary>
        /// Logs a message with no data at the default level.
        /// </summary>
        public void Log(string message)
        {
            this.Log(message, string.Empty);
        }

        /// <summary>
        /// To release the current instance
        /// </summary>
        public static void ReleaseCurrentInstance()
        {
            // After a release, the next Instance access creates a fresh logger, so logging can
            // continue rather than failing.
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
