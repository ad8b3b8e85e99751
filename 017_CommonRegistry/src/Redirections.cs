using System;
using Pellenex.Diagnostics;

namespace Common.Registry
{
    /// <summary>
    /// Looks up folders that the mirrored configuration redirects elsewhere.
    /// </summary>
    public class Redirections : MirroredSettings, IReporter
    {
        public event EventHandler<ReportEventArgs> Announce;

        /// <summary>
        /// Returns the configured path for the key with environment variables expanded, or the
        /// fallback when nothing is configured.
        /// </summary>
        public string Obtain(string key, string fallback)
        {
            var path = this.ReadString(key);
            if (string.IsNullOrWhiteSpace(path))
            {
                this.OnAnnounce(new Report(ReportLevelType.Information, this, "No redirection configured, using fallback", key));
                return fallback;
            }

            path = Environment.ExpandEnvironmentVariables(path);
            this.OnAnnounce(new Report(ReportLevelType.Information, this, "Redirected " + key, path));
            return path;
        }

        protected virtual void OnAnnounce(Report report)
        {
            this.Announce?.Invoke(this, new ReportEventArgs(report));
        }
    }
}
