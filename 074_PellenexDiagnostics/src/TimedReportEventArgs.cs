/*
 * Adds the log time to ReportEventArgs. DatabaseLogger raises MessageLogged with this type and
 * passes the same timestamp that it queues with the report.
 */
namespace Pellenex.Diagnostics
{
    using System;

    public class TimedReportEventArgs : ReportEventArgs
    {
        private readonly DateTime time ;

        public TimedReportEventArgs(DateTime time, Report message)
            : base(message)
        {
            this.time = time ;
        }

        public DateTime Time
        {
            get { return this.time ; }
        }
    }
}
