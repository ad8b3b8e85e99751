namespace ValvaRo.LocationsStatus.Utilities
{
    using System;

    /// <summary>
    /// Process-wide logger writing to the LocationsStatus log with a ten second interval passed to
    /// the base logger.
    /// </summary>
    public sealed class LocationStatusLogger : Pellenex.Diagnostics.Logger
    {
        private static volatile LocationStatusLogger uniqueLoggerInstance;
        private static object syncRoot = new object();

        /// <summary>
        /// Logger for required activity
        /// </summary>
        /// <param name="logFileTitle">user defined log file name</param>
        private LocationStatusLogger(string logFileTitle) : base(logFileTitle, new TimeSpan(0, 0, 10))
        {
        }

        /// <summary>
        /// Logger for required activity by creating instance of logger and recreating incase of disposal 
        /// Here we need to generate the file part every instance after disposal occured 
        /// </summary>
        public static LocationStatusLogger Instance
        {
            get
            {
                // Double-checked locking; the volatile field keeps other threads from seeing a
                // half-built instance.
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new LocationStatusLogger("LocationsStatus");
                        }
                    }
                }
                return uniqueLoggerInstance;
            }
        }

        /// <summary> 
        /// Release the current instance of logger object to clean resources 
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
