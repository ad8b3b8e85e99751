/*
 * Page that waits for a fixed list of processes to exit before the wizard continues. The
 * constructor checks once; if any listed process is running it records how many there were and
 * when, and starts a 2-second repeating timer. Each tick re-checks under a static lock. When none
 * remain it logs, broadcasts GoToNextPage and stops the timer; otherwise, after 10 seconds it
 * publishes the names still running. The runningProcesses list is shared by the constructor, the
 * timer ticks and IsValidPage.
 */
using Pellenex.ValvaRo.BackupAndRestore.Logger;
using static Pellenex.ValvaRo.BackupAndRestore.Model.Communicator;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Timers;

namespace Pellenex.ValvaRo.BackupAndRestore.ViewModels
{
    /// <summary>
    /// Checks if the required ValvaRo apps are closed 
    /// </summary>
    public class CheckRunningProcessesViewModel : BaseViewModel
    {
        /// <summary>
        /// The list and timer must exist before InitialiseTimer, which fills the list through
        /// CheckIfProcessesAreClosed and then configures the timer.
        /// </summary>
        public CheckRunningProcessesViewModel()
        {
            runningProcesses = new List<string>();
            processesCheckTimer = new Timer();
            InitialiseTimer();
        }

        bool allRunning = true;

        /// <summary>
        /// This is to show checkbox in process status checked
        /// </summary>
        public bool AllRunning
        {
            get
            {
                return this.allRunning;
            }
            set
            {
                // Setters raise PropertyChanged only on a real change, so timer ticks that find
                // the same state send no notifications.
                if (this.allRunning != value)
                {
                    this.allRunning = value;

                    this.OnPropertyChanged("AllRunning");
                }
            }
        }

        bool closingStarted;

        /// <summary>
        ///  this is to show checkbox in process status unchecked
        /// </summary>
        public bool ClosingStarted
        {
            get
            {
                return this.closingStarted;
            }
            set
            {
                if (this.closingStarted != value)
                {
                    this.closingStarted = value;

                    this.OnPropertyChanged("ClosingStarted");

                    // AllRunning is kept the inverse of ClosingStarted whenever ClosingStarted
                    // changes; setting AllRunning directly does not update ClosingStarted.
                    AllRunning = !value;
                }
            }
        }


        bool processesAreClosing = true;

        /// <summary>
        /// This is to show the content while closing started
        /// </summary>
        public bool ProcessesAreClosing
        {
            get
            {
                return this.processesAreClosing;
            }
            set
            {
                if (this.processesAreClosing != value)
                {
                    this.processesAreClosing = value;

                    this.OnPropertyChanged("ProcessesAreClosing");
                }
            }
        }

        string processesStillRunning = string.Empty;

        /// <summary>
        /// Show if particular processes are running
        /// </summary>
        public string ProcessesStillRunning
        {
            get
            {
                return this.processesStillRunning;
            }
            set
            {
                if (this.processesStillRunning != value)
                {
                    this.processesStillRunning = value;
                    this.OnPropertyChanged("ProcessesStillRunning");
                }
            }
        }

        /// <summary>
        /// Static, so timer ticks from every instance share one lock.
        /// </summary>
        static object processesCheckGateway = new object();
        List<string> runningProcesses;
        /// <summary>
        /// Names are passed to Process.GetProcessesByName, which matches process names without the
        /// file extension.
        /// </summary>
        private static List<string> allProcesses = new List<string> { "Outlook", "ValvaRo.BackgroundIndexer", "ValvaRo.Filer.Core", "MMSearch", "ValvaRo.Startup" };

        /// <summary>
        /// Updates runningProcesses in place: names now found are added once, names no longer found
        /// are removed. Returns true only when none are running; if an exception is thrown it is
        /// logged and the result stays false.
        /// </summary>
        public bool CheckIfProcessesAreClosed()
        {

            bool isValid = false;

            try
            {
                foreach (var process in allProcesses)
                {
                    if (IsProcessRunning(process))
                    {
                        if (!runningProcesses.Contains(process))
                        {
                            runningProcesses.Add(process);
                        }
                    }
                    else if (runningProcesses.Contains(process))
                    {
                        runningProcesses.Remove(process);
                    }
                }

                // True when Outlook is not in the list, or when fewer processes run than at the
                // first check. Example: initialCount 3 and 2 now running gives true. During the
                // first check initialCount is still 0, so only Outlook's absence counts.
                ClosingStarted = (!runningProcesses.Contains("Outlook") || (initialCount != 0 && initialCount > runningProcesses.Count));

                isValid = runningProcesses.Count == 0;
            }
            catch (Exception ex)
            {
                BackupRestoreLogger.Instance.Log(ex.Message, ex, Pellenex.Diagnostics.ReportLevelType.High);
            }

            return isValid;
        }

        /// <summary>
        /// Performs a fresh check, which also updates the list and ClosingStarted, instead of
        /// reading the last tick's result.
        /// </summary>
        internal override bool IsValidPage()
        {
            return CheckIfProcessesAreClosed();
        }

        #region Timer Code

        readonly Timer processesCheckTimer;
        int initialCount;
        bool disposed;
        DateTime startTime;
        
        /// <summary>
        /// Caps tick logging: the first 100 still-running ticks are logged, the 101st logs the cap
        /// message, and from then on loopLogCount is 101 and nothing more is logged.
        /// </summary>
        int loopLogCount = 0;
        int loopLogMaxCount = 100;
        /// <summary>
        /// If every process is already closed, the timer is never started and this path sends no
        /// GoToNextPage.
        /// </summary>
        private void InitialiseTimer()
        {
            // Check existing running processes first
            if (!CheckIfProcessesAreClosed())
            {
                // Get initial open processes count
                initialCount = runningProcesses.Count;
                // Reference point for the 10-second delay before still-running names are shown.
                startTime = DateTime.Now;

                // Start checking process closure
                processesCheckTimer.Interval = 2000;
                // The handler is attached only here, once per instance.
                processesCheckTimer.Elapsed += new ElapsedEventHandler(ProcessesCheckTimer_Elapsed);

                // Keep checking till processes are closed
                processesCheckTimer.AutoReset = true;

                processesCheckTimer.Start();
            }
        }

        /// <summary>
        /// On every interval check the currently running processes
        /// </summary>
        private void ProcessesCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // TryEnter does not wait: if another tick still holds the lock, this tick is skipped.
            if (System.Threading.Monitor.TryEnter(processesCheckGateway))
            {
                try
                {
                    if (CheckIfProcessesAreClosed())
                    {
                        BackupRestoreLogger.Instance.Log("ValvaRo processes are closed", string.Empty, Pellenex.Diagnostics.ReportLevelType.Low);

                        // Stop checking
                        BackupAndRestoreCommunicator.NotifyColleagues(Enums.MediatorMessage.GoToNextPage, null);
                        // Stopped after the broadcast, so no further ticks re-check once the page
                        // has moved on.
                        processesCheckTimer.Stop();
                    }
                    else
                    {
                        // Example: "Outlook, MMSearch" when those two are still found.
                        var joinedProcessName = String.Join(", ", runningProcesses.ToArray());

                        // With a 2-second interval, ticks at about 2, 4, 6 and 8 seconds keep
                        // ProcessesAreClosing true; the tick at about 10 seconds first shows the
                        // list.
                        if (DateTime.Now.Subtract(startTime).TotalSeconds >= 10)
                        {
                            this.ProcessesStillRunning = "Processes which are still running:\n" + joinedProcessName;
                            this.ProcessesAreClosing = false;
                        }
                        else
                        {
                            this.ProcessesAreClosing = true;
                        }

                        if (loopLogCount < loopLogMaxCount)
                        {
                            loopLogCount++;
                            BackupRestoreLogger.Instance.Log("Processes still running", joinedProcessName, Pellenex.Diagnostics.ReportLevelType.Low);
                        }
                        else if (loopLogCount == loopLogMaxCount)
                        {
                            loopLogCount++;
                            BackupRestoreLogger.Instance.Log("Maximum log count for processes running reached", joinedProcessName, Pellenex.Diagnostics.ReportLevelType.Low);
                        }
                    }
                }
                finally
                {
                    // Reached only when TryEnter succeeded, so the lock is released only by the
                    // thread that holds it.
                    System.Threading.Monitor.Exit(processesCheckGateway);
                }
            }
        }

        /// <summary>
        /// True when at least one process with that name exists on the local machine.
        /// </summary>
        private bool IsProcessRunning(string processName)
        {
            Process[] allProcessWithName = Process.GetProcessesByName(processName);
            return allProcessWithName != null && allProcessWithName.Length > 0;
        }

        /// <summary>
        /// Disposes the timer only on an explicit dispose and only once, then lets the base class
        /// finish.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    processesCheckTimer.Dispose();
                }

                disposed = true;

                base.Dispose(disposing);
            }
        }

        #endregion       
    }
}
