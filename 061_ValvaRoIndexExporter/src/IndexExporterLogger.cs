using Pellenex.Diagnostics;

namespace ValvaRo.IndexExporter
{
    /// <summary>
    /// Provides logging functionality for the application.
    /// </summary>
    public class IndexExporterLogger : Logger
    {
        /// <summary>
        /// volatile, so a thread that skips the lock in the outer null test never sees a reference
        /// to a logger that is only partly built.
        /// </summary>
        private static volatile IndexExporterLogger uniqueLoggerInstance;
        private static object syncRoot = new object();
        
        /// <summary>
        /// Gets the current instance of the logger.
        /// </summary>
        public static IndexExporterLogger Instance
        {
            get
            {
                // Double-checked locking: the outer test avoids taking the lock once the logger
                // exists, and the inner test stops two threads that both passed the outer test
                // from each creating a logger.
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new IndexExporterLogger("IndexExporterLog");
                        }
                    }
                }

                return uniqueLoggerInstance;
            }
        }

        /// <summary>
        /// Releases the logger instance.
        /// </summary>
        public static void ReleaseCurrentInstance() 
        {
            // After a release, the next read of Instance creates a new logger with the same log
            // title.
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

        /// <summary>
        /// Sets the log file title.
        /// </summary>
        /// <param name="logFileTitle">Title parameter.</param>
        private IndexExporterLogger(string logFileTitle) : base(logFileTitle)
        {
        }
    }
}
