/*
 * Runs one auto-discovery pass as a console process. Main logs each stage and, when the instance
 * check setting is on, exits if another process holds a named mutex. It then runs the manager's
 * update synchronously while a background task repeats a check. The two share the ProcessTracker
 * flags: RunningAutoDiscovery keeps the check loop going, and WritingToDatabase delays the loop's
 * forced exit until a write finishes.
 */
using Cyredor;
using Common.Registry;
using Pellenex.Diagnostics;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace ValvaRo.AutoDiscoveryLocations
{
    public class Program
    {
        /// <summary>
        /// A static field, so the mutex stays referenced for the whole run and both Main and the
        /// monitor can release it.
        /// </summary>
        static System.Threading.Mutex _singleton;

        public static void Main(string[] args)
        {
            AutoDiscoveryLocationsLogger.Instance.Log("Starting AutoDiscovery", string.Empty, ReportLevelType.Processing);
            // Flushing after each message writes it out before the next stage, which may end the
            // process.
            AutoDiscoveryLocationsLogger.Instance.Flush();

            if (global::Common.Registry.UserSettings.AutodiscoveryInstanceCheck)
            {
                // Requests initial ownership, then waits with a zero timeout. The wait returns at
                // once: true when this process holds the mutex, false when another process does,
                // in which case this one exits.
                _singleton = new System.Threading.Mutex(true, "{D888A5FD-DDEB-4AEB-B44C-A7C2AB146F40}");
                if (!_singleton.WaitOne(TimeSpan.Zero, true))
                {
                    AutoDiscoveryLocationsLogger.Instance.Log("Exiting AutoDiscovery as an instance is already running", string.Empty, ReportLevelType.Warning);
                    AutoDiscoveryLocationsLogger.Instance.Flush();
                    Environment.Exit(0);
                }
            }

            AutoDiscoveryLocationsLogger.Instance.Log("Creating AutoDiscovery Manager", string.Empty, ReportLevelType.Processing);
            AutoDiscoveryLocationsLogger.Instance.Flush();

            var autoDiscoveryLocationsManager = new AutoDiscoveryLocationsManager();

            // Set before the monitor starts so that its loop runs from the first check; clearing
            // it after the update lets the loop end after its current sleep.
            ProcessTracker.RunningAutoDiscovery = true;
            Task.Run(() => MonitorValvaRoRunning());

            autoDiscoveryLocationsManager.UpdateAutoDiscoverLocations();

            ProcessTracker.RunningAutoDiscovery = false;
            if (_singleton != null) _singleton.ReleaseMutex();
            AutoDiscoveryLocationsLogger.Instance.Log("Completed AutoDiscovery", string.Empty, ReportLevelType.Processing);
            AutoDiscoveryLocationsLogger.Instance.Flush();
        }

        public static async Task MonitorValvaRoRunning()
        {
            bool interopReady = false;
            Assembly assembly = Assembly.GetExecutingAssembly();
            // Checks every five seconds while discovery runs. When the check fails, it waits in
            // one-second steps for any database write to finish, then logs and ends the whole
            // process with exit code 0, even though Main has not returned.
            while (ProcessTracker.RunningAutoDiscovery)
            {
                // The controller is created and disposed around each single check.
                using (new StartupController("ValvaRo", assembly))
                {
                    interopReady = ProtectionHelper.isSharedMemoryProtectionValid("BSM-961a29fc-adc0-11e3-a5e2-0800200c9a66-15-4");
                }
                if (!interopReady)
                {
                    // Except Stop if we are writing to the Database
                    while (ProcessTracker.WritingToDatabase)
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    AutoDiscoveryLocationsLogger.Instance.Log("Stopping AutoDiscovery", "ValvaRo not running", ReportLevelType.Critical);
                    if (global::Common.Registry.UserSettings.AutodiscoveryInstanceCheck && _singleton != null) _singleton.ReleaseMutex();
                    System.Environment.Exit(0);
                }
                else
                {
                    System.Threading.Thread.Sleep(5000);
                }
            }
        }


    }
}
