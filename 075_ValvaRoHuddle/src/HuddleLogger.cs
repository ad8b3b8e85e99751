namespace ValvaRo.Huddle
{
    using Pellenex.Diagnostics;

    /// <summary>
    /// HuddleLogger
    /// </summary>
    public sealed class HuddleLogger : Logger
    {
        #region Singleton
        /// <summary>
        /// The unique logger instance.
        /// </summary>
        private static volatile HuddleLogger uniqueLoggerInstance;

        /// <summary>
        /// The lock object used when instantiating a log entry for thread-safety.
        /// </summary>
        private static object syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="HuddleLogger" /> class.
        /// </summary>
        /// <param name="logFileTitle">
        /// The log File Title.
        /// </param>
        private HuddleLogger(string logFileTitle)
            : base(logFileTitle)
        {
        }

        /// <summary>
        /// Gets the unique Logger instance.
        /// </summary>
        /// <value> The unique instance. </value>
        public static HuddleLogger Instance
        {
            get
            {
                // Checks once without the lock so later reads skip locking, then checks again
                // inside the lock so that two threads racing here create only one instance.
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (uniqueLoggerInstance == null)
                        {
                            // The volatile field makes the finished instance visible to other
                            // threads before they can skip the lock.
                            uniqueLoggerInstance = new HuddleLogger("Huddle");
                        }
                    }
                }

                return uniqueLoggerInstance;
            }
        }

        /// <summary>
        /// Releases the current instance.
        /// </summary>
        public static void ReleaseCurrentInstance()
        {
            // Uses the same double check as Instance, so a concurrent release disposes the logger
            // only once.
            if (uniqueLoggerInstance != null)
            {
                lock (syncRoot)
                {
                    if (uniqueLoggerInstance != null)
                    {
                        uniqueLoggerInstance.Dispose();
                        // Clearing the field after Dispose lets the next call to Instance create a
                        // fresh logger.
                        uniqueLoggerInstance = null;
                    }
                }
            }
        }
        #endregion
    }
}
