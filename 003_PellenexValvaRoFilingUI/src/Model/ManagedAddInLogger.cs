namespace Pellenex.ValvaRo.FilingUI.Model
{
    using System;
    using Pellenex.Diagnostics;

    /// <summary>
    /// Implementation of a class for logging managed add-in diagnostic messages.
    /// </summary>
    public sealed class ManagedAddInLogger : Logger
    {
        /// <summary>
        /// Lock guarding creation and release of the single instance.
        /// </summary>
        private static object syncRoot = new Object();

        /// <summary>
        /// Volatile so the unlocked first check sees a fully constructed instance on other threads.
        /// </summary>
        private static volatile ManagedAddInLogger uniqueLoggerInstance;

        /// <summary>
        /// Logs under the title ManagedAddin with a ten-second interval passed to the base logger.
        /// </summary>
        private ManagedAddInLogger(string logFileTitle) : base(logFileTitle, new TimeSpan(0, 0, 10)) 
        { 
        }

        /// <summary>
        /// Property to return the private static logger instance.
        /// </summary>
        public static ManagedAddInLogger Instance
        {
            get
            {
                if (uniqueLoggerInstance == null)
                {
                    // Double-checked locking: the second check stops two threads that both saw
                    // null from each creating a logger.
                    lock (syncRoot)
                    {
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new ManagedAddInLogger("ManagedAddin");
                        }
                    }
                }
                return uniqueLoggerInstance;
            }
        }
        
        /// <summary>
        /// Release the Logger instance. The next time the property is used a new instance will be generated.
        /// </summary>
        public void Log(string message)
        {
            this.Log(message, string.Empty);
        }

        public static void ReleaseCurrentInstance()
        {
            if (uniqueLoggerInstance != null)
            {
                lock (syncRoot)
                {
                    if (uniqueLoggerInstance != null)
                    {
                        // Disposed inside the lock so no second thread can dispose the same
                        // instance; callers still holding the old reference keep a disposed
                        // logger.
                        uniqueLoggerInstance.Dispose();
                        uniqueLoggerInstance = null;
                    }
                }
            }
        }
    }
}
