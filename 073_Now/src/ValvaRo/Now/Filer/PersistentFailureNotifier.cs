/*
 * Tracks two kinds of filer failure and decides when to raise error toasts for them through
 * DesktopNotifier.ShowError. Callers report failures with OnDetected or OnFailedFilingAttempt and
 * clear every kind at once with OnResolved. The public methods and the timer callback all take the
 * same Gate lock, so _states and the registry values are changed by one thread at a time. Each
 * kind has its own FailureState, whose one-shot Timer moves Stage forward and re-arms itself.
 * Registry reads that fail count as not set, and failed writes are only logged.
 */
using Common.Registry;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ValvaRo.Now.Filer
{
    internal enum FailureKind
    {
        Authentication,
        ServiceUnavailable
    }

    // Drives the persistent filer-error toast policy: a first prompt once a failure is confirmed,
    // a second one an hour later, a third four hours after that, then one prompt per local day
    // until the failure is resolved (OnResolved). The active flag and last-notified date are kept
    // in the per-user registry so a daily prompt survives a filer restart without double-prompting.
    internal static class PersistentFailureNotifier
    {
        private static readonly TimeSpan ConfirmationWindow = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan AuthenticationConfirmationWindow = TimeSpan.FromSeconds(120);
        private static readonly TimeSpan Prompt2Delay = TimeSpan.FromHours(1);
        private static readonly TimeSpan Prompt3Delay = TimeSpan.FromHours(4);
        private const string RegistryKeyPath = @"Software\Pellenex\ValvaRo\Now Filer";

        private static readonly object Gate = new object();
        /// <summary>
        /// One entry per kind, created on first use by GetOrCreate and never removed; OnResolved
        /// resets entries in place.
        /// </summary>
        private static readonly Dictionary<FailureKind, FailureState> _states = new Dictionary<FailureKind, FailureState>();

        private sealed class FailureState
        {
            public bool Active;
            public int Stage;          // 1 = prompt-2 pending, 2 = prompt-3 pending, 3 = daily loop
            /// <summary>
            /// Time of the first detection in the current unconfirmed episode; null means no
            /// detection since start or since the last OnResolved.
            /// </summary>
            public DateTime? FirstObservedUtc;
            /// <summary>
            /// The pending one-shot timer for the next stage; each ScheduleTimer call disposes it
            /// and replaces it.
            /// </summary>
            public Timer Timer;
        }

        // Duration a failure must persist before it is treated as a genuine persistent failure.
        internal static TimeSpan ConfirmationWindowFor(FailureKind kind)
            => kind == FailureKind.Authentication ? AuthenticationConfirmationWindow : ConfirmationWindow;

        /// <summary>
        /// Records one observation of a failure of the given kind. More than one call is needed to
        /// confirm it, and once the failure is active further calls are ignored until OnResolved.
        /// </summary>
        public static void OnDetected(FailureKind kind)
        {
            lock (Gate)
            {
                var state = GetOrCreate(kind);
                if (state.Active)
                {
                    // Already confirmed - nothing to do until resolved.
                    return;
                }

                var now = DateTime.UtcNow;
                // The first detection only starts the clock; confirmation needs a later call at
                // least one window after it. Example: an Authentication failure seen at 10:00:00
                // and again at 10:01:00 stays pending; a call at 10:02:00 or later activates it.
                if (!state.FirstObservedUtc.HasValue)
                {
                    state.FirstObservedUtc = now;
                    return;
                }

                if (now - state.FirstObservedUtc.Value < ConfirmationWindowFor(kind))
                {
                    return;
                }

                Activate(kind, state);
            }
        }

        // Failed filing attempt: activates the Authentication failure if it is not active yet.
        // While prompt 3 is pending it is shown now and the daily reminder loop takes over; once
        // in the loop, the daily reminder runs immediately.
        public static void OnFailedFilingAttempt()
        {
            lock (Gate)
            {
                // Unlike OnDetected, this path skips the confirmation window entirely.
                var state = GetOrCreate(FailureKind.Authentication);
                if (!state.Active)
                {
                    // No persistent error yet - activate it now.
                    Activate(FailureKind.Authentication, state);
                    return;
                }

                if (state.Stage == 2) // was waiting on prompt 3 - hand over to the reminder loop
                {
                    ShowPrompt(FailureKind.Authentication);
                    WriteLastNotified(FailureKind.Authentication, Today());
                    state.Stage = 3;
                    // Prompt 3 is shown early here, and the pending Stage 2 timer is replaced with
                    // one that fires at the next local midnight.
                    ScheduleTimer(FailureKind.Authentication, state, TimeUntilNextLocalMidnight());
                    return;
                }

                // With Stage 1 (prompt 2 pending) nothing is done here, and the scheduled prompt-2
                // timer fires as planned.
                if (state.Stage == 3)
                {
                    // Reminder loop is already running - run it now.
                    RunDailyAndReschedule(FailureKind.Authentication, state);
                }
            }
        }

        public static void OnResolved()
        {
            lock (Gate)
            {
                // Every kind is reset and its registry values deleted, including kinds not seen
                // this session, so a marker left by an earlier session is cleared too.
                foreach (FailureKind kind in Enum.GetValues(typeof(FailureKind)))
                {
                    if (_states.TryGetValue(kind, out var state))
                    {
                        state.Timer?.Dispose();
                        state.Timer = null;
                        state.Active = false;
                        state.Stage = 0;
                        state.FirstObservedUtc = null;
                    }

                    ClearPersisted(kind);
                }
            }
        }

        private static void Activate(FailureKind kind, FailureState state)
        {
            state.Active = true;
            // The marker must be read before it is written. A true value means an earlier filer
            // session had already confirmed this kind, and that is what skips prompts 1 to 3 after
            // a restart.
            bool wasActive = ReadActiveMarker(kind);
            WriteActiveMarker(kind, true);

            if (wasActive)
            {
                // Already confirmed before this filer session: go straight to the daily reminder.
                state.Stage = 3;
                // RunDailyAndReschedule compares LastNotified with today, so a restart on a day
                // that already had a prompt shows nothing and only re-arms the timer for midnight.
                RunDailyAndReschedule(kind, state);
                return;
            }

            ShowPrompt(kind);
            WriteLastNotified(kind, Today());
            state.Stage = 1;

            // Stage 1 means prompt 2 is due when this timer fires, one hour after prompt 1.
            ScheduleTimer(kind, state, Prompt2Delay);
        }

        private static void OnTimer(FailureKind kind)
        {
            lock (Gate)
            {
                // A callback that runs after OnResolved finds Active false and returns without
                // prompting.
                if (!_states.TryGetValue(kind, out var state) || !state.Active)
                {
                    return;
                }

                // Timeline for an activation at 09:00: prompt 2 at 10:00 (Stage 1 to 2), prompt 3
                // at 14:00 (Stage 2 to 3), then a check at each local midnight that shows at most
                // one prompt per day.
                switch (state.Stage)
                {
                    case 1:
                        ShowPrompt(kind);
                        WriteLastNotified(kind, Today());
                        state.Stage = 2;
                        ScheduleTimer(kind, state, Prompt3Delay);
                        break;
                    case 2:
                        ShowPrompt(kind);
                        WriteLastNotified(kind, Today());
                        state.Stage = 3;
                        ScheduleTimer(kind, state, TimeUntilNextLocalMidnight());
                        break;
                    case 3:
                    // Any stage other than 1 or 2 runs the daily loop.
                    default:
                        RunDailyAndReschedule(kind, state);
                        break;
                }
            }
        }

        // Daily reminder body: show at most one prompt per local day, then re-arm the timer for
        // the next local midnight.
        private static void RunDailyAndReschedule(FailureKind kind, FailureState state)
        {
            // LastNotified holds a local yyyy-MM-dd string, so a plain string comparison tells
            // whether today's prompt has already gone out. A missing or unreadable value (null)
            // never matches, so it prompts.
            if (ReadLastNotified(kind) != Today())
            {
                ShowPrompt(kind);
                WriteLastNotified(kind, Today());
            }

            ScheduleTimer(kind, state, TimeUntilNextLocalMidnight());
        }

        // Caller must hold Gate.
        private static void ScheduleTimer(FailureKind kind, FailureState state, TimeSpan due)
        {
            // Disposing the old timer first keeps at most one pending timer per kind.
            state.Timer?.Dispose();
            // Non-recurring; the callback re-arms itself after each run.
            state.Timer = new Timer(_ => OnTimer(kind), null, due, Timeout.InfiniteTimeSpan);
        }

        // Caller must hold Gate.
        private static FailureState GetOrCreate(FailureKind kind)
        {
            if (!_states.TryGetValue(kind, out var state))
            {
                state = new FailureState();
                _states[kind] = state;
            }

            return state;
        }

        private static void ShowPrompt(FailureKind kind)
        {
            var message = GetMessage(kind);
            DesktopNotifier.ShowError(message.title, message.body);
            Util.Log($"PersistentFailureNotifier prompt shown for {kind}");
        }

        private static (string title, string body) GetMessage(FailureKind kind)
        {
            switch (kind)
            {
                case FailureKind.Authentication:
                    return ("Authentication error", "ID token is not available or missing. Cannot authenticate API request");
                case FailureKind.ServiceUnavailable:
                default:
                    return ("PubSub error", "Looks like an error was encountered." + Environment.NewLine + "Could not retrieve client access URI from API. If the issue persists please contact Support.");
            }
        }
        /// <summary>
        /// Registry value names are this prefix followed by "Active" or "LastNotified", for example
        /// AuthActive or ServiceLastNotified.
        /// </summary>
        private static string RegistryPrefix(FailureKind kind) => kind == FailureKind.Authentication ? "Auth" : "Service";

        private static bool ReadActiveMarker(FailureKind kind)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
                {
                    // Only a DWORD value (read back as int) that is non-zero counts as active. A
                    // missing key, another value type or an exception all give false.
                    return key?.GetValue(RegistryPrefix(kind) + "Active") is int value && value != 0;
                }
            }
            catch (Exception ex)
            {
                Util.LogException("PersistentFailureNotifier.ReadActiveMarker", ex);
                return false;
            }
        }

        private static void WriteActiveMarker(FailureKind kind, bool active)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath))
                {
                    key?.SetValue(RegistryPrefix(kind) + "Active", active ? 1 : 0, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                Util.LogException("PersistentFailureNotifier.WriteActiveMarker", ex);
            }
        }

        private static string ReadLastNotified(FailureKind kind)
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
                {
                    return key?.GetValue(RegistryPrefix(kind) + "LastNotified") as string;
                }
            }
            catch (Exception ex)
            {
                Util.LogException("PersistentFailureNotifier.ReadLastNotified", ex);
                return null;
            }
        }

        private static void WriteLastNotified(FailureKind kind, string date)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath))
                {
                    key?.SetValue(RegistryPrefix(kind) + "LastNotified", date, RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                Util.LogException("PersistentFailureNotifier.WriteLastNotified", ex);
            }
        }

        private static void ClearPersisted(FailureKind kind)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath))
                {
                    if (key == null) return;
                    // Passing false means deleting a value that is already missing does not throw.
                    key.DeleteValue(RegistryPrefix(kind) + "Active", false);
                    key.DeleteValue(RegistryPrefix(kind) + "LastNotified", false);
                }
            }
            catch (Exception ex)
            {
                Util.LogException("PersistentFailureNotifier.ClearPersisted", ex);
            }
        }

        /// <summary>
        /// Uses local time, so the one-prompt-per-day limit follows the user's calendar day rather
        /// than UTC.
        /// </summary>
        private static string Today() => DateTime.Now.ToString("yyyy-MM-dd");

        private static TimeSpan TimeUntilNextLocalMidnight()
        {
            var now = DateTime.Now;
            // Example: at 08:00 the delay is 16 hours; at 23:59:30 the raw delay of 30 seconds is
            // raised to the one-minute floor.
            var due = now.Date.AddDays(1) - now;
            return due < TimeSpan.FromMinutes(1) ? TimeSpan.FromMinutes(1) : due;
        }
    }
}
