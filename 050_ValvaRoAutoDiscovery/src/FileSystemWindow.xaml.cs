/*
 * Runs file-system auto discovery over a list of setups loaded from a text file. The file comes
 * from the constructor argument, a file dialog, or AutoDiscoveryFileSystem.txt in the central
 * discovery directory. Each setup is validated, and any issues appear in SetupIssueListBox;
 * discovery refuses to start while issues remain or the list is empty. Discovery runs
 * FileSystemAutoDiscovery on a BackgroundWorker and reads progress codes by convention: 100 means
 * success, 0 means failure, and any other value carries a FileSystemUserState that updates the
 * counters. In central mode, discovery starts at construction and the window closes itself with
 * DialogResult true when the worker finishes.
 */
using ValvaRo.AutoDiscovery.Implementations.FileSystem;
using ValvaRo.AutoDiscovery.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

namespace ValvaRo.AutoDiscovery
{
    public partial class FileSystemWindow
    {
        /// <summary>
        /// Starts empty and is replaced whole on each load. Validation and discovery both read the
        /// current list.
        /// </summary>
        private List<Setup> _setupList = new List<Setup>();
        /// <summary>
        /// Set on the UI thread by a 0 or 100 progress report, and polled by the worker thread in
        /// Worker_DoWork.
        /// </summary>
        private bool _workCompleted;
        /// <summary>
        /// Holds the current run's worker so the button handler can refuse to start a second run
        /// while it is busy.
        /// </summary>
        private BackgroundWorker _worker;

        public FileSystemWindow(string setupFile = null)
        {
            InitializeComponent();

            // Loads and validates the given file first. Central mode below reloads from the
            // central directory instead.
            if (!string.IsNullOrWhiteSpace(setupFile))
            {
                _setupList = SetupUtilities.LoadSetups(setupFile);
                SetupFileLocationLabel.Text = setupFile;
                ValidateSetupList();
            }
            
            if (Globals.Settings.AutoDiscovery.CentralMode)
                RunCentralFileSystemDiscovery();
        }

        private void RunCentralFileSystemDiscovery()
        {
            // The minimised setting only changes the window state and the log text; discovery
            // proceeds the same either way.
            if (Globals.Settings.General.Minimised)
            {
                Logger.Log(LogProtocol.FileSystem, "Starting Central Auto Discovery in minimised mode");
                WindowState = WindowState.Minimized;
            }
            else
            {
                Logger.Log(LogProtocol.FileSystem, "Starting Central Auto Discovery in maximised mode");
            }

            SetupIssueListBox.Items.Clear();
            Logger.Log(LogProtocol.FileSystem, "Loading setups in derectory: " + Globals.CentralFileSystemDiscoveryDirectory);
            SetupFileLocationLabel.Text = Globals.CentralFileSystemDiscoveryDirectory;
            // The central setup file name is fixed; only its directory comes from Globals.
            _setupList = SetupUtilities.LoadSetups(Path.Combine(Globals.CentralFileSystemDiscoveryDirectory, "AutoDiscoveryFileSystem.txt"));
            ValidateSetupList();

            StartDiscoveryThread();
        }

        private void DiscoverLocationsButton_Click(object sender, RoutedEventArgs e)
        {
            // Central mode calls StartDiscoveryThread directly, so this busy check guards only
            // manual clicks.
            if (_worker != null && _worker.IsBusy)
            {
                return;
            }

            StartDiscoveryThread();
        }

        private void StartDiscoveryThread()
        {
            // Any listed validation issue, or an empty list, blocks the run. In central mode this
            // shows a message box instead of starting.
            if (SetupIssueListBox.Items.Count > 0 || _setupList.Count == 0)
            {
                System.Windows.MessageBox.Show("Please resolve the setup issue(s) before testing.", "Outstanding Issues",
                    System.Windows.MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Counters and statistics are zeroed before the worker starts so the first progress
            // report starts from a clean display.
            ResetFileSystemFields();
            Logger.Log(LogProtocol.FileSystem, "Starting AutoDiscovery..");
            ProgressStateLabel.Content = "Discovery Running...";
            var autoDiscovery = new FileSystemAutoDiscovery();
            _worker = new BackgroundWorker();
            _worker.WorkerSupportsCancellation = false;
            _worker.WorkerReportsProgress = true;
            _worker.DoWork += Worker_DoWork;
            _worker.ProgressChanged += Worker_ProgressChanged;
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            _workCompleted = false;
            // The FileSystemAutoDiscovery instance travels as the worker argument and is cast back
            // in Worker_DoWork.
            _worker.RunWorkerAsync(autoDiscovery);
        }

        private void OpenLocation_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Globals.FileSystemOutputDirectory);
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            var autoDiscovery = (FileSystemAutoDiscovery)e.Argument;
            autoDiscovery.RunAutoDiscovery(worker, _setupList);
            // Keeps the worker alive until a 0 or 100 progress report sets _workCompleted;
            // RunWorkerCompleted, which closes the window in central mode, only fires after this
            // loop exits. _workCompleted is reset before each run starts.
            while (!_workCompleted) { Thread.Sleep(1000); }
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressChanged runs on the thread that started the worker, so labels can be set
            // directly here.
            switch (e.ProgressPercentage)
            {
                case 100:
                    Logger.Log(LogProtocol.FileSystem, "Discovery completed successfully");
                    ProgressStateLabel.Content = "Discovery Finished";
                    _workCompleted = true;
                    break;
                case 0:
                    Logger.Log(LogProtocol.FileSystem, "Discovery failed");
                    ProgressStateLabel.Content = "Error Encountered";
                    _workCompleted = true;
                    break;
                default:
                    // Every percentage other than 0 and 100 must carry a FileSystemUserState, or
                    // this cast fails.
                    var state = (FileSystemUserState)e.UserState;
                    LocationsDiscoveredLabel.Content = state.LocationsDiscovered;
                    ForbiddenErrorLabel.Content = state.ForbiddenErrors;
                    UnknownErrorLabel.Content = state.UnknownErrors;
                    InvalidDirectoriesLabel.Content = state.InvalidDirectories;
                    InaccessibleDirectoriesLabel.Content = state.InaccessibleDirectories;
                    // LocationsDiscovered is not part of the total; only the four error counts are
                    // added.
                    var totalIssues = state.ForbiddenErrors + state.UnknownErrors + state.InvalidDirectories + state.InaccessibleDirectories;
                    TotalIssuesLabel.Content = totalIssues;
                    // Seconds since the run's start time, rounded to two places, so 12.3456 shows
                    // as "12.35".
                    TimeElapsedLabel.Content = Math.Round((DateTime.Now - state.StartTime).TotalSeconds, 2).ToString();
                    if (state.PreviewLocation != null)
                    {
                        PreviewLocationDataGrid.Items.Add(state.PreviewLocation);
                    }

                    break;
                }
        }

        private void ResetFileSystemFields()
        {
            Statistics.ResetFileSystemStatistics();
            LocationsDiscoveredLabel.Content = 0;
            ForbiddenErrorLabel.Content = 0;
            UnknownErrorLabel.Content = 0;
            InvalidDirectoriesLabel.Content = 0;
            InaccessibleDirectoriesLabel.Content = 0;
            TotalIssuesLabel.Content = 0;
            TimeElapsedLabel.Content = 0;
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            (sender as BackgroundWorker).Dispose();
            if (Globals.Settings.AutoDiscovery.CentralMode)
            {
                // Setting DialogResult requires the window to have been opened with ShowDialog,
                // which central mode therefore expects.
                DialogResult = true;
                Close();
            }
        }

        private void LoadSetupFileButton_Click(object sender, RoutedEventArgs e)
        {
            using (var fbd = new OpenFileDialog())
            {
                fbd.Filter = "Text|*.txt";
                fbd.InitialDirectory = Globals.FileSystemOutputDirectory;
                var result = fbd.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // Old issues are cleared before the reload so they no longer block discovery.
                    // ValidateSetupList itself only adds entries.
                    SetupIssueListBox.Items.Clear();
                    SetupFileLocationLabel.Text = fbd.FileName;
                    _setupList = SetupUtilities.LoadSetups(fbd.FileName);
                    ValidateSetupList();
                }
            }
        }

        private void ValidateSetupList()
        {
            if (_setupList.Count > 0)
            {
                for (int i = 0; i < _setupList.Count; i++)
                {
                    var output = SetupUtilities.ValidateSetup(_setupList[i]);
                    if (!string.IsNullOrWhiteSpace(output))
                    {
                        // Issues are numbered from 1, so a problem in the third setup reads "Setup
                        // 3: …".
                        SetupIssueListBox.Items.Add($"Setup {i + 1}: " + output.Trim());
                    }
                }
            }
        }

        private void OpenErrorLog_Click(object sender, RoutedEventArgs e)
        {
            var logFilePath = Path.Combine(Globals.FileSystemLogsDirectory, "Log.txt");
            // The log file is only opened if it exists; otherwise a message says nothing has been
            // logged.
            if (File.Exists(logFilePath))
            {
                Process.Start("notepad.exe", logFilePath);
            }
            else
            {
                System.Windows.MessageBox.Show("There are currently no logged issues for FileSystem auto discovery.");
            }
        }
    }
}
