/*
 * Writes each log message twice: to the console with a local timestamp, and to a Logger named
 * "Now.Filer" at Information level, flushing after every message. LogException breaks an exception
 * into separate lines for its message, type and stack trace, then repeats those lines for each
 * nested inner exception down the chain.
 */
using System;
using Pellenex.Diagnostics;

namespace ValvaRo.Now.Filer
{
    internal class Util
    {
        private static Logger logger = new Logger("Now.Filer");
        public static void Log(string message, String data = null)
        {
            Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}");

            logger.Log(message, data, ReportLevelType.Information);
            // Flushing on every call means each message has been handed to the logger's output
            // before Log returns.
            logger.Flush();
        }

        public static void LogException(string context, Exception ex)
        {
            Log($"ERROR in {context}: {ex.Message}");
            Log($"Exception type: {ex.GetType().FullName}");
            Log($"Stack trace: {ex.StackTrace}");

            // Log inner exceptions
            if (ex.InnerException != null)
            {
                Log($"Inner exception: {ex.InnerException.Message}");
                Log($"Inner exception type: {ex.InnerException.GetType().FullName}");
                Log($"Inner stack trace: {ex.InnerException.StackTrace}");

                // Walks the rest of the chain beyond the first inner exception, logging each level
                // with the same three lines until InnerException is null.
                var innerInner = ex.InnerException.InnerException;
                while (innerInner != null)
                {
                    Log($"Inner exception: {innerInner.Message}");
                    Log($"Inner exception type: {innerInner.GetType().FullName}");
                    Log($"Inner stack trace: {innerInner.StackTrace}");
                    innerInner = innerInner.InnerException;
                }
            }
        }
    }
}
