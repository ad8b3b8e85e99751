/*
 * Provides one process-wide Suggestions logger built on the base Logger, created lazily and
 * replaceable. Instance uses double-checked locking on syncRoot with a volatile field, so
 * concurrent first calls create only one logger. ReleaseCurrentInstance disposes the current
 * logger and clears the field under the same lock, so the next Instance read builds a new one.
 */
using System;
using Pellenex.Diagnostics;

namespace ValvaRo.Suggestions
{
    /// <summary>
    /// A singleton class which is thread safe.
    /// </summary>
    public class SuggestionsLogger : Logger
    {

        private static object syncRoot = new object();

        private static volatile SuggestionsLogger uniqueLoggerInstance;

        /// <summary>
        /// Private so that instances come only from Instance; passes the title and a ten-second
        /// TimeSpan to the base constructor.
        /// </summary>
        private SuggestionsLogger(string logFileTitle)
            : base(logFileTitle, new TimeSpan(0, 0, 10))
        {
        }

        /// <summary>
        /// Gets the current instance of the SuggestionsLogger class.
        /// </summary>
        public static SuggestionsLogger Instance
        {
            get
            {
                if (uniqueLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        if (uniqueLoggerInstance == null)
                        {
                            uniqueLoggerInstance = new SuggestionsLogger("Suggestions");
                        }
                    }
                }

                return uniqueLoggerInstance;
            }
        }

        /// <summary>
        /// Releases the current instance of the SuggestionsLogger class.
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
