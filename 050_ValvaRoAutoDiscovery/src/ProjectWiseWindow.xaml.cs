/*
 * Runs a ProjectWise discovery window through up to three BackgroundWorker stages: data source
 * validation, location discovery and, when data caches are enabled, user access cache generation.
 * In central mode the constructor starts validation, and its completion either starts discovery
 * alone or checks the database, runs per-data-source queries and then starts both cache workers
 * together; DiscoverLocationsButton_Click starts discovery on demand. Each DoWork handler blocks
 * until its ProgressChanged handler, on the UI thread, sees a terminal percentage and sets the
 * matching completed flag, so outcome flags are set before RunWorkerCompleted reads them. When
 * both cache workers have finished, the second completion handler populates the security tables
 * and closes the window, and ErrorEncountered tells the caller whether any stage failed.
 */
using System;
using System.Collections.Generic;
using ValvaRo.AutoDiscovery.Utilities;
using System.Diagnostics;
using System.Threading;
using ValvaRo.AutoDiscovery.Implementations.ProjectWise;
using System.ComponentModel;
using System.Windows;
using ValvaRo.AutoDiscovery.DataComponents.Database;

namespace ValvaRo.AutoDiscovery
{
    /// <summary>
    /// Interaction logic for ProjectWiseWindow.xaml
    /// </summary>
    public partial class ProjectWiseWindow 
    {
        /// <summary>
        /// Each WorkCompleted flag is set by a ProgressChanged handler on the UI thread and polled
        /// by the matching DoWork loop on the worker thread. It is cleared just before its worker
        /// starts.
        /// </summary>
        private bool _validationWorkCompleted;
        private bool _autoDiscoveryWorkCompleted;
        private bool _userCacheGenerationWorkCompleted;
        /// <summary>
        /// Set by any failing stage: validation, the database checks, the preparation queries,
        /// either worker's error report or finalisation. It is never cleared, so one failure stays
        /// visible to later steps and to the caller through ErrorEncountered.
        /// </summary>
        private bool _errorEncountered;
        /// <summary>
        /// Holds the result of ValidateDataSources, written on the validation worker thread and
        /// read in that worker's completion handler.
        /// </summary>
        private bool _dataSourcesValidated;
        /// <summary>
        /// Set when a worker reports 99. It chooses the Cancelled label and makes
        /// FinaliseCachesGeneration skip populating the security tables.
        /// </summary>
        private bool _autoDiscoveryCancelled;
        private bool _userCacheGenerationCancelled;

        /// <summary>
        /// Kept in fields so the cancel button, the busy check and the completion handlers can
        /// reach them. Each is set to null in its own RunWorkerCompleted handler, and the
        /// completion checks use that null to tell that a worker has fully finished.
        /// </summary>
        private BackgroundWorker _userCacheGenerationWorker;
        private BackgroundWorker _autoDiscoveryWorker;

        public bool ErrorEncountered => _errorEncountered;        

        public ProjectWiseWindow()
        {
            InitializeComponent();

            // Outside central mode nothing starts here; work begins only when the discovery button
            // is clicked.
            if (Globals.Settings.AutoDiscovery.CentralMode)
            {
                StartDataSourceValidationThread();
            }
        }

        private void StartUserCacheGenerationThread()
        {
            // The setting is split on commas without trimming, so "A, B" gives "A" and " B". The
            // validator, by contrast, receives the unsplit string.
            string[] dataSources = Globals.Settings.AutoDiscovery.DataSources.Split(',');
            Logger.Log(LogProtocol.ProjectWise, "Starting Access Cache Generation for DataSources:");
            UserCacheProgressStateLabel.Content = "Generating Access Cache...";

            // Passed as the worker argument and cast back in UserCacheGenerationWorker_DoWork, so
            // the two types must match.
            var userCacheGenerator = new ProjectWiseUserCacheGenerator(dataSources);
            // Cleared before RunWorkerAsync so the DoWork loop waits for this run's terminal
            // report, not a flag left over from an earlier run.
            _userCacheGenerationWorkCompleted = false;
            _userCacheGenerationWorker = new BackgroundWorker();
            _userCacheGenerationWorker.WorkerSupportsCancellation = true;
            _userCacheGenerationWorker.WorkerReportsProgress = true;
            _userCacheGenerationWorker.DoWork += UserCacheGenerationWorker_DoWork;
            _userCacheGenerationWorker.ProgressChanged += UserCacheGenerationWorker_ProgressChanged;
            _userCacheGenerationWorker.RunWorkerCompleted += UserCacheGenerationWorker_RunWorkerCompleted;
            _userCacheGenerationWorker.RunWorkerAsync(userCacheGenerator);
        }

        private void StartDataSourceValidationThread()
        {
            string[] dataSources = Globals.Settings.AutoDiscovery.DataSources.Split(',');
            Logger.Log(LogProtocol.ProjectWise, "Starting DataSource Validation");

            foreach (string dataSource in dataSources)
            {
                Logger.Log(LogProtocol.ProjectWise, dataSource);
            }

            ProgressStateLabel.Content = "Validating Data Source(s)...";

            var projectWiseValidator = new ProjectWiseValidator(Globals.Settings.AutoDiscovery.DataSources);
            _validationWorkCompleted = false;
            // This worker is not kept in a field and does not support cancellation, so
            // CancelProcesses_Click cannot stop validation. It is disposed in its own completion
            // handler.
            var backgroundWorker = new BackgroundWorker
            {
                WorkerSupportsCancellation = false,
                WorkerReportsProgress = true
            };
            backgroundWorker.DoWork += DataSourceValidationWorker_DoWork;
            backgroundWorker.ProgressChanged += DataSourceValidationWorker_ProgressChanged;
            backgroundWorker.RunWorkerCompleted += DataSourceValidationWorker_RunWorkerCompleted;
            backgroundWorker.RunWorkerAsync(projectWiseValidator);
        }

        private void DiscoverLocationsButton_Click(object sender, RoutedEventArgs e)
        {
            // A second click while discovery runs is ignored, so the running worker's field is not
            // overwritten and its statistics are not reset underneath it.
            if (_autoDiscoveryWorker != null && _autoDiscoveryWorker.IsBusy)
            {
                return;
            }

            // Only this manual path resets statistics and the display; the central paths start
            // discovery without a reset.
            ResetProjectWiseFields();
            StartDiscoveryThread();
        }

        private void StartDiscoveryThread()
        {
            Logger.Log(LogProtocol.ProjectWise,
                "Provided Settings: " + "DataSources:" + Globals.Settings.AutoDiscovery.DataSources + ", " +
                "TargetFolderName:" + Globals.Settings.AutoDiscovery.TargetFolderName + ", " +
                "DescriptionLevel:" + Globals.Settings.AutoDiscovery.DescriptionLevel + ", " +
                "CollectionName:" + Globals.Settings.AutoDiscovery.CollectionNames +
                ", RequiredPath:" + Globals.Settings.AutoDiscovery.RequiredPath +
                ", GenerateDataCaches:" + Globals.Settings.AutoDiscovery.GenerateDataCaches);

            LoggerWithTelemetry.Log(LogProtocol.ProjectWise, LogEvent.ProjectWiseAutoDiscoveryStart);

            ProgressStateLabel.Content = "Discovery Running...";

            // The discovery object takes the whole AutoDiscovery settings block, whereas the
            // validator and cache generator receive only data source names.
            var projectWiseAutoDiscovery = new ProjectWiseAutoDiscovery(Globals.Settings.AutoDiscovery);
            _autoDiscoveryWorkCompleted = false;
            _autoDiscoveryWorker = new BackgroundWorker();
            _autoDiscoveryWorker.WorkerSupportsCancellation = true;
            _autoDiscoveryWorker.WorkerReportsProgress = true;
            _autoDiscoveryWorker.DoWork += AutoDiscoveryWorker_DoWork;
            _autoDiscoveryWorker.ProgressChanged += AutoDiscoveryWorker_ProgressChanged;
            _autoDiscoveryWorker.RunWorkerCompleted += AutoDiscoveryWorker_RunWorkerCompleted;
            _autoDiscoveryWorker.RunWorkerAsync(projectWiseAutoDiscovery);
        }

        private void OpenLocation_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Globals.ProjectWiseOutputDirectory);
        }

        private void AutoDiscoveryWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            var projectWiseAutoDiscovery = (ProjectWiseAutoDiscovery)e.Argument;
            
            // The worker is handed over so the discovery can report progress on it. Its terminal
            // report (99, 100 or 0) is what ends the wait below.
            projectWiseAutoDiscovery.RunAutoDiscovery(worker);

            // ReportProgress posts to the UI thread asynchronously, so DoWork polls once a second
            // until the handler has applied the terminal report. Returning earlier could let
            // RunWorkerCompleted run before _autoDiscoveryCancelled or _errorEncountered are set.
            // The discovery must report 99, 100 or 0 for this loop to end.
            while (!_autoDiscoveryWorkCompleted)
            {
                Thread.Sleep(1000);
            }
        }

        private void UserCacheGenerationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            var projectWiseUserCacheGenerator = (ProjectWiseUserCacheGenerator)e.Argument;

            projectWiseUserCacheGenerator.RunUserCacheGeneration(worker);

            // Same wait as in AutoDiscoveryWorker_DoWork. It ends only after
            // UserCacheGenerationWorker_ProgressChanged handles 99, 100 or 0.
            while (!_userCacheGenerationWorkCompleted)
            {
                Thread.Sleep(1000);
            }
        }

        private void DataSourceValidationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            var projectWiseValidator = (ProjectWiseValidator)e.Argument;

            // Result blocks this background thread until the validation task finishes. If the task
            // faults, Result throws, DoWork ends without waiting, and the completion handler finds
            // _dataSourcesValidated still false and closes the window.
            _dataSourcesValidated = projectWiseValidator.ValidateDataSources(worker).Result;
            
            // Only the 100 and 0 reports end this wait. A 50 report just updates the count label.
            while (!_validationWorkCompleted)
            {
                Thread.Sleep(1000);
            }
        }

        private void UpdateUI(ProjectWiseAutoDiscoveryUserState projectWiseUserState)
        {
            LocationsDiscoveredLabel.Content = projectWiseUserState.LocationsDiscovered;
            FoldersDiscoveredLabel.Content = projectWiseUserState.FoldersDiscovered;
            FoldersProcessedLabel.Content = projectWiseUserState.FoldersProcessed;
            // Elapsed time runs from the state's StartTime to now, in seconds rounded to two
            // places. For example, 12.3456 s shows as 12.35.
            TimeElapsedLabel.Content = Math.Round((DateTime.Now - projectWiseUserState.StartTime).TotalSeconds, 2).ToString();
            TotalQueriesLabel.Content = projectWiseUserState.Queries;
            TotalErrorsLabel.Content = projectWiseUserState.Errors;

            // Preview rows accumulate across reports. The grid is cleared only by
            // ResetProjectWiseFields.
            if (projectWiseUserState.PreviewLocation != null)
            {
                PreviewLocationDataGrid.Items.Add(projectWiseUserState.PreviewLocation);
            }
        }

        private void UpdateUI(ProjectWiseUserCacheUserState projectWiseUserState, bool fullUpdate)
        {
            // Full updates come from the 50 and terminal reports and set the discovered counts.
            // Every other report only advances the processed count.
            if (fullUpdate)
            {
                UsersDiscoveredLabel.Content = projectWiseUserState.UsersDiscovered;
                GroupsDiscoveredLabel.Content = projectWiseUserState.GroupsDiscovered;
                AccessListsDiscoveredLabel.Content = projectWiseUserState.AccessListsDiscovered;
            }
            else
            {
                AccessListsProcessedLabel.Content = projectWiseUserState.AccessListsProcessed;
            }
        }

        private void AutoDiscoveryWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var userState = (ProjectWiseAutoDiscoveryUserState)e.UserState;

            // The percentage works as a status code, not a progress figure. 75, 99, 100 and 0 mark
            // phases and outcomes, and any other value only refreshes the counters.
            switch (e.ProgressPercentage)
            {
                //Database Updating
                case 75:
                    ProgressStateLabel.Content = "Database Updating(Loc)..";
                    break;
                
                //Discovery Cancelled
                case 99:
                    UpdateUI(userState);

                    Logger.Log(LogProtocol.ProjectWise, "Cancelled AutoDiscovery");

                    // Recorded before the wait is released, so the completion handler shows
                    // Cancelled and finalisation skips the tables.
                    _autoDiscoveryCancelled = true;

                    //Releasing the wait
                    _autoDiscoveryWorkCompleted = true;

                    break;
                
                //Discovery Completed
                case 100:
                    UpdateUI(userState);
                    LoggerWithTelemetry.Log(LogProtocol.ProjectWise, LogEvent.ProjectWiseAutoDiscoveryEnd);

                    //Releasing the wait
                    _autoDiscoveryWorkCompleted = true;

                    break;
                
                //Error was encountered
                case 0:
                    //Releasing the wait
                    _autoDiscoveryWorkCompleted = true;
                    // The 0 case does not refresh the counters. It marks the run as failed, which
                    // makes finalisation skip every data source.
                    _errorEncountered = true;
                    break;

                default:
                    UpdateUI(userState);
                    break;
            }

        }

        private void UserCacheGenerationWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var userState = (ProjectWiseUserCacheUserState)e.UserState;

            // Same status-code scheme as discovery, plus 50, which signals that access lists have
            // been discovered and triggers a full counter update.
            switch (e.ProgressPercentage)
            {
                //AccessListsDiscovered
                case 50:
                    UpdateUI(userState, true);
                    break;
                
                //Cache Regenerating
                case 75:
                    UserCacheProgressStateLabel.Content = "Database Updating(User)..";
                    break;
                
                //Access Cache Generation Cancelled
                case 99:
                    UpdateUI(userState, true);

                    Logger.Log(LogProtocol.ProjectWise, "Cancelled AutoDiscovery");

                    _userCacheGenerationCancelled = true;

                    //Releasing the wait
                    _userCacheGenerationWorkCompleted = true;

                    break;
                
                //Access Cache Generation Completed
                case 100:
                    UpdateUI(userState, true);
                    LoggerWithTelemetry.Log(LogProtocol.ProjectWise, LogEvent.UserCacheGenerationEnd);

                    //Releasing the wait
                    _userCacheGenerationWorkCompleted = true;

                    break;
                
                //Error was encountered
                case 0:
                    //Releasing the wait
                    _userCacheGenerationWorkCompleted = true;
                    _errorEncountered = true;
                    break;
                
                default:
                    UpdateUI(userState, false);
                    break;
            }
        }

        private void DataSourceValidationWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            var userState = (ProjectWiseValidationUserState)e.UserState;

            // Only 50, 100 and 0 are handled, and other values are ignored. Both 100 and 0 end the
            // DoWork wait, but only 0 marks an error.
            switch (e.ProgressPercentage)
            {
                case 50:
                    DataSourcesValidatedLabel.Content = userState.DataSourcesValidated;
                    break;

                case 100:
                    Logger.Log(LogProtocol.ProjectWise, "Data source(s) validation succeeded");
                    _validationWorkCompleted = true;

                    break;
                
                case 0:
                    Logger.Log(LogProtocol.ProjectWise, "Data source(s) validation failed");
                    _validationWorkCompleted = true;
                    _errorEncountered = true;

                    break;
            }
        }


        private void AutoDiscoveryWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            (sender as BackgroundWorker).Dispose();
            // Nulling the field marks this worker as finished, both for the check below and for
            // the busy check in DiscoverLocationsButton_Click.
            _autoDiscoveryWorker = null;

            if (_autoDiscoveryCancelled)
            {
                ProgressStateLabel.Content = "Cancelled.";
            }
            else
            {
                ProgressStateLabel.Content = "Completed.";
            }

            // Finalisation needs the user cache worker both to have reported its end and to have
            // run its own completion handler (field null). Both completion handlers run on the UI
            // thread, so only the one that finishes second passes this check. Outside cache
            // generation the user cache flag stays false, so this never fires, and the handler
            // added in DataSourceValidationWorker_RunWorkerCompleted closes the window instead.
            if (_userCacheGenerationWorkCompleted &&
                _userCacheGenerationWorker == null &&
                _autoDiscoveryWorkCompleted)
            {
                FinaliseCachesGeneration();
            }
        }

        private void UserCacheGenerationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            (sender as BackgroundWorker).Dispose();
            _userCacheGenerationWorker = null;

            if (_userCacheGenerationCancelled)
            {
                UserCacheProgressStateLabel.Content = "Cancelled.";
            }
            else
            {
                UserCacheProgressStateLabel.Content = "Completed.";
            }

            // Mirror of the check in AutoDiscoveryWorker_RunWorkerCompleted, with the two workers'
            // roles swapped.
            if (_userCacheGenerationWorkCompleted &&
                _autoDiscoveryWorker == null &&
                _autoDiscoveryWorkCompleted)
            {
                FinaliseCachesGeneration();
            }
        }

        private void StartCachesGeneration()
        {
            // Called from a completion handler, so these queries run on the UI thread and the
            // window does not respond until they finish.
            string[] dataSources = Globals.Settings.AutoDiscovery.DataSources.Split(',');

            // One store serves every data source and is disposed before either worker starts.
            using (var cmsSecurityStore = new CmsSecurityStore())
            {
                foreach (string dataSource in dataSources)
                {
                    Logger.Log(LogProtocol.ProjectWise, "Executing data source queries for: " + dataSource);

                    // A failure for one data source is logged and flagged but does not stop the
                    // loop, and the deletion below still runs for that source.
                    try
                    {
                        bool result = cmsSecurityStore.ExecutePerDataSourceQueries(dataSource);

                        if (result)
                        {
                            Logger.Log(LogProtocol.ProjectWise, "Queries Succeeded");
                        }
                        else
                        {
                            Logger.Log(LogProtocol.ProjectWise, "Queries Failed");
                            _errorEncountered = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(LogProtocol.ProjectWise, "Queries Failed with an Exception");
                        Logger.Log(LogProtocol.ProjectWise, ex);

                        _errorEncountered = true;
                    }

                    Logger.Log(LogProtocol.ProjectWise, "Deleting import data for:" + dataSource);

                    try
                    {
                        cmsSecurityStore.DeleteFromImportTables(dataSource);
                        Logger.Log(LogProtocol.ProjectWise, "Deletion Succeeded");
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(LogProtocol.ProjectWise, "Deletion Failed");
                        Logger.Log(LogProtocol.ProjectWise, ex);

                        _errorEncountered = true;
                    }
                }
            }

            // Any failure for any data source stops both workers from starting. With sources
            // "A,B", a failed query for A still lets B's queries and deletion run before the
            // window closes here.
            if (!_errorEncountered)
            {
                Logger.Log(LogProtocol.ProjectWise, "Starting UserCache Thread");
                // The user cache worker starts before the discovery worker. They then run
                // concurrently, and finalisation waits for both.
                StartUserCacheGenerationThread();

                Logger.Log(LogProtocol.ProjectWise, "Starting LocationCache Thread");
                StartDiscoveryThread();

                //Cancellation Button should only be enabled for the Cache Generation Workers
                cancellationButton.IsEnabled = true;
            }
            else
            {
                Close();
            }

        }

        /// <summary>
        /// This runs once both workers are done, including when either was cancelled. Import data
        /// is copied into the security tables for each data source only when neither worker failed
        /// or was cancelled, and in TestRun mode the writes are only logged.
        /// </summary>
        private void FinaliseCachesGeneration()
        {
            string[] dataSources = Globals.Settings.AutoDiscovery.DataSources.Split(',');
            // Computed once before the loop, so a populate failure for one source does not stop
            // later sources from being populated; it only skips their recursed group step.
            bool importIncomplete = _errorEncountered || _autoDiscoveryCancelled || _userCacheGenerationCancelled;

            using (var cmsSecurityStore = new CmsSecurityStore())
            {
                foreach (string dataSource in dataSources)
                {
                    if (importIncomplete)
                    {
                        Logger.Log(LogProtocol.ProjectWise, "Import data incomplete; CMS Security Tables not populated for " + dataSource);
                        continue;
                    }

                    Logger.Log(LogProtocol.ProjectWise, "Populating CMS Security Tables From Import Tables for " + dataSource);

                    try
                    {
                        if (Globals.Settings.CmsDatabase.TestRun)
                        {
                            Logger.Log(LogProtocol.ProjectWise, "TEST CALL PopulateTablesFromImportTables() for " + dataSource);
                        }
                        else
                        {
                            cmsSecurityStore.PopulateTablesFromImportTables(dataSource);
                        }
                        
                        // In TestRun mode this success message is logged even though nothing was
                        // written.
                        Logger.Log(LogProtocol.ProjectWise, "Populating Tables From Import Tables Succeeded");
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(LogProtocol.ProjectWise, "Populating Tables From Import Tables Failed");
                        Logger.Log(LogProtocol.ProjectWise, ex);

                        _errorEncountered = true;
                    }

                    // Because _errorEncountered is cumulative, a failure on an earlier source
                    // skips this step for later ones too. With sources A,B and a populate failure
                    // on A, B is still populated, but neither gets its recursed group table.
                    if (!_errorEncountered)
                    {
                        //The RecursedGroupTable is generated in the last so that the changes to the 
                        //UserAccess table are also considered
                        Logger.Log(LogProtocol.ProjectWise, "Populating CMS Security Recursed Group Table for " + dataSource);

                        try
                        {
                            if (Globals.Settings.CmsDatabase.TestRun)
                            {
                                Logger.Log(LogProtocol.ProjectWise, "TEST CALL PopulateRecursedGroupTable() for " + dataSource);
                            }
                            else
                            {
                                cmsSecurityStore.PopulateRecursedGroupTable(dataSource);
                            }

                            Logger.Log(LogProtocol.ProjectWise, "Populating Recursed Group Table Succeeded");
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(LogProtocol.ProjectWise, "Populating Recursed Group Table Failed");
                            Logger.Log(LogProtocol.ProjectWise, ex);

                            _errorEncountered = true;
                        }
                    }
                }
            }

            if (!_errorEncountered)
            {
                Logger.Log(LogProtocol.ProjectWise, "Central ProjectWise AutoDiscovery with Cache Generation Succeeded");
            }
            else
            {
                Logger.Log(LogProtocol.ProjectWise, "Central ProjectWise AutoDiscovery with Cache Generation Failed");
            }

            // DialogResult is true whether or not anything failed, so callers read
            // ErrorEncountered for the outcome.
            DialogResult = true;
            Close();
        }

        private void DataSourceValidationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            (sender as BackgroundWorker).Dispose();

            // Each branch either starts more work or sets DialogResult true and closes the window.
            if (_dataSourcesValidated)
            {
                if (Globals.Settings.AutoDiscovery.GenerateDataCaches)
                {
                    // The database is checked only when caches will be generated. Plain discovery
                    // needs no database step here.
                    bool databaseValidated = ValidateDatabase();
                    if (databaseValidated)
                    {
                        Logger.Log(LogProtocol.ProjectWise, "Database validation succeeded. Proceeding..");
                        StartCachesGeneration();
                    }
                    else
                    {
                        Logger.Log(LogProtocol.ProjectWise, "Database validation failed. Exiting..");
                        DialogResult = true;
                        Close();
                    }
                }
                else
                {
                    // Without cache generation only discovery runs. The handler added below closes
                    // the window after the worker's own completion handler, which was subscribed
                    // first and so runs first.
                    StartDiscoveryThread();
                    // Subscribing after RunWorkerAsync still works, because RunWorkerCompleted is
                    // posted to the UI thread and cannot run before this handler returns.
                    _autoDiscoveryWorker.RunWorkerCompleted += (s, args) =>
                    {
                        DialogResult = true;
                        Close();
                    };
                }
            }
            else
            {
                Logger.Log(LogProtocol.ProjectWise, "Data source(s) were not validated successfully. Exiting..");
                DialogResult = true;
                Close();
            }

        }

        /// <summary>
        /// Stops at the first failed step; each failure sets _errorEncountered.
        /// </summary>
        private bool ValidateDatabase()
        {
            Logger.Log(LogProtocol.ProjectWise, "Validating Database Connection and Privilege..");

            using (var cmsSecurityStore = new CmsSecurityStore())
            {
                var hasUsagePrivilege = false;

                try
                {
                    // One call both connects and reports the USAGE privilege. An exception means
                    // the connection failed, and a false result means the privilege is missing.
                    hasUsagePrivilege = cmsSecurityStore.ValidateDatabaseConnectionAndUsage();
                    Logger.Log(LogProtocol.ProjectWise, "Database Connection Succeeded");
                }
                catch (Exception ex)
                {
                    _errorEncountered = true;

                    Logger.Log(LogProtocol.ProjectWise, "Database Error; Validation failed");
                    Logger.Log(LogProtocol.ProjectWise, ex);
                    return false;
                }

                if (hasUsagePrivilege)
                {
                    Logger.Log(LogProtocol.ProjectWise, "Current User Has USAGE Privilege");
                }
                else
                {
                    Logger.Log(LogProtocol.ProjectWise, "Current User Does NOT Have USAGE Privilege");
                    _errorEncountered = true;
                    return false;
                }


                try
                {
                    // Defaults are checked only after the connection and privilege checks pass.
                    cmsSecurityStore.CheckAndPopulateTablesDefaults();
                    Logger.Log(LogProtocol.ProjectWise, "Database Defaults Confirmed");
                }
                catch (Exception ex)
                {
                    _errorEncountered = true;

                    Logger.Log(LogProtocol.ProjectWise, "Database Error; Defaults check failed");
                    Logger.Log(LogProtocol.ProjectWise, ex);
                    return false;
                }
            }

            return true;
        }

        private void ResetProjectWiseFields()
        {
            // Statistics and every counter label are reset together, and preview rows from the
            // previous run are cleared.
            Statistics.ResetProjectWiseStatistics();

            DataSourcesValidatedLabel.Content = 0;
            LocationsDiscoveredLabel.Content = 0;
            FoldersDiscoveredLabel.Content = 0;
            FoldersProcessedLabel.Content = 0;
            TimeElapsedLabel.Content = 0;
            TotalQueriesLabel.Content = 0;
            TotalErrorsLabel.Content = 0;
            UsersDiscoveredLabel.Content = 0;
            GroupsDiscoveredLabel.Content = 0;
            AccessListsDiscoveredLabel.Content = 0;
            AccessListsProcessedLabel.Content = 0;
            PreviewLocationDataGrid.Items.Clear();

        }

        /// <summary>
        /// Both the discovery worker and the user cache worker are asked to cancel.
        /// </summary>
        private void CancelProcesses_Click(object sender, RoutedEventArgs e)
        {
            // Null-conditional calls are needed because a worker is null before it starts and
            // after its completion handler, and the user cache worker never exists outside cache
            // generation. CancelAsync only requests cancellation, so the labels change only once a
            // worker reports 99.
            _autoDiscoveryWorker?.CancelAsync();
            _userCacheGenerationWorker?.CancelAsync();
        }

        private void JsonLocationsCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, and the indeterminate state (null) maps to false.
            Globals.WriteLocationsInJsonFormat = (sender as System.Windows.Controls.CheckBox).IsChecked.GetValueOrDefault();
        }
    }
}
