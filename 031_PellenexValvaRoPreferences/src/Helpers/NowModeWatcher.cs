/*
 * Watches a per-user registry key and raises Changed once one mode value differs from what was
 * read at construction. TryCreate opens the key and arms a one-shot wait. Each registry
 * notification runs OnNotified on a thread-pool thread, which either raises Changed or re-arms. A
 * shared lock guards the wait registration and the disposed flag so Dispose, Arm and OnNotified do
 * not race.
 */
namespace Pellenex.ValvaRo.Preferences.Helpers
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;

    using Microsoft.Win32;
    using Microsoft.Win32.SafeHandles;

    // NowModeWatcher - uses no WPF types. The caller is responsible for
    // marshalling event invocations onto the UI thread (e.g. via
    // Dispatcher.BeginInvoke).
    internal sealed class NowModeWatcher : IDisposable
    {
        private const string MirrorSubKey = @"Software\brineLix\ValvaRo\EmailSettingsCfg Mirror";

        private const string NowModeValueName = "Nowmode";

        /// <summary>
        /// Notify filter that asks the registry to signal when a value under the key is set.
        /// </summary>
        private const uint REG_NOTIFY_CHANGE_LAST_SET = 0x00000004;

        private readonly RegistryKey key;

        private readonly AutoResetEvent notifyEvent;

        /// <summary>
        /// Baseline for comparison; each notification is compared with this first reading, not with
        /// the last value seen.
        /// </summary>
        private readonly int initialNowMode;

        private readonly object gate = new object();

        private RegisteredWaitHandle waitRegistration;

        private bool disposed;

        private NowModeWatcher(RegistryKey key)
        {
            this.key = key;
            this.notifyEvent = new AutoResetEvent(false);
            this.initialNowMode = ReadNowMode(key);
        }

        public event EventHandler Changed;

        /// <summary>
        /// Returns null when the key does not exist, so callers must handle having no watcher.
        /// </summary>
        public static NowModeWatcher TryCreate()
        {
            var key = Registry.CurrentUser.OpenSubKey(MirrorSubKey, false);
            if (key == null)
            {
                return null;
            }

            var watcher = new NowModeWatcher(key);
            watcher.Arm();
            return watcher;
        }

        /// <summary>
        /// Only the first call does work. The handles are disposed outside the lock, after the flag
        /// has stopped OnNotified and Arm from registering again.
        /// </summary>
        public void Dispose()
        {
            lock (this.gate)
            {
                if (this.disposed)
                {
                    return;
                }

                this.disposed = true;
                this.UnregisterWait();
            }

            this.notifyEvent.Dispose();
            this.key.Dispose();
        }

        private static int ReadNowMode(RegistryKey key)
        {
            var value = key.GetValue(NowModeValueName, 0);
            return value == null ? 0 : Convert.ToInt32(value);
        }

        /// <summary>
        /// A registry change request signals only once, so each round registers a one-shot
        /// thread-pool wait and then asks for a new notification. If the request returns a nonzero
        /// code, the wait is removed and watching ends without raising Changed.
        /// </summary>
        private void Arm()
        {
            lock (this.gate)
            {
                if (this.disposed)
                {
                    return;
                }

                this.waitRegistration = ThreadPool.RegisterWaitForSingleObject(
                    this.notifyEvent,
                    this.OnNotified,
                    null,
                    Timeout.Infinite,
                    true);

                int rc = RegNotifyChangeKeyValue(
                    this.key.Handle,
                    false,
                    REG_NOTIFY_CHANGE_LAST_SET,
                    this.notifyEvent.SafeWaitHandle,
                    true);

                if (rc != 0)
                {
                    this.UnregisterWait();
                }
            }
        }

        /// <summary>
        /// After Changed fires the watcher is not re-armed, so it signals at most once. A
        /// notification that leaves the value equal to the baseline re-arms instead. Example: with
        /// a baseline of 0, setting the value to 1 raises Changed; setting it back to 0 first just
        /// re-arms.
        /// </summary>
        private void OnNotified(object state, bool timedOut)
        {
            lock (this.gate)
            {
                if (this.disposed)
                {
                    return;
                }

                this.UnregisterWait();
            }

            if (ReadNowMode(this.key) != this.initialNowMode)
            {
                this.Changed?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                this.Arm();
            }
        }

        private void UnregisterWait()
        {
            if (this.waitRegistration != null)
            {
                this.waitRegistration.Unregister(null);
                this.waitRegistration = null;
            }
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegNotifyChangeKeyValue(
            SafeRegistryHandle hKey,
            bool bWatchSubtree,
            uint dwNotifyFilter,
            SafeWaitHandle hEvent,
            bool fAsynchronous);
    }
}
