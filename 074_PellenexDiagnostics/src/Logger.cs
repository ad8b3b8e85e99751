/*
 * Wraps a DatabaseLogger whose file sits under the user's local application data folder, is named
 * from the process name and this logger's name, and keeps seven days of messages. Each logging
 * call captures the caller's stack frame and builds a report whose context names the calling
 * method with its line and file, or a native offset when no line information exists. The
 * constructor sets up the database logger and then logs the process name.
 */
namespace Pellenex.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.IO ;

    public class Logger : IDisposable
    {
        private DatabaseLogger logger ;
        private string name ;
        private bool isInitialised ;

        /// <summary>
        /// The default flush interval is 60 seconds.
        /// </summary>
        public Logger(string name)
            : this(name, new TimeSpan(0, 0, 60))
        {
        }

        public Logger(string name, TimeSpan logFlushInterval)
        {
            this.name = name ;
            this.InitialiseLogger(logFlushInterval) ;

            Info();
        }

        #region Properties
        public DatabaseLogger BaseLogger
        {
            get { return this.logger ; }
        }
        #endregion

        #region Public Methods
        public void Dispose()
        {
            if (isInitialised)
                this.logger.Dispose() ;
        }

        public void Flush()
        {
            if (!isInitialised)
                return ;

            this.logger.Flush();
        }

        /// <summary>
        /// Log captures the frame of its own caller, so this report names Info as its context.
        /// </summary>
        public void Info()
        {
            Log("Process", Process.GetCurrentProcess().ProcessName, ReportLevelType.Info);
        }

        public void Crash()
        {
            logger.Flush();
        }

        public void Profile()
        {
            if (!isInitialised)
                return ;

            var sf = new StackFrame(1, true);

            DataLogger(sf, "Profile", System.DateTime.Now.ToString("HH:mm:ss.fff zzz"), ReportLevelType.Info);
        }
        #endregion

        #region Logging
        public void Log(string message, string data, ReportLevelType reportType = ReportLevelType.Info)
        {
            if (!isInitialised)
                return;

            // StackFrame(1) skips this method, so the frame is the code that called Log. Passing
            // true reads the file and line when debug symbols are present.
            var sf = new StackFrame(1, true);
            DataLogger(sf, message, data, reportType);
        }

        public void Log(string message, Exception ex, ReportLevelType reportType = ReportLevelType.Info)
        {
            if (!isInitialised)
                return;

            // Each exception in the inner chain becomes one report. number advances by 2, so the
            // outer exception reads "1. message" then "2. trace", and the first inner one reads
            // "3." and "4.".
            int number = 0;
            while (ex != null)
            {
                var sf = new StackFrame(1, true);
                string logMessage = String.Format("{0}. {1}\n{2}. {3}", number + 1, ex.Message, number + 2, ex.StackTrace);
                DataLogger(sf, message + ": exception", logMessage, reportType);
                ex = ex.InnerException;
                number += 2;
            }
        }
        #endregion

        #region Private Methods
        private void InitialiseLogger(TimeSpan logFlushInterval)
        {
            if (isInitialised)
                return ;

            Process process = Process.GetCurrentProcess();

            // Example: process "app" with the name "ui" gives "ODL-app-ui.s3db".
            string databaseName = "ODL-" + process.ProcessName + "-" + this.name + ".s3db";

            string logPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "brineLix",
                "ValvaRo",
                "Logs",
                databaseName) ;

            // Rows older than seven days are removed on the first flush.
            this.logger = new DatabaseLogger(logPath, logFlushInterval, 7) ;
            this.isInitialised = true ;
        }

        private void DataLogger(StackFrame stackframe, string message, string data, ReportLevelType reportType = ReportLevelType.Info)
        {
            if (!isInitialised)
                return;

            try
            {
                string line;
                string method = stackframe.GetMethod().ToString();

                // A line number of 0 means no symbol information was found, so the native code
                // offset is logged instead, for example "NO:42".
                if (stackframe.GetFileLineNumber() == 0)
                {
                    line = "NO:" + stackframe.GetNativeOffset().ToString();
                }
                else
                {
                    var filename = Path.GetFileName(stackframe.GetFileName());
                    line = stackframe.GetFileLineNumber().ToString() + "@" + filename;
                }

                Report report = new Report(reportType, line + " :" + method, PrivacyLevelType.Open, message, data);
                logger.Log(report);
            }
            catch (ObjectDisposedException)
            {
                // Suppress exception because the application can try to log to the database after it has been disposed
            }
        }
        #endregion
    }
}
