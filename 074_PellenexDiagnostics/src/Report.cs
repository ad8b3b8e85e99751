/*
 * An immutable log entry holding a level, context text, a privacy level, a message, optional data
 * and the name of the thread that created it. The shorter constructors fill in defaults and chain
 * down to the last one. The defaults are level Info, privacy Open when no data is given, privacy
 * Private when data is given without a privacy level, and the name of the thread building the
 * report.
 */
namespace Pellenex.Diagnostics
{
    using System.Globalization ;
    using System.Threading ;

    public sealed class Report
    {
        private readonly ReportLevelType reportLevel ;
        private readonly string context ;
        private readonly PrivacyLevelType privacyLevel ;
        private readonly string message ;
        private readonly string data ;
        private readonly string threadName ;

        #region Constructors
        /// <summary>
        /// context is typed object, so even a string argument resolves to the object overloads
        /// below and is stored as "System.String". Only the string-typed overloads keep the text as
        /// given.
        /// </summary>
        public Report(object context, string message)
            : this(ReportLevelType.Info, context, message)
        {
        }

        public Report(ReportLevelType reportLevel, object context, string message)
            : this(reportLevel, context, PrivacyLevelType.Open, message, null)
        {
        }

        public Report(object context, string message, string data)
            : this(ReportLevelType.Info, context, message, data)
        {
        }

        public Report(ReportLevelType reportLevel, object context, string message, string data)
            : this(reportLevel, context, PrivacyLevelType.Private, message, data)
        {
        }

        public Report(object context, PrivacyLevelType privacyLevel, string message, string data)
            : this(ReportLevelType.Info, context, privacyLevel, message, data)
        {
        }

        public Report(ReportLevelType reportLevel, object context, PrivacyLevelType privacyLevel, string message, string data)
            : this(reportLevel, context, privacyLevel, message, data, CurrentThreadName())
        {
        }
        
        public Report(ReportLevelType reportLevel, string context, PrivacyLevelType privacyLevel, string message, string data)
            : this(reportLevel, context, privacyLevel, message, data, CurrentThreadName())
        {
        }

        /// <summary>
        /// Turns the context object into its runtime type name; for example, a Logger instance
        /// gives "Pellenex.Diagnostics.Logger". A null context throws NullReferenceException.
        /// </summary>
        public Report(ReportLevelType reportLevel, object context, PrivacyLevelType privacyLevel, string message, string data, string threadName)
            : this(reportLevel, context.GetType().ToString(), privacyLevel, message, data, threadName)
        {
        }
        
        public Report(ReportLevelType reportLevel, string context, PrivacyLevelType privacyLevel, string message, string data, string threadName)
        {
            this.reportLevel = reportLevel ;
            this.context = context ;
            this.privacyLevel = privacyLevel ;
            this.message = message ;
            this.data = data ;
            this.threadName = threadName ;
        }
        #endregion

        #region Properties
        public ReportLevelType ReportLevel
        {
            get { return this.reportLevel ; }
        }

        public string Context
        {
            get { return this.context ; }
        }

        public PrivacyLevelType PrivacyLevel
        {
            get { return this.privacyLevel ; }
        }

        public string Message
        {
            get { return this.message ; }
        }

        public string Data
        {
            get { return this.data ; }
        }

        public string ThreadName
        {
            get { return this.threadName ; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// An unnamed thread falls back to its managed thread ID as invariant text, such as "7".
        /// </summary>
        private static string CurrentThreadName()
        {
            Thread currentThread = Thread.CurrentThread;
            string currentThreadName = currentThread.Name;
            if (currentThreadName == null)
            {
                currentThreadName = currentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture);
            }
            return currentThreadName;
        }
        #endregion
    }
}
