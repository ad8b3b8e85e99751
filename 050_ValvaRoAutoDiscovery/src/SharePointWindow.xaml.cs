using ValvaRo.AutoDiscovery.Implementations.SharePoint;
using ValvaRo.AutoDiscovery.Utilities;
using Pellenex.Diagnostics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using Logger = ValvaRo.AutoDiscovery.Utilities.Logger;

namespace ValvaRo.AutoDiscovery
{
    /// <summary>
    /// Runs SharePoint discovery over the loaded setups and writes the collections. As the
    /// performance checker it runs the deployed setups (AutoDiscoverySharePoint.txt in the shared
    /// configuration) with the stored sign-in of the first tenant, and reports each setup's
    /// locations, queries and time.
    /// </summary>
    public partial class SharePointWindow
    {
        private List<Setup> _setupList = new List<Setup>();
        private readonly bool _performanceChecker;
        private string _rootSite;
        private bool _workCompleted;
        private int _setupIndex;
        private BackgroundWorker _worker;

        public SharePointWindow() : this(false, null)
        {
        }

        public SharePointWindow(bool performanceChecker, string setupFile)
        {
            InitializeComponent();
            _performanceChecker = performanceChecker;

            if (performanceChecker)
            {
                Title = "Discovered Locations Performance Checker";
                string sharedConfigPath = global::Common.Registry.SharedConfig.Path;
                if (sharedConfigPath.StartsWith("sharepoint:", StringComparison.OrdinalIgnoreCase))
                {
                    Stream stream = SharePointAutoDiscovery.GetSetupFileStream(sharedConfigPath);
                    _setupList = stream == null ? new List<Setup>() : SetupUtilities.LoadSetups(stream, out _);
                }
                else if (File.Exists(Path.Combine(sharedConfigPath, "AutoDiscoverySharePoint.txt")))
                {
                    _setupList = SetupUtilities.LoadSetups(Path.Combine(sharedConfigPath, "AutoDiscoverySharePoint.txt"));
                }

                SetupFileLocationLabel.Text = sharedConfigPath;
                string tenant = global::Common.Registry.UserSettings.TenantSiteForSharePointBrowser.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                _rootSite = tenant == null ? null : new Uri(tenant).Host;
                ValidateSetupList();
                if (_setupList.Count == 0)
                    SetupIssueListBox.Items.Add("No SharePoint setups found in " + sharedConfigPath);
            }
            else if (!string.IsNullOrWhiteSpace(setupFile))
            {
                _setupList = SetupUtilities.LoadSetups(setupFile);
                SetupFileLocationLabel.Text = setupFile;
                ValidateSetupList();
            }

            if (Globals.Settings.AutoDiscovery.CentralMode && !performanceChecker)
                RunCentralSharePointDiscovery();
        }

        private void RunCentralSharePointDiscovery()
        {
            if (Globals.Settings.General.Minimised)
            {
                Logger.Log(LogProtocol.SharePoint, "Starting Central Auto Discovery in minimised mode");
                WindowState = WindowState.Minimized;
            }
            else
            {
                Logger.Log(LogProtocol.SharePoint, "Starting Central Auto Discovery in maximised mode");
            }

            SetupIssueListBox.Items.Clear();
            SetupFileLocationLabel.Text = Globals.CentralSharePointDiscoveryDirectory;
            _setupList = SetupUtilities.LoadSetups(Path.Combine(Globals.CentralSharePointDiscoveryDirectory, "AutoDiscoverySharePoint.txt"));
            ValidateSetupList();
            StartDiscoveryThread();
        }

        private void DiscoverLocationsButton_Click(object sender, RoutedEventArgs e)
        {
            StartDiscoveryThread();
        }

        private void StartDiscoveryThread()
        {
            if (SetupIssueListBox.Items.Count > 0 || _setupList.Count == 0)
            {
                System.Windows.MessageBox.Show("Please resolve the setup issue(s) before testing.", "Outstanding Issues",
                    System.Windows.MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            ResetSharePointFields();
            Logger.Log(LogProtocol.SharePoint, "Starting AutoDiscovery..");
            ProgressStateLabel.Content = "Discovery Running...";
            DiscoverLocationsButton.IsEnabled = false;

            _workCompleted = false;
            _setupIndex = 0;
            _worker = new BackgroundWorker();
            _worker.WorkerSupportsCancellation = false;
            _worker.WorkerReportsProgress = true;
            _worker.DoWork += Worker_DoWork;
            _worker.ProgressChanged += Worker_ProgressChanged;
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            _worker.RunWorkerAsync(new SharePointAutoDiscovery());
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            var autoDiscovery = (SharePointAutoDiscovery)e.Argument;

            autoDiscovery.RunAutoDiscovery(worker, _setupList, _rootSite).Wait();

            // Released when the UI thread sees the final report (100 or 0).
            while (!_workCompleted)
            {
                Thread.Sleep(1000);
            }
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var state = e.UserState as SharePointUserState;
            switch (e.ProgressPercentage)
            {
                case 100:
                    Logger.Log(LogProtocol.SharePoint, "Discovery completed successfully");
                    ProgressStateLabel.Content = "Discovery Finished";
                    ShowState(state);
                    _workCompleted = true;
                    break;
                case 0:
                    Logger.Log(LogProtocol.SharePoint, "Discovery failed");
                    ProgressStateLabel.Content = "Error Encountered";
                    _workCompleted = true;
                    break;
                case 50:
                    // One setup finished: its own locations, queries and time.
                    _setupIndex++;
                    string outcome = $"Setup {_setupIndex}: {state.LocationsDiscovered} locations, {state.TotalQueries} queries, {Math.Round(state.TotalTimeElapsed, 2)} s";
                    ProgressStateLabel.Content = outcome;
                    Logger.Log(LogProtocol.SharePoint, outcome);
                    if (_performanceChecker)
                        PerformanceCheckerLogger.Instance.Log("Setup discovered", outcome, ReportLevelType.Info);
                    break;
                default:
                    LocationsDiscoveredLabel.Content = Statistics.SharePoint_LocationsDiscovered;
                    if (state?.PreviewLocation != null)
                    {
                        PreviewLocationDataGrid.Items.Add(state.PreviewLocation);
                    }
                    break;
            }
        }

        private void ShowState(SharePointUserState state)
        {
            if (state == null)
                return;
            LocationsDiscoveredLabel.Content = state.LocationsDiscovered;
            SiteQueriesLabel.Content = state.SiteQueries;
            DocLibQueriesLabel.Content = state.DocLibQuieries;
            FolderQueriesLabel.Content = state.FolderQueries;
            ItemsNotFoundLabel.Content = state.ItemsNotFound;
            TotalIssuesLabel.Content = state.SiteLevelIssues + state.DocLibLevelIssues + state.FolderLevelIssues;
            TimeElapsedLabel.Content = Math.Round((DateTime.Now - state.StartTime).TotalSeconds, 2).ToString();
        }

        private void ResetSharePointFields()
        {
            Statistics.ResetSharePointStatistics();
            LocationsDiscoveredLabel.Content = 0;
            SiteQueriesLabel.Content = 0;
            DocLibQueriesLabel.Content = 0;
            FolderQueriesLabel.Content = 0;
            ItemsNotFoundLabel.Content = 0;
            TotalIssuesLabel.Content = 0;
            TimeElapsedLabel.Content = 0;
            PreviewLocationDataGrid.Items.Clear();
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            (sender as BackgroundWorker).Dispose();
            DiscoverLocationsButton.IsEnabled = true;

            if (Globals.Settings.AutoDiscovery.CentralMode && !_performanceChecker)
            {
                DialogResult = true;
                Close();
            }
        }

        private void OpenLocation_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Globals.SharePointOutputDirectory);
        }

        private void LoadSetupFileButton_Click(object sender, RoutedEventArgs e)
        {
            using (var fbd = new OpenFileDialog())
            {
                fbd.Filter = "Text|*.txt";
                fbd.InitialDirectory = Globals.SharePointOutputDirectory;
                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SetupIssueListBox.Items.Clear();
                    SetupFileLocationLabel.Text = fbd.FileName;
                    _setupList = SetupUtilities.LoadSetups(fbd.FileName);
                    ValidateSetupList();
                }
            }
        }

        private void ValidateSetupList()
        {
            for (int i = 0; i < _setupList.Count; i++)
            {
                var output = SetupUtilities.ValidateSetup(_setupList[i]);
                if (!string.IsNullOrWhiteSpace(output))
                {
                    SetupIssueListBox.Items.Add($"Setup {i + 1}: " + output.Trim());
                }
            }
        }

        private void OpenErrorLog_Click(object sender, RoutedEventArgs e)
        {
            var logFilePath = Path.Combine(Globals.SharePointLogsDirectory, "Log.txt");
            if (File.Exists(logFilePath))
            {
                Process.Start("notepad.exe", logFilePath);
            }
            else
            {
                System.Windows.MessageBox.Show("There are currently no logged issues for SharePoint auto discovery.");
            }
        }
    }
}
