using System;

namespace Pellenex.Diagnostics
{
    public enum ReportLevelType
    {
        Debug,
        Info,
        Warning,
        Error,
        Critical,
    }
    public enum PrivacyLevelType
    {
        Private,
        Open
    }

    public interface IReporter
    {
        event EventHandler<ReportEventArgs> Announce;
    }
}
