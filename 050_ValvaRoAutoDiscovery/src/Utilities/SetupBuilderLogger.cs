/*
 * Provides one shared SetupBuilderLogger, built lazily with a fixed log title and a ten-second
 * TimeSpan passed to the base logger. Instance and ReleaseCurrentInstance use double-checked
 * locking on syncRoot with a volatile field, so concurrent callers create or dispose at most one
 * logger at a time. After a release, the next read of Instance builds a new logger. A caller still
 * holding the old reference keeps a disposed object.
 */
using Pellenex.Diagnostics;
using System;

namespace ValvaRo.AutoDiscovery.Utilities
{
    public class SetupBuilderLogger : Pellenex.Diagnostics.Logger
    {
        private static volatile SetupBuilderLogger uniqueLoggerInstance;
        private static object syncRoot = new Object();

        private SetupBuilderLogger(string logFileTitle) : base(logFileTitle, new TimeSpan(0, 0, 10))
        {

        }

        public static SetupBuilderLogger Instance
        {
            get
            {
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new SetupBuilderLogger("AutoDiscoverySetupBuilder");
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
