namespace LocationStatusScanner
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using ValvaRo.LocationsStatus.Utilities;
    using Microsoft.Win32;
    using Pellenex.Diagnostics;
    using Location = ValvaRo.LocationsStatus.Utilities.Location;
    using Timer = System.Timers.Timer;

    /// <summary>
    /// Handles the model scanning for file locations
    /// </summary>
    public class StatusScannerModel : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// The Registry key path
        /// </summary>
        private static string registryKeyPath = "Software\\Pellenex\\ValvaRo";

        /// <summary>
        /// The lock object for local locations
        /// </summary>
        private static object localLocationsLockObj = new object();

        /// <summary>
        /// The lock object for network locations
        /// </summary>
        private static object networkLocationsLockObj = new object();

        /// <summary>
        /// The lock object for network availability change
        /// </summary>
        private static object networkUnavailableLockObj = new object();

        /// <summary>
        /// The lock object for save
        /// </summary>
        private static object onSaveLockObj = new object();

        /// <summary>
        /// The is stopped
        /// </summary>
        private bool isStopped;

        /// <summary>
        /// The database manager
        /// </summary>
        private LocationsStatusDB databaseManager;

        /// <summary>
        /// The name of the Local Appdata path
        /// </summary>
        private string localAppDataPath = string.Empty;

        /// <summary>
        /// The name of the database path
        /// </summary>
        private string databasePath = string.Empty;

        /// <summary>
        /// The registry key value for scanning rate
        /// </summary>
        private string scanningRateFactor;

        /// <summary>
        /// The locations table
        /// </summary>
        private DataTable locationsTable;

        /// <summary>
        /// The location items read from the database
        /// </summary>
        private List<Location> locationItems;

        /// <summary>
        /// The location paths read from the database
        /// </summary>
        private List<Location> networkLocationItems;

        /// <summary>
        /// The local locations read from the database
        /// </summary>
        private List<Location> localLocaitonItems;

        /// <summary>
        /// Timer that holds reference to loading of the local locations
        /// </summary>
        private Timer localTimer;

        /// <summary>
        /// Timer that holds reference to loading of the network locations
        /// </summary>
        private Timer networkTimer;

        /// <summary>
        /// Timer to hold reference for saving.
        /// </summary>
        private Timer saveTimer;

        /// <summary>
        /// Timer to hold reference to stop the LocationStatusScanner (after one run iteration - to update all the items)
        /// </summary>
        private Timer stopTimer;

        /// <summary>
        /// Task to execute when there is no network available
        /// </summary>
        private Task networkUnavailableTask;

        /// <summary>
        /// Task to load the network locations.
        /// </summary>
        private Task networkLocationsTask;

        /// <summary>
        /// Task to load the local locations.
        /// </summary>
        private Task localLocationsTask;

        /// <summary>
        /// Task to start Scanning.
        /// </summary>
        private Task startScanningTask;

        /// <summary>
        /// The cancellation source for the network UnavailabilityTask
        /// </summary>
        private CancellationTokenSource networkUnavailableCancellationSource;

        /// <summary>
        /// The cancellation source used for local location task
        /// </summary>
        private CancellationTokenSource localCancellationSource;

        /// <summary>
        /// The cancellation source used for network location task
        /// </summary>
        private CancellationTokenSource networkCancellationSource;

        /// <summary>
        /// The cancellation source used for start scanning task
        /// </summary>
        private CancellationTokenSource startCancellationSource;

        /// <summary>
        ///  The time at which the scanning process start.
        /// </summary>
        private static DateTime LastUpdatedScanTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusScannerModel" /> class.
        /// </summary>
        public StatusScannerModel()
        {
            this.localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            this.databaseManager = new LocationsStatusDB();
            // Intervals: local checks every 60 s, network checks and saves every 30 s, and the
            // completion check every 5 minutes.
            this.localTimer = new Timer(60000);
            this.localTimer.Elapsed += this.LocalTimerElapsed;
            this.networkTimer = new Timer(30000);
            this.networkTimer.Elapsed += this.NetworkTimerElapsed;
            this.saveTimer = new Timer(30000);
            this.saveTimer.Elapsed += this.SaveTimer_Elapsed;
            this.stopTimer = new Timer(300000);
            this.stopTimer.Elapsed += this.StopTimer_Elapsed;
            this.scanningRateFactor = "Normal";
            // The scan start time is static and local. It is compared in UTC against
            // LastScannedTime by the stop timer, and is shared by all instances.
            LastUpdatedScanTime = DateTime.Now;
        }

        /// <summary>
        /// Raised for FileLocations and NetworkLocations when a scan has read the locations.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the file locations.
        /// </summary>
        /// <value>
        /// The local locations being scanned.
        /// </value>
        public IEnumerable<Location> FileLocations
        {
            get
            {
                    return this.localLocaitonItems;
            }
        }

        /// <summary>
        /// Gets the network locations.
        /// </summary>
        /// <value>
        /// The network locations being scanned.
        /// </value>
        public IEnumerable<Location> NetworkLocations
        {
            get
            {
                    return this.networkLocationItems;
            }
        }

        /// <summary>
        /// Gets the scanning rate.
        /// </summary>
        /// <value>
        /// The scanning rate.
        /// </value>
        public string ScanningRate
        {
            get
            {
                this.scanningRateFactor = GetScanningRateRegistryvalue();
                return this.scanningRateFactor;
            }
        }

        /// <summary>
        /// Gets the window closing command.
        /// </summary>
        /// <value>
        /// The window closing command.
        /// </value>
        public System.Windows.Input.ICommand WindowClosingCommand
        {
            get
            {
                // A new command is created on each get. It calls Stop when the window closes.
                return new RelayCommand<object>(this.Stop);
            }
        }

        /// <summary>
        ///  Scanning Process is initialized in a background task
        /// </summary>
        public void Initialize()
        {
            LocationStatusLogger.Instance.Log("Starting the scanning process for the locations.", string.Empty, ReportLevelType.info);
            this.startCancellationSource = new CancellationTokenSource();
            // Start runs on a thread-pool task, so the database read and the first checks do not
            // block the caller's thread.
            this.startScanningTask = new Task(() =>
            {
                this.Start(null);
            });
            this.startScanningTask.Start();
        }

        /// <summary>
        /// Create the database method is used to read the information in the database and segregate it.
        /// </summary>
        public void CreateDatabase()
        {
            // Reading File and Network Locations from database
            this.locationsTable = this.databaseManager.StatusTable;

            // Convert the datatable to list to segregate into file locations (local drive) and network locations
            this.locationItems = LocationUtility.DataTableToLocationItems(this.locationsTable).ToList<Location>();

            // Getting all the network location items
            this.networkLocationItems = (from item in this.locationItems
                                         where item.IsNetworkPath == true
                                         select item).ToList<Location>();

            // Getting all the local location items
            this.localLocaitonItems = (from item in this.locationItems
                                       where item.IsNetworkPath == false
                                       select item).ToList<Location>();

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.FileLocations)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.NetworkLocations)));
        }

        /// <summary>
        ///  Dispose
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose method of all the cancellation Token Sources
        /// </summary>
        /// <param name="disposing">If true will dispose the cancellation token sources</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.saveTimer != null)
                {
                    this.saveTimer.Dispose();
                }

                if (this.networkTimer != null)
                {
                    this.networkTimer.Dispose();
                }

                if (this.localTimer != null)
                {
                    this.localTimer.Dispose();
                }

                // The sources are only disposed here. Stop cancels them without disposing, so they
                // remain usable until Dispose.
                if (this.localCancellationSource != null)
                {
                    this.localCancellationSource.Dispose();
                }

                if (this.networkCancellationSource != null)
                {
                    this.networkCancellationSource.Dispose();
                }

                if (this.networkUnavailableCancellationSource != null)
                {
                    this.networkUnavailableCancellationSource.Dispose();
                }

                if (this.startCancellationSource != null)
                {
                    this.startCancellationSource.Dispose();
                }

                if (this.networkUnavailableTask != null)
                {
                    // Task.Dispose throws InvalidOperationException for a task that has not
                    // completed, so Stop must run and the tasks must finish before Dispose.
                    this.networkUnavailableTask.Dispose();
                }

                if (this.networkLocationsTask != null)
                {
                    this.networkLocationsTask.Dispose();
                }

                if (this.localLocationsTask != null)
                {
                    this.localLocationsTask.Dispose();
                }

                if (this.startScanningTask != null)
                {
                    this.startScanningTask.Dispose();
                }
            }
        }

        /// <summary>
        /// Method intended for setting the availability by calling the location status manager and fetch the same.
        /// </summary>
        /// <param name="item">The item to be fetch status.</param>
        /// <param name="token">A cancellation token</param>
        /// <param name="loopState">The loop state to be stopped, indicating that the loop should exit as soon as possible</param>
        /// <param name="exceptions">The concurrent queue of exceptions</param>
        private static void FetchStatus(Location item, CancellationToken token, ParallelLoopState loopState, ConcurrentQueue<Exception> exceptions)
        {
            // A cancelled token skips the check entirely, so the item keeps its previous status
            // and flag.
            if (!token.IsCancellationRequested)
            {
                try
                {
                    // Setting the status for the item that has been scanned
                    item.Status = LocationStatusManager.CheckDirectoryAvailable(item.LocationPath);

                    // Setting the last updated time and status of the item
                    item.LastScannedTime = DateTime.UtcNow;
                    // Setting the Status flag marks the item as checked but not yet saved.
                    // SaveTimer_Elapsed and SaveLeftOverItems save only items with this flag.
                    item.LocationStatusUpdate = LocationStatusUpdate.Status;
                }
                catch (Exception e)
                {
                    LocationStatusLogger.Instance.Log("Failed to fetch the status of " + item.LocationPath, e, ReportLevelType.error);
                    exceptions.Enqueue(e);
                }
            }
            else
            {
                // Stop only prevents new iterations from starting. Checks already running on other
                // threads still finish and set their item's status.
                loopState.Stop();
            }
        }

        /// <summary>
        /// Method to split an item
        /// </summary>
        /// <param name="originalList">The item to be split</param>
        /// <returns>Returns the splitted list</returns>
        private static List<List<Location>> SplitItems(List<Location> originalList)
        {
            // To send thread in chunks of 10 items
            int noParallelParts = 10;
            List<List<Location>> listOfLists = new List<List<Location>>();

            for (int i = 0; i < originalList.Count; i += noParallelParts)
            {
                // Cuts the list into consecutive slices of at most 10. For example, 23 items give
                // slices of 10, 10 and 3. An empty list gives no slices, and the caller then does
                // nothing.
                listOfLists.Add(originalList.GetRange(i, Convert.ToInt32(Math.Min(noParallelParts, originalList.Count - i))));
            }

            LocationStatusLogger.Instance.Log("Split a list into list of lists", string.Empty, ReportLevelType.info);
            return listOfLists;
        }

        /// <summary>
        /// Gets the status of the items not yet updated.
        /// </summary>
        /// <param name="items">The items to be updated.</param>
        /// <returns>Returns the items that need to be scanned.</returns>
        private static List<Location> GetItemstobeScanned(List<Location> items)
        {
            List<Location> itemsList = new List<Location>();

            // Items scanned less than 3 minutes ago are skipped. With the 30 s network timer, a
            // network item is rechecked about every 3 to 3.5 minutes, not every tick.
            TimeSpan thresholdTime = TimeSpan.FromMinutes(3);

            foreach (var item in items)
            {
                // An item that has never been scanned has no LastScannedTime, and it is always
                // included.
                if (item.LastScannedTime != null)
                {
                    // LastScannedTime is set from DateTime.UtcNow in FetchStatus, so it must be
                    // compared against UTC here as well.
                    TimeSpan? timeInterval = DateTime.UtcNow - item.LastScannedTime;

                    if (timeInterval >= thresholdTime)
                    {
                        itemsList.Add(item);
                    }
                }
                else
                {
                    itemsList.Add(item);
                }
            }

            LocationStatusLogger.Instance.Log("Getting the items to be scanned", items.Count.ToString(CultureInfo.InvariantCulture), ReportLevelType.info);
            return itemsList;
        }

        /// <summary>
        /// Gets the value of the scanning rate from the registry value.
        /// </summary>
        /// <returns>Returns the scanning rate.</returns>
        private static string GetScanningRateRegistryvalue()
        {
            // OpenSubKey returns null when the key is missing. The rate then stays "Normal", and
            // the key is not created here.
            RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(registryKeyPath);
            string keyName = "LocationStatusScanningRate";
            string rate = "Normal";

            if (registryKey != null)
            {
                object registryValue = registryKey.GetValue(keyName);

                if (registryValue != null)
                {
                    rate = registryValue.ToString();
                }
            }

            return rate;
        }

        /// <summary>
        /// Gets the last updated scan time.
        /// </summary>
        /// <returns>Returns the last updated time.</returns>
        private static DateTime GetLastUpdatedScanTime()
        {
            RegistryKey registryKey = Registry.CurrentUser;
            // CreateSubKey opens the key, or creates it if it is missing, with write access. That
            // write access is needed for SetValue below.
            RegistryKey registryPellenex = registryKey.CreateSubKey(registryKeyPath);
            string keyName = "Last Updated Location Scanner Time";

            if (registryPellenex != null)
            {
                object value = registryPellenex.GetValue(keyName);

                // If the value does not exist, create it with a value of the last updated time and return it.
                if (value == null)
                {
                    // The time is stored as a string in the current culture's format and read back
                    // with Convert.ToDateTime. A change of culture between the write and the read
                    // can make that parse throw.
                    registryPellenex.SetValue(keyName, LastUpdatedScanTime, RegistryValueKind.String);
                    LocationStatusLogger.Instance.Log("Created a registry sub key for Disable Scanner.", registryKeyPath, ReportLevelType.info);
                }
                else
                {
                    // A stored value replaces the static scan start time, which also changes the
                    // reference time used by the stop timer.
                    LastUpdatedScanTime = Convert.ToDateTime(value);
                }
            }
            else
            {
                LocationStatusLogger.Instance.Log("Unable to create a registry sub key.", registryKeyPath, ReportLevelType.warning);
            }

            return LastUpdatedScanTime;
        }

        /// <summary>
        /// Method to check if the scanner is disabled or not in the registry editor.
        /// </summary>
        /// <returns>Returns the value (true/false) of the Buffer state  .</returns>
        private static bool IsLocationScannerDisabled()
        {
            RegistryKey registryKey = Registry.CurrentUser;
            RegistryKey registryPellenex = registryKey.CreateSubKey(registryKeyPath);
            string keyName = "Disable Location Scanner";
            string defaultValue = "0";

            if (registryPellenex != null)
            {
                object scannerState = registryPellenex.GetValue(keyName);

                // If the key does not exist, create it with a value of 0 (Default)
                if (scannerState == null)
                {
                    // The string "0" is written as a DWORD, so the value reads back as an integer
                    // whose ToString gives "0" or "1".
                    registryPellenex.SetValue(keyName, defaultValue, RegistryValueKind.DWord);
                    LocationStatusLogger.Instance.Log("Created a registry sub key for Disable Scanner.", registryKeyPath, ReportLevelType.info);
                }
                else
                {
                    defaultValue = scannerState.ToString();
                }
            }
            else
            {
                LocationStatusLogger.Instance.Log("Unable to create a registry sub key.", registryKeyPath, ReportLevelType.warning);
            }

            // Only the exact value "1" disables the scanner. A missing key, "0" or any other value
            // means it is enabled.
            return defaultValue == "1" ? true : false;
        }

        /// <summary>
        /// Determines whether scanner time interval lapsed.
        /// </summary>
        /// <returns>Returns true if the time interval between each scan is more or equal to week else false.</returns>
        private static bool IsScannerTimeIntervalLapsed()
        {
            TimeSpan weekTimeSpan = TimeSpan.FromDays(7);
            DateTime time = GetLastUpdatedScanTime();

            // When at least 7 days have passed, the stored time is moved to now. The next call
            // then returns false for another week, so only one caller sees true per week.
            if ((DateTime.Now - time) >= weekTimeSpan)
            {
                RegistryKey registryKey = Registry.CurrentUser;
                RegistryKey registryPellenex = registryKey.CreateSubKey(registryKeyPath);
                string keyName = "Last Updated Location Scanner Time";

                if (registryPellenex != null)
                {
                    // DateTime.Now is stored through its string form, in the same format that
                    // GetLastUpdatedScanTime parses.
                    registryPellenex.SetValue(keyName, DateTime.Now, RegistryValueKind.String);
                    LocationStatusLogger.Instance.Log("Registry Key Updated.", registryKeyPath, ReportLevelType.info);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Save Timer to Save to the database.
        /// </summary>
        /// <param name="sender">sender instance</param>
        /// <param name="e">Event args instance</param>
        private void SaveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The Enabled check discards ticks that were already queued on the thread pool when
            // Stop disabled the timer.
            if (this.saveTimer != null && this.saveTimer.Enabled)
            {
                // TryEnter makes a tick that overlaps a save still in progress skip, rather than
                // queue behind it. SaveLeftOverItems takes the same lock, so the database is never
                // written from two places at once.
                if (Monitor.TryEnter(onSaveLockObj))
                {
                    try
                    {
                        // Only items checked since the last save are written. A restart replaces
                        // locationItems, but this list keeps its own references, so the items
                        // below are still marked.
                        List<Location> itemslist = ((from item in this.locationItems
                                                     where item.LocationStatusUpdate == LocationStatusUpdate.Status
                                                     select item).ToList<Location>());
                        var scannedTimes = itemslist.Select(item => item.LastScannedTime).ToList();

                        if (itemslist.Count > 0)
                        {
                            {
                                // Save the items to database
                                this.SaveToDatabase(itemslist);

                                // Check for changes in Store/Collection and locations and if modified, the scanner will stop the scanning and start again.
                                this.CheckStoresforUpdate();

                                // After items are updated in the database, changing the status of the item
                                Enumerable.Range(0, itemslist.Count).AsParallel().ForAll(i =>
                                {
                                    // Marking items as saved keeps the next tick and
                                    // SaveLeftOverItems from writing them again. An item
                                    // re-checked since the list was taken keeps its pending flag.
                                    if (itemslist[i].LastScannedTime == scannedTimes[i])
                                    {
                                        itemslist[i].LocationStatusUpdate = LocationStatusUpdate.UpdatedInDatabase;
                                    }
                                });
                            }
                        }
                    }
                    catch (AggregateException aggEx)
                    {
                        foreach (Exception exception in aggEx.Flatten().InnerExceptions)
                        {
                            LocationStatusLogger.Instance.Log("AggreegateException occurred while updating locations' update status.", exception, ReportLevelType.warning);
                        }
                    }
                    catch (Exception e1)
                    {
                        LocationStatusLogger.Instance.Log("Issue while changing the items status to 'UpdatedInDB' after updating in the database.", e1, ReportLevelType.warning);
                    }
                    finally
                    {
                        Monitor.Exit(onSaveLockObj);
                    }
                }
                else
                {
                    LocationStatusLogger.Instance.Log("Save Timer event in progress", string.Empty, ReportLevelType.info);
                }
            }
            else
            {
                LocationStatusLogger.Instance.Log("Save Timer is not enabled", string.Empty, ReportLevelType.warning);
            }
        }

        /// <summary>
        /// The stop timer event to stop the scanning after an interval.
        /// </summary>
        /// <param name="sender">The sender information</param>
        /// <param name="e">The event arguments</param>
        private void StopTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Scanning is complete once no item has a LastScannedTime earlier than the scan start
            // time, converted to UTC to match. Items whose LastScannedTime is null compare false,
            // so they do not keep the scanner running. This check runs every 5 minutes.
            if ((from item in this.locationItems.ToList()
                 where item.LastScannedTime < LastUpdatedScanTime.ToUniversalTime()
                 select item).ToList().Count() <= 0)
            {
                this.Stop(null);
                LocationStatusLogger.Instance.Log("Scanning Process complete. Locations status updated.", string.Empty, ReportLevelType.info);
            }
            else
            {
                LocationStatusLogger.Instance.Log("Scanning Process continuing.", string.Empty, ReportLevelType.info);
            }
        }

        /// <summary>
        /// Method to Stop the scanning process.
        /// </summary>
        /// <param name="para">Ignored parameter</param>
        private void Stop(object para)
        {
            // The flag is set before anything is cancelled, so the network handler and
            // CheckStoresforUpdate stop reacting during the shutdown.
            this.isStopped = true;
            LocationStatusLogger.Instance.Log("Scanning Process for locations status stopped", string.Empty, ReportLevelType.info);

            // Cancelling the tokens of all the tasks.
            if (this.startCancellationSource != null)
            {
                this.startCancellationSource.Cancel();
            }

            if (this.localCancellationSource != null)
            {
                this.localCancellationSource.Cancel();
            }

            if (this.networkCancellationSource != null)
            {
                this.networkCancellationSource.Cancel();
            }

            if (this.networkUnavailableCancellationSource != null)
            {
                this.networkUnavailableCancellationSource.Cancel();
            }

            // Disabling the timers stops new ticks. A tick already running on the thread pool
            // still completes.
            this.localTimer.Enabled = false;
            this.networkTimer.Enabled = false;
            this.saveTimer.Enabled = false;
            this.stopTimer.Enabled = false;
            // NetworkChange is a static event. Without removing the handler it would keep this
            // instance alive and keep firing after Stop.
            NetworkChange.NetworkAvailabilityChanged -= this.NetworkChange_NetworkAvailabilityChanged;
        }

        /// <summary>
        /// The Start method to be initializing the scanning process.
        /// </summary>
        /// <param name="para">The parameter.</param>
        private void Start(object para)
        {
            // Start is also called by RestartingScanner after Stop. Clearing isStopped here lets
            // the network handler and the store check act again.
            this.isStopped = false;

            // Clearing the location lists.
            if (this.locationItems != null)
            {
                // The old lists are cleared before CreateDatabase replaces them. A running task or
                // save that still holds a reference to the old lists then sees them empty.
                this.locationItems.Clear();
            }

            if (this.localLocaitonItems != null)
            {
                this.localLocaitonItems.Clear();
            }

            if (this.networkLocationItems != null)
            {
                this.networkLocationItems.Clear();
            }

            // Multiple Cancellation Token is used to ensure that the network and the local task are not sharing the token.
            this.localCancellationSource = new CancellationTokenSource();
            this.networkCancellationSource = new CancellationTokenSource();

            // Create Database functions is called to read the information in the database and segregate it.
            this.CreateDatabase();

            // Local Location Task is called to check the status of the local locations
            this.StartLocalTask(
                          this.localCancellationSource);

            // IsNetworkAvailable Method gets the information from the Interface System class. (Using System.Net.NetworkInformation)
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                // Network Task is called to check the status of the network locations
                this.StartNetworkTask(
                              this.networkCancellationSource);

                // The network timer is only enabled when a network is present. Otherwise it is
                // turned on later by the availability handler.
                this.networkTimer.Enabled = true;
            }
            else
            {
                // If there is no network at start, the network items are marked Offline at once
                // and the network timer stays off until an availability event re-enables it.
                this.OnNetworkUnavailability();
            }

            // Local Timer is used to initialize the local task periodically.
            this.localTimer.Enabled = true;

            // Save Timer is used to initialize the saving to database.
            this.saveTimer.Enabled = true;

            // Stop Timer is used to initialize the stopping of scanning process.
            this.stopTimer.Enabled = true;

            // Network Status Change events are to be caught and checked for network availability issues.
            NetworkChange.NetworkAvailabilityChanged += this.NetworkChange_NetworkAvailabilityChanged;
        }

        /// <summary>
        /// Local Timer that checks the status of the local locations after an interval
        /// </summary>
        /// <param name="sender"> the sender of the event</param>
        /// <param name="e">the event arguments</param>
        private void LocalTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Local timer shows the interval in which locations are checked.
            // For checking every one minute ==> local Task time is kept to 60000 MilliSeconds
            try
            {
                this.StartLocalTask(
                             this.localCancellationSource);
            }
            catch (Exception e1)
            {
                LocationStatusLogger.Instance.Log("Exception while executing a Local task.", e1, ReportLevelType.warning);
            }
        }

        /// <summary>
        /// Network timer that checks the status of the network locations after an interval
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="e">the event arguments</param>
        private void NetworkTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Network timer shows the interval in which locations are checked.
            // For checking every 30 seconds ==> Network task time is kept to 30000 MilliSeconds
            try
            {
                this.StartNetworkTask(
                              this.networkCancellationSource);
            }
            catch (Exception e1)
            {
                LocationStatusLogger.Instance.Log("Exception while executing a network task.", e1, ReportLevelType.warning);
            }
        }

        /// <summary>
        /// Method to start the Network Task.
        /// </summary>
        /// <param name="cancellationSource">The Cancellation Source</param>
        private void StartNetworkTask(CancellationTokenSource cancellationSource)
        {
            if (Monitor.TryEnter(networkLocationsLockObj))
            {
                try
                {
                    if (this.networkLocationItems != null)
                    {
                        // A new scan starts only when there is no previous scan or it has
                        // finished, faulted or been cancelled. A tick that arrives while a scan is
                        // waiting or running does nothing.
                        if (this.networkLocationsTask == null ||
                            this.networkLocationsTask.Status == TaskStatus.RanToCompletion ||
                            this.networkLocationsTask.Status == TaskStatus.Faulted ||
                            this.networkLocationsTask.Status == TaskStatus.Canceled)
                        {
                            // Check for any unchecked Location's Status that could be updated from the previous Iteration
                            // and update those statuses into the database
                            if (!cancellationSource.IsCancellationRequested)
                            {
                                // Items checked in the previous pass that the save timer has not
                                // written yet are saved first. ContinueWith runs the scan whether
                                // or not that save failed.
                                Task.Factory.StartNew(() =>
                                {
                                    this.SaveLeftOverItems(this.networkLocationItems);
                                }).ContinueWith(e =>
                                {
                                    // The source captured at tick time is passed on. If it was
                                    // cancelled before this runs, the task created in NetworkTask
                                    // starts already cancelled and never checks anything.
                                    this.NetworkTask(cancellationSource);
                                });
                            }
                        }
                    }
                }
                catch (AggregateException aggEx)
                {
                    foreach (Exception exception in aggEx.Flatten().InnerExceptions)
                    {
                        LocationStatusLogger.Instance.Log("AggreegateException occurred while updating locations' update status.", exception, ReportLevelType.warning);
                    }
                }
                finally
                {
                    Monitor.Exit(networkLocationsLockObj);
                }
            }
            else
            {
                LocationStatusLogger.Instance.Log("Network Task Timer event in progress", string.Empty, ReportLevelType.info);
            }
        }

        /// <summary>
        /// Method to complete the network task.
        /// </summary>
        /// <param name="cancellationSource">The cancellation source</param>
        private void NetworkTask(CancellationTokenSource cancellationSource)
        {
            this.networkLocationItems.AsParallel().All(item =>
            {
                return item.LocationStatusUpdate == LocationStatusUpdate.TimerEvent;
            });

            // Creating network task that checks the status of the network locations
            this.networkLocationsTask = new Task(() =>
            {
                this.CheckNetworkStatus(cancellationSource.Token);
            },
             cancellationSource.Token);

            this.networkLocationsTask.Start();
        }

        /// <summary>
        /// Method to start the local task
        /// </summary>
        /// <param name="cancellationSource">The Cancellation Source</param>
        private void StartLocalTask(CancellationTokenSource cancellationSource)
        {
            if (Monitor.TryEnter(localLocationsLockObj))
            {
                try
                {
                    if (this.localLocaitonItems != null)
                    {
                        // Same rule as the network task: only one local scan runs at a time, and
                        // overlapping ticks are dropped.
                        if (this.localLocationsTask == null || this.localLocationsTask.Status == TaskStatus.RanToCompletion || this.localLocationsTask.Status == TaskStatus.Faulted || this.localLocationsTask.Status == TaskStatus.Canceled)
                        {
                            // Check for any unchecked Location's Status that could be updated from the previous Iteration, and update those statuses into the database
                            if (!cancellationSource.IsCancellationRequested)
                            {
                                Task.Factory.StartNew(() =>
                                {
                                    this.SaveLeftOverItems(this.localLocaitonItems);
                                }).ContinueWith(e =>
                                {
                                    // Runs after the leftover save completes, even if that save
                                    // threw.
                                    this.LocalTask(cancellationSource);
                                });
                            }
                        }
                    }
                }
                catch (AggregateException aggEx)
                {
                    foreach (Exception exception in aggEx.Flatten().InnerExceptions)
                    {
                        LocationStatusLogger.Instance.Log("AggreegateException occurred while updating locations' update status.", exception, ReportLevelType.warning);
                    }
                }
                finally
                {
                    Monitor.Exit(localLocationsLockObj);
                }
            }
            else
            {
                LocationStatusLogger.Instance.Log("Local Task Timer event in process", string.Empty, ReportLevelType.info);
            }
        }

        /// <summary>
        /// Method to start the task that checks the local locations.
        /// </summary>
        /// <param name="cancellationSource">The cancellation source</param>
        private void LocalTask(CancellationTokenSource cancellationSource)
        {
            this.localLocaitonItems.AsParallel().All(item =>
            {
                return item.LocationStatusUpdate == LocationStatusUpdate.TimerEvent;
            });

            // Creating Local Tasks that triggers Local Access to Folders for checking status of the locations
            this.localLocationsTask = new Task(() =>
            {
                this.CheckLocalStatus(cancellationSource.Token);
            },
              cancellationSource.Token);

            this.localLocationsTask.Start();
        }

        /// <summary>
        /// Checks whether the Location Status Update is to be checked and updated for the stores database
        /// </summary>
        /// <returns>Returns true if there are any modifications made else false</returns>
        private bool IsStoresModified()
        {
            IEnumerable<int> ids = this.databaseManager.FetchLoadedCollectionIds();

            // Any added or removed collection, or any change to locations, counts as a
            // modification and triggers a full restart.
            if (this.databaseManager.IsCollectionAdded(ids) || this.databaseManager.IsCollectionRemoved(ids) || this.databaseManager.IsLocationsUpdated())
            {
                LocationStatusLogger.Instance.Log("Collections/Locations got modified", string.Empty, ReportLevelType.info);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Method that CheckNetworkStatus of the Network Location
        /// </summary>
        /// <param name="token">A cancellation token passed to check for OperationCanceledException</param>
        private void CheckNetworkStatus(CancellationToken token)
        {
            LocationStatusLogger.Instance.Log("Fetching Status for Network Location", string.Empty, ReportLevelType.info);

            if (!token.IsCancellationRequested)
            {
                this.CheckStatus(this.networkLocationItems, token);
            }
        }

        /// <summary>
        /// Method that checks the status of the local locations and sets a TimerUpdatedEvent to the status that need to be saved.
        /// </summary>
        /// <param name="token">A cancellation token</param>
        private void CheckLocalStatus(CancellationToken token)
        {
            LocationStatusLogger.Instance.Log("Fetching Status for Local Location", string.Empty, ReportLevelType.info);

            if (!token.IsCancellationRequested)
            {
                this.CheckStatus(this.localLocaitonItems, token);
            }
        }

        /// <summary>
        /// Method to save to the items to database.
        /// </summary>
        /// <param name="items">Takes in a location item to be updated in the database.</param>
        private void SaveToDatabase(List<Location> items)
        {
            this.databaseManager.SaveTable(items);
        }

        /// <summary>
        /// Method to check for the Company/Location modifications and update the changes.
        /// </summary>
        private void CheckStoresforUpdate()
        {
            // isStopped prevents a save that completes after Stop from restarting a scanner that
            // was stopped on purpose.
            if (this.IsStoresModified() && !this.isStopped)
            {
                LocationStatusLogger.Instance.Log("Stores database got changed", string.Empty, ReportLevelType.info);
                this.RestartingScanner();
            }
        }

        /// <summary>
        /// Method to ReStart the scanner in case of any database updates.
        /// </summary>
        private void RestartingScanner()
        {
            LocationStatusLogger.Instance.Log("Stopping the scanning process", string.Empty, ReportLevelType.info);
            // Stop cancels every source before Start creates new ones, so tasks from the old lists
            // cannot keep writing after the restart.
            this.Stop(null);
            LocationStatusLogger.Instance.Log("Starting the scanning process", string.Empty, ReportLevelType.info);
            this.Start(null);
        }

        /// <summary>
        /// Method that defines the behavior of an event fired in case of network not available.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">event arguments for network availbility</param>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // NetworkInterface.GetIsNetworkAvailable() will give information regarding network availability
            if (!this.isStopped)
            {
                // The event arguments are not used. The current availability is queried again,
                // because events can arrive out of order when the connection changes quickly.
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    this.OnNetworkUnavailability();
                }
                else
                {
                    // When Network is available again and networkUnavailableTask is true
                    if (this.networkUnavailableCancellationSource != null && this.networkUnavailableTask != null)
                    {
                        // Cancel NetworkUnavailable Task and let the NetworkTask to take over
                        this.networkUnavailableCancellationSource.Cancel();
                    }

                    // A fresh cancellation source, as the previous one was cancelled when the network went away
                    this.networkCancellationSource = new CancellationTokenSource();

                    // Network Timer is enabled to check the network locations after the availability of the Network
                    this.networkTimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Method that cancels the tasks in checking of the network locations Status when the network is not available.
        /// </summary>
        private void OnNetworkUnavailability()
        {
            // Stopping the network timer and checking the Task status before we cancel them
            if (Monitor.TryEnter(networkUnavailableLockObj))
            {
                try
                {
                    // Stopping Network Timer from firing events to restart Network tasks when Network Unavailable
                    this.networkTimer.Enabled = false;

                    // Cancel NetworkTask
                    this.networkCancellationSource.Cancel();

                    // Create a new cancellation source for NetworkUnavailableTask
                    this.networkUnavailableCancellationSource = new CancellationTokenSource();

                    // Start NetworkUnavailableTask
                    this.StartNetworkUnavailableTask();
                }
                finally
                {
                    Monitor.Exit(networkUnavailableLockObj);
                }
            }
            else
            {
                LocationStatusLogger.Instance.Log("Timer event in progress", string.Empty, ReportLevelType.info);
            }
        }

        /// <summary>
        /// Method that schedules the task and cancels existing tasks.
        /// </summary>
        private void StartNetworkUnavailableTask()
        {
            try
            {
                // Starting NetworkUnavailableTask
                if (this.networkUnavailableTask == null ||
                            this.networkUnavailableTask.Status == TaskStatus.RanToCompletion ||
                            this.networkUnavailableTask.Status == TaskStatus.Faulted ||
                            this.networkUnavailableTask.Status == TaskStatus.Canceled)
                {
                    // When network is not available, the locations are considered to be unavailiable.
                    if (!this.networkUnavailableCancellationSource.IsCancellationRequested)
                    {
                        this.networkUnavailableTask = new Task(() =>
                        {
                            // The lambda reads the field when it runs, not when it is created. If
                            // the field is replaced before the task starts, the new source's token
                            // is used.
                            this.SetOfflineStatus(this.networkUnavailableCancellationSource.Token);
                        },
                        this.networkUnavailableCancellationSource.Token);

                        this.networkUnavailableTask.Start();
                    }
                }
            }
            catch (AggregateException e)
            {
                LocationStatusLogger.Instance.Log("Issue while fetching status for network location without available network.", e, ReportLevelType.error);
            }
        }

        /// <summary>
        /// Method to set the status of the network locations as offline when the network has been offline
        /// </summary>
        /// <param name="token">A cancellation token</param>
        private void SetOfflineStatus(CancellationToken token)
        {
            // Setting all Status > Offline
            _ = this.networkLocationItems.All(item =>
              {
                  // Throwing with the task's own token marks the task Canceled rather than
                  // Faulted, so StartNetworkUnavailableTask can start another one later.
                  token.ThrowIfCancellationRequested();
                  // Without a network, every network location is reported as Offline without being
                  // checked.
                  item.Status = LocationStatus.Offline;
                  // The pending-save flag makes the save timer persist the Offline statuses like
                  // any checked result.
                  item.LocationStatusUpdate = LocationStatusUpdate.Status;
                  return true;
              });
        }

        /// <summary>
        /// Method to save the left over items from being checked from the database.
        /// </summary>
        /// <param name="itemsList">The location items to be saved in to the database.</param>
        private void SaveLeftOverItems(List<Location> itemsList)
        {
            var leftOverItems = itemsList.Where(item => item.LocationStatusUpdate == LocationStatusUpdate.Status).ToList();

            if (leftOverItems.Count > 0)
            {
                // This blocks, unlike the save timer's TryEnter, so leftovers are always written
                // before the new scan starts rather than skipped.
                lock (onSaveLockObj)
                {
                    this.SaveToDatabase(leftOverItems);
                    // A store change found here restarts the scanner from inside the task that was
                    // about to start the next scan.
                    this.CheckStoresforUpdate();
                }
            }
        }

        /// <summary>
        /// Gets the status for the locations in the list and updates the status in the database.
        /// </summary>
        /// <param name="items">The locations/items that need to be updated after checking for the status.</param>
        /// <param name="token">A cancellation token</param>
        private void CheckStatus(List<Location> items, CancellationToken token)
        {
            try
            {
                // Only items not scanned in the last 3 minutes are checked. They are then split
                // into chunks of 10, so the pause between chunks keeps the load bounded.
                List<List<Location>> listOfLists = SplitItems(GetItemstobeScanned(items));
                RatingConverter ratingConverter = new RatingConverter();
                foreach (var itemList in listOfLists)
                {
                    var timer = Stopwatch.StartNew();

                    // Exceptions are added to the concurrent queue
                    ConcurrentQueue<Exception> exceptions = new ConcurrentQueue<Exception>();

                    // Each item is checked on its own thread-pool thread. FetchStatus collects
                    // failures in the queue instead of throwing, so one unreachable path does not
                    // abort the other checks in the chunk.
                    Parallel.ForEach(
                            itemList,
                            (item, state) =>
                            {
                                FetchStatus(item, token, state, exceptions);
                            });

                    timer.Stop();

                    if (!exceptions.IsEmpty)
                    {
                        // Throwing here ends the loop over chunks. The remaining chunks are not
                        // checked in this pass and are picked up by a later timer run, since their
                        // LastScannedTime stays old.
                        throw new AggregateException(exceptions);
                    }

                    // ScanningRate reads the registry on every get, so a changed
                    // "LocationStatusScanningRate" value takes effect at the next chunk, without a
                    // restart.
                    double rate = (double)ratingConverter.ConvertBack(this.ScanningRate, typeof(string), null, CultureInfo.InvariantCulture);
                    // Throttles the scan by pausing for the time the chunk took, scaled by the
                    // rate factor. For example, if a chunk of 10 checks took 400 ms and the factor
                    // is 0.5, the loop waits 200 ms before the next chunk. A factor of 0 means no
                    // pause.
                    Thread.Sleep(TimeSpan.FromMilliseconds(timer.ElapsedMilliseconds * rate));
                }
            }
            catch (AggregateException ex)
            {
                LocationStatusLogger.Instance.Log("Fetch status Failed", ex, ReportLevelType.error);
            }
        }
    }
}
