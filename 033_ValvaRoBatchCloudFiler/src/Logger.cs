using System;
using System.IO;

namespace ValvaRo.BatchCloudFiler
{
    /// <summary>
    /// The batch filer's log, %LOCALAPPDATA%\brineLix\ValvaRo\Logs\ValvaRo.BatchCloudFiler.log. An
    /// entry starts with its time; a line logged with <c>newEntry</c> false continues the entry
    /// before it.
    /// </summary>
    internal static class Logger
    {
        private static readonly object Sync = new object();

        private static string LogFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "brineLix", "ValvaRo", "Logs", "ValvaRo.BatchCloudFiler.log");

        public static void Log(string message, bool newEntry = true)
        {
            string line = (newEntry ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " : "    ") + message + Environment.NewLine;
            try
            {
                lock (Sync)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, line);
                }
            }
            catch (IOException)
            {
                // Logging never stops a migration.
            }
        }

        public static void Log(Exception exception, bool newEntry = true)
        {
            Log(exception.GetType().Name + ": " + exception.Message + Environment.NewLine + exception.StackTrace, newEntry);
        }

        /// <summary>
        /// Writes the outcome of loading several shared mailboxes from a CSV file to its own file.
        /// </summary>
        public static void CreateMultipleSharedMailboxLog(string content, string filePath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.WriteAllText(filePath, content);
        }
    }
}
