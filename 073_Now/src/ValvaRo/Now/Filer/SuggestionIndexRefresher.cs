using System;
using System.Threading;
using System.Threading.Tasks;
using ValvaRo.Suggestions;
using Pellenex.ValvaRo.FilingUI.Model;
using Common.Registry;

namespace ValvaRo.Now.Filer
{
    // Initial warm-up + periodic refresh of the client-suggestion index.
    //
    // The first refresh runs off the filer startup thread, then one runs every
    // RefreshLuceneWarmupTimer minutes. A refresh is skipped while the previous one
    // is still running, and per-tick failures are logged rather than propagated.
    internal sealed class SuggestionIndexRefresher : IDisposable
    {
        private readonly object _gate = new object();
        private Timer _timer;
        private bool _running;
        private bool _disposed;

        public void Start()
        {
            // When the setting is off, no timer is created, and Dispose has nothing to release.
            if (!UserSettings.EnableNewSuggestions)
            {
                return;
            }

            // Initial warm-up now (off the filer startup thread), then periodic refreshes.
            Task.Run(() => Refresh());

            // The setting is in minutes. The first tick comes one full interval after Start, in
            // addition to the immediate run above. A value of 0 makes the timer fire only once,
            // and a negative value makes the Timer constructor throw.
            var interval = TimeSpan.FromMinutes(UserSettings.RefreshLuceneWarmupTimer);
            _timer?.Dispose();
            _timer = new Timer(_ => Refresh(), null, interval, interval);
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _timer?.Dispose();
            _timer = null;
        }

        private void Refresh()
        {
            lock (_gate)
            {
                // Checked under the lock, so a tick racing with Dispose does nothing. A refresh
                // that is already running still finishes.
                if (_running || _disposed)
                {
                    return; // previous refresh still in progress, or shutting down
                }

                _running = true;
            }

            try
            {
                MailItemLocationRetriever.Initalise(IndexData.Instance);
            }
            catch (Exception ex)
            {
                Util.LogException("SuggestionIndexRefresher", ex);
            }
            finally
            {
                // Cleared in finally so that a failed refresh does not block every later one.
                lock (_gate)
                {
                    _running = false;
                }
            }
        }
    }
}
