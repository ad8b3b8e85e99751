namespace ValvaRo.SharePoint.REST
{
    /// <summary>
    /// Counts cancelled and failed logins.
    /// </summary>
    public class LogCounter
    {
        /// <summary>
        /// gets or sets the number of times login is cancelled.
        /// </summary>
        public int CancelDialogCount { get; set; }

        /// <summary>
        /// gets or sets the number of times login is failed.
        /// </summary>
        public int LoginFailedCount { get; set; }
    }
}
