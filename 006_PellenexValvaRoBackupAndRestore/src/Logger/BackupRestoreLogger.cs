namespace Pellenex.ValvaRo.BackupAndRestore.Logger
{
    using System;

    using Diagnostics;

    /// <summary>
    /// The backup and restore log, one per process.
    /// </summary>
    public sealed class BackupRestoreLogger : Logger
    {
        private static volatile BackupRestoreLogger uniqueLoggerInstance;

        private static object syncRoot = new Object();

        private BackupRestoreLogger(string logFileTitle)
            : base(logFileTitle, new TimeSpan(0, 0, 10))
        {
        }

        public static BackupRestoreLogger Instance
        {
            get
            {
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new BackupRestoreLogger("BackupAndRestore");
                        }
                    }
                }

                return uniqueLoggerInstance;
            }
        }

        /// <summary>
        /// Closes the log; the next use of Instance opens a new one.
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
