/*
 * Event arguments that carry a single Report to handlers and serve as the base for
 * TimedReportEventArgs.
 */
namespace Pellenex.Diagnostics
{
    using System;

    public class ReportEventArgs : EventArgs
    {
        private readonly Report message ;

        public ReportEventArgs(Report message)
        {
            this.message = message ;
        }

        public Report Message
        {
            get { return this.message ; }
        }
    }
}
