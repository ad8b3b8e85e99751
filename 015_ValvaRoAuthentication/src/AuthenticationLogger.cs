using System;
using Pellenex.Diagnostics;

namespace ValvaRo.Authentication
{
    /// <summary>
    /// Logger for Authentication assembly
    /// </summary>
    public class AuthenticationLogger : Logger
    {

        /// <summary>
        /// Volatile so the unlocked null check in Instance sees a fully constructed logger from
        /// other threads.
        /// </summary>
        private static volatile AuthenticationLogger uniqueLoggerInstance;
        private static object syncRoot = new Object();

        private AuthenticationLogger(string logFileTitle) : base(logFileTitle)
        {

        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public static AuthenticationLogger Instance
        {
            get
            {
                // Double-checked locking: the first check avoids taking the lock once the logger
                // exists, the second stops two threads both creating one.
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new AuthenticationLogger(nameof(AuthenticationLogger));
                        }
                    }
                }

                return uniqueLoggerInstance;
            }
        }

        /// <summary>
        /// Logs a message that carries no data.
        /// </summary>
        public void Log(string message)
        {
            this.Log(message, string.Empty);
        }

        /// <summary>
        /// Releases the current instance.
        /// </summary>
        /// <remarks>
        /// As opposed to convention, this technique is introduced as part of the singleton design pattern,
        ///  to ensure that the handles held in the resources like file stream, etc. are properly released.
        /// </remarks>
        public static void ReleaseCurrentInstance()
        {
            // After release, the next call to Instance creates a new logger, so logging later
            // still works but opens fresh resources.
            if (uniqueLoggerInstance != null)
            {
                lock (syncRoot)
                {
                    if (uniqueLoggerInstance != null)
                    {
                        // Dispose runs inside the lock so no other thread can create a replacement
                        // while this one is being released.
                        uniqueLoggerInstance.Dispose();
                        uniqueLoggerInstance = null;
                    }
                }
            }
        }
    }
}
