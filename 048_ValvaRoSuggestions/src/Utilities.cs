/*
 * Holds helpers for timing log entries and for reading the suggestions log verbosity from the
 * current user's registry hive.
 */
using System.Diagnostics;
using Microsoft.Win32;

namespace ValvaRo.Suggestions
{
    class Utilities
    {
        private const int DEFAULT_VERBOSITY = 1;
        /// <summary>
        /// Starts timer for logger
        /// </summary>
        public static Stopwatch StopwatchStart()
        {
            return Stopwatch.StartNew();
        }

        /// <summary>
        /// Stops the timer for the logger.
        /// </summary>
        public static string StopwatchStop(Stopwatch timer)
        {
            timer.Stop();
            // Formats the elapsed time as minutes, seconds and milliseconds, e.g. 62.345 seconds
            // becomes '01:02.345'.
            return timer.Elapsed.ToString(@"mm\:ss\.fff");
        }

        /// <summary>
        /// Restarts the timer for the logger.
        /// </summary>
        public static void StopwatchRestart(Stopwatch timer)
        {
            timer.Restart();
        }

        public static int GetSuggestionVerbosityRegistryKey()
        {
            // Falls back to 1 when the key or the value is missing.
            int val = DEFAULT_VERBOSITY;
            using (RegistryKey hkcuVerbositySubKey = Registry.CurrentUser.OpenSubKey(@"Software\\ValvaRo\\RCS\\general"))
            {
                if (hkcuVerbositySubKey != null)
                {
                    object verbosity = hkcuVerbositySubKey.GetValue("Suggestions Log Verbosity");
                    if (verbosity != null)
                    {
                        // A stored value that does not parse leaves val at 0, not 1, because
                        // TryParse writes its out argument on failure.
                        int.TryParse(verbosity.ToString(), out val);
                    }
                }
                else
                {
                    // A missing key is only logged as a warning, and the default is still
                    // returned.
                    SuggestionsLogger.Instance.Log("Failed to find Suggestions Log Verbosity registry path", string.Empty, Pellenex.Diagnostics.ReportLevelType.Warning);
                }
            }
            return val;
        }

    }
}
