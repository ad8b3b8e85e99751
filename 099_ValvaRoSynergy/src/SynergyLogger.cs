using Pellenex.Diagnostics;

namespace ValvaRo.Synergy
{
    /// <summary>
    /// Process-wide logger writing under the "Synergy" title, created lazily on first use.
    /// </summary>
    public sealed class SynergyLogger : Logger
    {
        /// <summary>
        /// Volatile so the unlocked null check never sees a partly constructed instance.
        /// </summary>
        private static volatile SynergyLogger uniqueLoggerInstance;
        private static object syncRoot = new object();
        private SynergyLogger(string logFileTitle) : base(logFileTitle)
        {

        }

        public static SynergyLogger Instance
        {
            get
            {
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        // Second check inside the lock stops two threads that both saw null from
                        // creating two loggers.
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new SynergyLogger("Synergy");
                        }

                    }
                }

                return uniqueLoggerInstance;
            }
        }
    }
}
