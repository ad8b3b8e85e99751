using System;

namespace Pellenex.Diagnostics
{
    // Ranked: the logger drops levels below its threshold and flushes from Error up, so every
    // name the components report with sits in the band of the level it means.
    public enum ReportLevelType
    {
        Debug = 0,
        /// <summary>
        /// Unnumbered names count on from the last explicit value, so Trace is 1, Information 101
        /// and Severe 403. A band stays distinct only while it holds fewer than 100 names.
        /// </summary>
        Trace, MethodTrace, Verbose, verbose, Detail, Detailed, Details, ReportLevelDebug, FullReport, All, PathActions, Comment, Output,
        Info = 100,
        Information, info, INF, INFO, Informational, InformationMessage, InformationMessageWithStackStrace, Default, Normal, General,
        Basic, Brief, Minimal, Summary, Production, Processing, success, Success, Low, Minor, Expected,
        Warning = 200,
        warning, WARNING, Warn, WARN, Alert, Medium, Problem, Assert,
        Error = 300,
        error, ERROR, ERR, Err, err, Exception, ApplicationError, PARAMETER_EXCEPTION, ReportLevelError, ErrorsOnly, High,
        Critical = 400,
        Fatal, CriticalError, Severe,
    }
    /// <summary>
    /// Values follow declaration order from 0, so inserting or reordering a name shifts every value
    /// after it.
    /// </summary>
    public enum PrivacyLevelType
    {
        Private,
        Open,
        Public, Medium, None, Basic, Confidential, LowClassified, OperationalData, System, Low, AvailableToUser, Internal, Full,
        Default, ClientIdentifiableInformation, User, Restricted, Personal
    }

    public interface IReporter
    {
        event EventHandler<ReportEventArgs> Announce;
    }
}
