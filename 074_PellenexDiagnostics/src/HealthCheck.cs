/*
 * Scans the Windows Application event log for Error entries with selected instance IDs that were
 * written after a given UTC time. FaultsDetected checks two single-ID ranges and returns false on
 * any exception, while SimulateError writes an event through WinEventLog and ignores failures.
 */
using System;
using System.Diagnostics;

namespace Pellenex.Diagnostics
{
    public class HealthCheck
    {

        /// <summary>
        /// Both checks run even after the first one matches; for example, 210 becomes instance ID
        /// 28210. Any exception gives false instead of propagating.
        /// </summary>
        public static bool FaultsDetected(DateTime lastCheckedTimeUTC)
        {
            try
            {

                bool faultsDetected = false;

                // 210 - Outlook crashes
                if (ValvaRoErrorsDetected(lastCheckedTimeUTC, 210, 210))
                    faultsDetected = true;

                // 220 - Outlook.exe Heap Error
                if (ValvaRoErrorsDetected(lastCheckedTimeUTC, 220, 220))
                    faultsDetected = true;

                return faultsDetected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Any exception from the write is swallowed, so the caller gets no sign of a failure.
        /// </summary>
        public static void SimulateError()
        {
            try
            {
                WinEventLog.WriteEvent("Simulated ValvaRo Error", 200);
            }

            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the log entries in order and returns at the first one that passes all four tests.
        /// TimeGenerated is local time, so it is converted to UTC before comparing. The ID range is
        /// inclusive, from 28000 plus the minimum to 28000 plus the maximum.
        /// </summary>
        private static bool ValvaRoErrorsDetected(DateTime lastCheckedTimeUTC, int errorMinNumber, int errorMaxNumber)
        {
            string source = "Application";
            long errorMin = 28000 + errorMinNumber;
            long errorMax = 28000 + errorMaxNumber;

            using (EventLog event_log = new EventLog("Application"))
            {
                foreach (EventLogEntry event_log_entry in event_log.Entries)
                {
                    if (event_log_entry.TimeGenerated.ToUniversalTime() > lastCheckedTimeUTC)
                    {
                        if (event_log_entry.InstanceId >= errorMin && event_log_entry.InstanceId <= errorMax)
                        {
                            if (event_log_entry.EntryType == EventLogEntryType.Error)
                            {
                                if (event_log_entry.Source == source)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            }
        }

    }
}
