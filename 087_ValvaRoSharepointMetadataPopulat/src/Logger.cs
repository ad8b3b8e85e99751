/*
 * Gives the program one shared logger, named "MetadataPopulator", created lazily on first read of
 * Instance. ReleaseCurrentInstance disposes it and clears the field, so a later read builds a
 * fresh one.
 */
namespace ValvaRo.Sharepoint.MetadataPopulator
{
    public class Logger : Pellenex.Diagnostics.Logger
    {
        private static object syncRoot = new object();
        private static volatile Logger uniqueLoggerInstance;

        private Logger(string logFileTitle) : base(logFileTitle)
        {
        }

        public static Logger Instance
        {
            get
            {
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the logger between the outer check and taking the lock; otherwise two
                        // could be built.
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new Logger("MetadataPopulator");
                        }
                    }
                }

                return uniqueLoggerInstance;
            }
        }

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
