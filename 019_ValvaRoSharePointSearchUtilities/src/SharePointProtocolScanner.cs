/*
 * Lists and rescans mail locations in SharePoint and hands each found item to the base scanner as
 * a ScannedLocation. A first scan of a folder runs through ScanProtocolFolder: a file finder lists
 * the folder since its last scanned time, the files are reported through ScanFile, subfolders are
 * scanned in turn, and the listing time is saved in the location statistics of the shared
 * SharePointLocationManager. After a successful scan the rescan timer starts. On each tick it asks
 * the location manager for locations due for rescan and sends each through RescanPath, which
 * rescans either one item or a folder's files. The scanningInProgress and processingTimer flags
 * keep ticks from starting while a scan or another tick is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Cyredor.Search;
using ValvaRo.SharePoint.REST;
using ValvaRo.Search;
using Pellenex.ValvaRo.SharePoint;
using System.Timers;
using Pellenex.ValvaRo.SharePoint.Base;
using Common;

namespace ValvaRo.SharePoint.SearchUtilities
{
    public class SharePointProtocolScanner : AbstractScanner, IDisposable
    {
        private Dictionary<string, DateTime> lastScannedTimeDictionary;

        /// <summary>
        /// Timer responsible for trigerring rescan event for locations
        /// </summary>
        Timer rescanTimer;

        Dictionary<string, bool> scanStatusDictionary;

        /// <summary>
        /// Folder of the most recent scan or rescan; both ScanProtocolFolder and
        /// RescanProtocolFolder overwrite it.
        /// </summary>
        private string folderPath;
                /// <summary>
                /// Set once by Dispose(true); after that CheckDisposed makes timer ticks and
                /// rescans throw ObjectDisposedException.
                /// </summary>
                private bool disposed;

        /// <summary>
        /// True while a timer tick is working through the rescan queue, so a tick that fires
        /// meanwhile does nothing.
        /// </summary>
        private bool processingTimer;

        /// <summary>
        /// True while ScanProtocolFolder or RescanProtocolFolder runs; each finally block clears
        /// it, so a tick that fires during a scan is skipped, not queued.
        /// </summary>
        private bool scanningInProgress;

        /// <summary>
        /// Interval to be used for rescan timer in ms
        /// </summary>
        TimeSpan rescanTimerInterval;

        /// <summary>
        /// Indicates if the sharepoint scan was successful
        /// Sometimes if there is an issue with permission due to recent change in the overrideflg attribute 
        /// we may have to retry the scanning of folder 
        /// </summary>
        bool isScanSuccessful;

        /// <summary>
        /// Indicates if graph file finder is enabled
        /// </summary>
        private bool useGraphFileFinder;

        /// <summary>
        /// Backing dictionary of File Finder Cache objects to be used when the graph file finder in the registry is enabled.
        /// Key is the domain (SharePoint Site) that the FileFinderExCache object is responsible for.
        /// Value is the FileFinderEx object itself to persist File Finder information across the ValvaRo session.
        /// </summary>
        private readonly Dictionary<string, FileFinderExCache> cacheDictionary = new Dictionary<string, FileFinderExCache>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointProtocolScanner"/> class.
        /// </summary>
        public SharePointProtocolScanner(Dictionary<string, DateTime> lastScannedTime, TimeSpan indexingInterval)
            : base("Sharepoint", "*")
        {
            this.lastScannedTimeDictionary = lastScannedTime;

            // The stored statistics and the timer are set up before any scan, and the timer stays
            // disabled until a scan succeeds.
            WriteDiagnosticMessage("Constructor invoked", DateTime.UtcNow.ToString());

            rescanTimerInterval = indexingInterval;
            // System.Timers.Timer takes its interval in milliseconds; a 15 minute indexing
            // interval becomes 900000.
            rescanTimer = new Timer(indexingInterval.TotalMilliseconds);
            SharePointLogger.Instance.Log("The timer initialized with interval" + rescanTimer.Interval.ToString(), rescanTimer.Interval.ToString());

            rescanTimer.Elapsed += RescanTimer_Elapsed;
            rescanTimer.Enabled = false;
            scanStatusDictionary = new Dictionary<string, bool>();
            processingTimer = false;
            isScanSuccessful = false;
            // The setting is read only here, so a change takes effect only for a scanner created
            // afterwards.
            useGraphFileFinder = global::Common.Registry.UserSettings.GraphSharepointScanningEnabled;

            // Each new scanner starts by deleting the cache database and clearing cached site
            // information, so earlier cached state is not reused.
            SharePointManager.DeleteCacheDatabase();
            Utilities.ClearSharePointSiteInfoCache();
        }

        private void SharePointProtocolScanner_ItemCopied(object sender, LocationRedirectedEventArgs e)
        {
            OnItemCopied(e.OldItem, e.Item);
            

            WriteDiagnosticMessage("ItemCopied invoked", string.Empty);
          
        }

        /// <summary>
        /// A singleton, so location statistics written here are shared with every other user of
        /// SharePointLocationManager.Instance.
        /// </summary>
        private SharePointLocationManager LocationManager
        {
           get
            {
                return     SharePointLocationManager.Instance;
            }
        }

        public void WriteDiagnosticMessage(string message, string data)
        {
            SharePointLogger.Instance.Log(message, data, Pellenex.Diagnostics.ReportLevelType.Info);
        }

        /// <summary>
        /// Rescans the given path with additional exception handling and logging.
        /// </summary>
        /// <param name="path">The logical path to be scanned, e.g. C:\implode.txt</param>
        public override void RescanPath(ValvaRo.Search.PathInformation path)
        {
            //If the item itself  is requested to be rescanned, only scan the item and raising OnScanItem event
            if (path.IsItem)
            {
                // Item paths have the form "folder*itemName": the part before '*' is the folder
                // and the part after it is the item name.
                WriteDiagnosticMessage("Path is an item and the path is", path +"Normalised path : "+path.NormalisedPath);

                //Split the normalised path for item path and item name
                string[] pathArray = path.NormalisedPath.Split('*');
                string folderPath = pathArray[0].EndsWith("/") ? pathArray[0].Remove(pathArray[0].LastIndexOf("/")) : pathArray[0] + "/";
                var mngr = new SharePointManager();

                Pellenex.ValvaRo.SharePoint.Base.SharepointListItem sharepointListItem = null;

                try
                {
                    // Fetches the list item by folder and name; the item supplies the relative URI
                    // and the length used below.
                    sharepointListItem = mngr.GetMailItemByName(folderPath, pathArray[1]);
                }
                catch (WebException ex)
                {
                    using (var response = ex.Response)
                    {
                        // On 401 the stored authentication for the folder is reset so that a later
                        // request authenticates again; the exception is rethrown in every case, so
                        // RescanPathSafely logs the failure.
                        if (((HttpWebResponse)response).StatusCode == HttpStatusCode.Unauthorized)
                        {
                            SharePointLogger.Instance.Log("UnAuthorized exception occured for location" + folderPath, ex, Pellenex.Diagnostics.ReportLevelType.Info);

                            UserProfile.ResetAuthentication(folderPath);
                        }
                    }

                    throw;
                }

                string relativeUri = sharepointListItem.RelativeUri;

                //Need to explicitly decode, as the current version of indexer doesnt decode the UrlEncodeEx() encoded values
                if (!WebUtility.UrlDecode(relativeUri).Equals(relativeUri.Replace("+"," "), StringComparison.OrdinalIgnoreCase)) 
                {
                    // The URI is decoded only when decoding gives something other than a plain '+'
                    // to space swap. "a%20b" decodes to "a b" but the swap leaves "a%20b", so it
                    // is decoded; "a+b" gives "a b" both ways, so it stays "a+b".
                    relativeUri = WebUtility.UrlDecode(relativeUri);
                }
               
                // The FindInfo is stamped with the current UTC time and the list item's length,
                // then goes through the same ScanFile path as listed files.
                var info = new FindInfo(folderPath, relativeUri, DateTime.UtcNow, sharepointListItem.Length);

                WriteDiagnosticMessage("About to raise scan for the item", path.NormalisedPath);
                ScanFile(info);

            }
            else //If the rescan is necessary for folder
            {
                WriteDiagnosticMessage("Path is not an item. Possible from timer elapse", path.ToString());

                WriteDiagnosticMessage("About to rescan path", path.ToString());

                // Folder rescans take the folder name from the path information; only the folder's
                // files are rescanned there, not its subfolders.
                RescanProtocolFolder(path.FolderName);

            }
           
        }

        /// <summary>
        /// Renames the scanned location and any children in the given path with additional exception handling and logging.
        /// </summary>
        /// <param name="from">The location as it currently exists.</param>
        /// <param name="to">The location as it should be renamed to.</param>
        public override void RenamePath(PathInformation from, PathInformation to)
        {
            base.RenamePath(from, to);
        }

        public void Dispose()
        {
            // Finalization is suppressed because the timer is released here; there is no finalizer
            // body that calls Dispose(false).
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose does work, and only the first time; later calls do nothing.
            if (disposing && !disposed)
            {
                if (rescanTimer != null)
                {
                    // The handler is detached before the timer stops, so a tick that fires during
                    // teardown no longer reaches this instance.
                    rescanTimer.Elapsed -= this.RescanTimer_Elapsed;
                    rescanTimer.Stop();
                    rescanTimer.Dispose();
                }

                disposed = true;
            }
        }

        protected override void OnItemDeleted(Location item)
        {
            base.OnItemDeleted(item);
        }

        /// <summary>
        /// Scans the given folder.
        /// </summary>
        protected override void ScanProtocolFolder(string folder)
        {
            // Called by the base scanner for each folder, including the subfolders that
            // ScanDirectories passes back through ScanFolder.
            WriteDiagnosticMessage("About to scan a Sharepoint location for location", folder);

            // Local time is used only for the start, finish and duration log lines.
            DateTime start = DateTime.Now;
            SharePointLogger.Instance.Log(string.Format("Starting scanning Sharepoint folder at ({0})", start), folder);

            try
            {

                folderPath = folder;
                scanningInProgress = true;
                // Returns DateTime.MinValue when the location has no statistics or no recorded
                // time, so a new location is listed from the earliest possible time.
                DateTime lastWriteTime = GetLastScannedTime(folder);

                IFileFinder fileFinder = null;

                if (useGraphFileFinder)
                {
                    string[] tokens = folder.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
                    string targetedSite = new Uri((tokens.Count() > 0 ? tokens[0] : string.Empty).TrimEnd(new char[] { '/' }) + "/").Host.ToLowerInvariant();

                    // One FileFinderExCache per host is created on first use and kept for the
                    // scanner's lifetime, so folders on the same site share listing data across
                    // scans and rescans.
                    if (!cacheDictionary.ContainsKey(targetedSite))
                    {
                        cacheDictionary.Add(targetedSite, new FileFinderExCache());
                    }

                    DateTime minLastScannedTime = GetLastScanTimeMin();

                    // FileFinderEx also receives the rescan interval, the earliest last scanned
                    // time over all locations and the site's cache.
                    fileFinder = new FileFinderEx(folder, "*.*", lastWriteTime, rescanTimerInterval, minLastScannedTime, cacheDictionary[targetedSite]);
                }
                else
                {
                    // Without the Graph setting the plain finder needs only the folder, the
                    // pattern and the last scanned time.
                    fileFinder = new FileFinder(folder, "*.*", lastWriteTime);
                }

                // The handler lets a stop request end the listing early by stopping the finder.
                fileFinder.ItemFound += new EventHandler<FindInfoEventArgs>(OnItemFound_Delegate);
                fileFinder.Process();

                // The time is taken after the listing but recorded only after files are indexed, so a
                // failure or a stop while indexing keeps the old last scanned time.
                DateTime listedTime = DateTime.UtcNow;

                // Files are reported before subfolders are scanned; both loops return as soon as
                // Finish is set.
                ScanFiles(folder, fileFinder.Files);
                ScanDirectories(fileFinder.Directories);

                if (!Finish)
                {
                    SetLastScannedTime(folder, listedTime);
                }

                // A new delegate for the same method and target compares equal to the one added,
                // so this removes the earlier subscription.
                fileFinder.ItemFound -= new EventHandler<FindInfoEventArgs>(OnItemFound_Delegate);

                scanningInProgress = false;
                isScanSuccessful = true;

                // The timer is started by the first successful scan only; later scans find it
                // enabled and leave it running with AutoReset so it fires repeatedly.
                if (rescanTimer.Enabled == false)
                {
                    rescanTimer.Start();
                    rescanTimer.AutoReset = true;
                    rescanTimer.Enabled = true;
                }
            }
            catch (PellenexSharePointException agEx)
            {
                // A failed scan clears the flag, so OnEndScanningFolder skips the base
                // end-of-folder handling for this folder.
                isScanSuccessful = false;
                Location location = new Location("SharePoint", folder, FolderSeparator);
                // The SharePoint exception is wrapped in a plain Exception carrying its message,
                // with the original kept as the inner exception.
                OnError(location, new Exception(agEx.Message, agEx));

            }
            catch (WebException wex)
            {

                SharePointLogger.Instance.Log($"Web exception while scanning the folder{folder}",wex,Pellenex.Diagnostics.ReportLevelType.Error);

                // Authentication is reset only with the credential manager enabled, for an online
                // site, and when the failure carries an HTTP response.
                if (SharePointUtility.IsCredManagerEnabled && Utilities.IsOnlineSite(folder) && wex.Response is HttpWebResponse)
                {
                    using (var response = wex.Response)
                    {
                        var httpResponse = (HttpWebResponse)response;
                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            SharePointLogger.Instance.Log("UnAuthorized. Resetting the authentication", folder);
                            UserProfile.ResetAuthentication(folder);
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.Forbidden)
                        {
                            // Check if it is valid to reset the authentication.
                            string url = folder.Replace("-my.sharepoint.com", ".sharepoint.com");
                            url = url.Replace("-admin.sharepoint.com", ".sharepoint.com");
                            // On 403 the authentication is reset only if a user setting allows it
                            // and the tenant's root site also answers as forbidden; otherwise the
                            // error is only logged.
                            if (global::Common.Registry.UserSettings.AllowSharePointForbiddenReset && Utilities.IsRootSiteForbidden(url))
                            {
                                SharePointLogger.Instance.Log("Rootsite Forbidden. Resetting the authentication", folder);
                                UserProfile.ResetAuthentication(folder);
                            }
                            else
                            {
                                SharePointLogger.Instance.Log("Not resetting the authentication", folder);
                            }
                        }
                    }
                    
                }


                // Every web exception is reported through OnError, whether or not the
                // authentication was reset.
                isScanSuccessful = false;
                Location location1 = new Location("Sharepoint", folder, FolderSeparator);

                OnError(location1, wex);
            }
            catch (Exception ex)
            {
                isScanSuccessful = false;
                SharePointLogger.Instance.Log("Exception occured in sharepoint scanning", ex, Pellenex.Diagnostics.ReportLevelType.Error);

                Location location = new Location("Sharepoint", folder, FolderSeparator);
                OnError(location, ex);
            }
            finally
            {
                // Cleared on every exit, so timer ticks can run again after a failed scan.
                scanningInProgress = false;
                WriteDiagnosticMessage("In finally block. Scanning finished for location", folder);

                DateTime end = DateTime.Now;
                SharePointLogger.Instance.Log(string.Format("Finished scanning Sharepoint location at {0}", end), folder);

                TimeSpan timeSpan = end - start;
                SharePointLogger.Instance.Log(
                        "Completed scanning of Sharepoint location in " + timeSpan.ToString("c"), folder);
            }

        }

        protected override void OnEndScanningFolder(Location folder)
        {
            // Only ScanProtocolFolder sets isScanSuccessful; a rescan leaves the value from the
            // last scan.
            if (isScanSuccessful)
            {
                base.OnEndScanningFolder(folder);
            }
            else
            {
                WriteDiagnosticMessage("EndScanningFolder. scan not successful or rescan operation has been invoked", folder.ToString());
            }
        }

        /// <summary>
        /// Terminates the scanning.
        /// </summary>
        public override void Terminate()
        {
            // The base scanner is terminated first, then the SharePoint manager's cache is
            // cleared.
            base.Terminate();

            // Clean the cache data.
            SharePointManager.ClearCache();
        }
        /// <summary>
        /// The overloads chain from a path to a Location, then to a FindInfo for its write time and
        /// size, then to the ScannedLocation itself.
        /// </summary>
        protected virtual ScannedLocation CreateScannedLocation(Location location, DateTime lastWriteTime, long size)
        {
            return new ScannedLocation(location, lastWriteTime, size);
        }

        protected virtual ScannedLocation CreateScannedLocation(Location location)
        {
            // FileFinder.BuildInformation looks up the location's path to supply the write time
            // and length.
            Cyredor.Search.FindInfo info = Cyredor.Search.FileFinder.BuildInformation(location.Path);
            return CreateScannedLocation(location, info.LastWriteTimeUtc, info.Length);
        }

        protected virtual ScannedLocation CreateScannedLocation(string path)
        {
            Location location = CreateLocation(path);
            return CreateScannedLocation(location);
        }

        protected override Location CreateLocation(string path)
        {
            // Locations built here always use the "Sharepoint" protocol and '*' as the separator
            // between folder and item.
            return new Location("Sharepoint", path, "*");
        }

        #region Private Methods

        /// <summary>
        /// Re scans the given folder.
        /// </summary>
        private void RescanProtocolFolder(string folderPathToRescan)
        {
            // Mirrors ScanProtocolFolder but calls ProcessRescan, scans only files, leaves
            // isScanSuccessful unchanged and never starts the timer.
            DateTime start = DateTime.Now;
            SharePointLogger.Instance.Log(string.Format("Starting rescanning Sharepoint folder at ({0})", start), folderPathToRescan);

            try
            {
                folderPath = folderPathToRescan;
                scanningInProgress = true;

                // The stored time bounds the rescan, so only changes since the last scan or rescan
                // are expected from the finder.
                DateTime lastWriteTime = GetLastScannedTime(folderPathToRescan);

                WriteDiagnosticMessage("About to rescan a Sharepoint location for location", folderPathToRescan + " Change time passed " + lastWriteTime.ToLongTimeString());

                //Fill the Sharepoint index

                IFileFinder fileFinder = null;

                // Uses the same per-host FileFinderEx cache as a full scan, keyed by the
                // lowercased host.
                if (useGraphFileFinder)
                {
                    string[] tokens = folderPathToRescan.Split(new char[] { '*' }, StringSplitOptions.RemoveEmptyEntries);
                    string targetedSite = new Uri((tokens.Count() > 0 ? tokens[0] : string.Empty).TrimEnd(new char[] { '/' }) + "/").Host.ToLowerInvariant();

                    if (!cacheDictionary.ContainsKey(targetedSite))
                    {
                        cacheDictionary.Add(targetedSite, new FileFinderExCache());
                    }

                    DateTime minLastScannedTime = GetLastScanTimeMin();

                    fileFinder = new FileFinderEx(folderPathToRescan, "*.*", lastWriteTime, rescanTimerInterval, minLastScannedTime, cacheDictionary[targetedSite]);
                }
                else
                {

                    fileFinder = new FileFinder(folderPathToRescan, "*.*", lastWriteTime);
                }

                fileFinder.ItemFound += new EventHandler<FindInfoEventArgs>(OnItemFound_Delegate);
                // ProcessRescan is used instead of Process, and the directories the finder lists
                // are not scanned.
                fileFinder.ProcessRescan();

                ScanFiles(folderPathToRescan, fileFinder.Files);

                fileFinder.ItemFound -= new EventHandler<FindInfoEventArgs>(OnItemFound_Delegate);


                // The time is taken after the files are scanned and is saved even when Finish
                // stopped the loop part way.
                SetLastScannedTime(folderPathToRescan, DateTime.UtcNow);
                WriteDiagnosticMessage("Last re scanned time for location", folderPathToRescan + DateTime.UtcNow.ToString());

                scanningInProgress = false;
            }
            catch (PellenexSharePointException agEx)
            {
                // Wrapped the same way as in ScanProtocolFolder; failures are reported, not
                // rethrown, so RescanPathSafely sees no exception for them.
                Location location = new Location("SharePoint", folderPathToRescan, FolderSeparator);
                OnError(location, new Exception(agEx.Message, agEx));
            }
            catch (Exception ex)
            {
                Location location = new Location("Sharepoint", folderPathToRescan, FolderSeparator);
                OnError(location, ex);
            }
            finally
            {
                scanningInProgress = false;
                WriteDiagnosticMessage("In finally block. Re-scanning finished for location", folderPathToRescan);

                DateTime end = DateTime.Now;
                SharePointLogger.Instance.Log(string.Format("Finished rescanning Sharepoint location at {0}", end), folderPathToRescan);

                TimeSpan timeSpan = end - start;
                SharePointLogger.Instance.Log(
                        "Completed rescanning of Sharepoint location in " + timeSpan.ToString("c"), folderPathToRescan);
            }
        }

        /// <summary>
        /// Each subfolder is added under its parent's path information before it is scanned, so the
        /// base scanner knows the folder tree before recursing.
        /// </summary>
        private void ScanDirectories(IEnumerable<FindInfo> directories)
        {

            foreach (FindInfo directory in directories)
            {
                if (Finish)
                {
                    return;
                }

                PathInformation parent = CreatePathInformation(directory.Root);
                AddSubfolder(parent, directory.Name);

                // ScanFolder goes through the base scanner, which calls ScanProtocolFolder for the
                // subfolder.
                ScanFolder(new Location("Sharepoint", directory.FullName, FolderSeparator));
            }
        }


        /// <summary>
        /// Logs the count first, then reports files one by one until Finish is set.
        /// </summary>
        private void ScanFiles(string folder, IEnumerable<FindInfo> files)
        {
            if (files!=null)
            WriteDiagnosticMessage("Total count of files to be scanned in location", files.Count().ToString() + " in " + folder);

            foreach (FindInfo file in files)
            {
                if (Finish)
                {
                    return;
                }

                ScanFile(file);
            }
        }

        private void ScanFile(FindInfo file)
        {
            string filename = file.FullName;
            DateTime lastWriteTimeUtc = file.LastWriteTimeUtc;
            long size = file.Length;
            // The item path is the root, the folder separator and the item's full name joined, so
            // it matches the "folder*item" form that RescanPath splits.
            Location location = CreateLocation(file.Root + FolderSeparator + filename);
            ScannedLocation scannedLocation = CreateScannedLocation(location, lastWriteTimeUtc, size);
            // OnItemScan hands the location to the base scanner, which reports it to its
            // consumers.
            OnItemScan(scannedLocation);
        }

        /// <summary>
        /// Handler method to break scanning in case of the stop command
        /// </summary>
        /// <param name="sender"> The file finder instance</param>
        /// <param name="e">The found item related arg</param>
        void OnItemFound_Delegate(object sender, FindInfoEventArgs e)
        {
            // Raised for each found item; once Finish is set the finder is stopped, so Process or
            // ProcessRescan ends early.
            if (this.Finish)
            {
                ((IStoppable)sender).Stop();
            }
        }

        /// <summary>
        /// Gets the last scanned time.
        /// </summary>
        /// <param name="location">location for which the last scanned time is to be retrieved.</param>
        /// <returns>last scanned time for given location</returns>
        private DateTime GetLastScannedTime(String location)
        {
            // MinValue is the default both when no statistics exist and when the time is null.
            DateTime lastScannedTime = DateTime.MinValue;
            SharePointLocationStatistics  statistics  = this.LocationManager.GetStatisticsForLocation(location);

            if (statistics != null)
            {
                lastScannedTime = statistics.LastScannedTime ?? DateTime.MinValue;
            }

            return lastScannedTime;
        }

        /// <summary>
        /// Gets the minimum value of last scanned time for all locations.
        /// </summary>
        /// <returns>Minimum last scanned time from the locations.</returns>
        private DateTime GetLastScanTimeMin()
        {
            // The location with the earliest last scanned time supplies the value; with no such
            // location or no time, MinValue is returned.
            SharePointLocationStatistics statistics = this.LocationManager.GetStatisticsForLocationWithMinLastScanTime();

            if (statistics != null)
            {
                if (!statistics.LastScannedTime.HasValue)
                {
                    return DateTime.MinValue;
                }

                return statistics.LastScannedTime.Value;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Sets the last scanned time for the location.
        /// </summary>
        /// <param name="location">location for which the last scanned time is to be set.</param>
        /// <param name="lastScannedTime">last scanned time to be set for the location.</param>
        private void SetLastScannedTime(String location, DateTime lastScannedTime)
        {

            // The statistics object is read, changed and written back through
            // UpdateLocationStatistics.
            SharePointLocationStatistics locationstats = this.LocationManager.GetStatisticsForLocation(location);

            if (locationstats != null)
            {
                locationstats.LastScannedTime = lastScannedTime;
            }

            LocationManager.UpdateLocationStatistics(locationstats);

            SharePointLogger.Instance.Log("Set the last re scanned time for location:", location + DateTime.UtcNow.ToString());
        }

        /// <summary>
        /// Callback method for Rescan timer
        /// </summary>
        /// <param name="sender">The object which has raised this event</param>
        /// <param name="e">Event args</param>
        void RescanTimer_Elapsed(Object sender, ElapsedEventArgs e)
         {
            // Throws after disposal; System.Timers.Timer runs this handler on a thread pool
            // thread.
            CheckDisposed();

            // A tick does nothing while another tick is working or a scan or rescan is running;
            // the finally clears processingTimer even if the queue throws.
            if (!processingTimer && !scanningInProgress)
            {
                processingTimer = true;
                try
                {
                    ProcessRescanQueue();
                }
                finally
                {
                    processingTimer = false;
                }
            }
        }

        /// <summary>
        /// Iterate the dictionary and rescan the required locations
        /// </summary>
        private void ProcessRescanQueue()
        {
            CheckDisposed();

            // The location manager picks the locations due for rescan by comparing their
            // statistics with the rescan interval.
            List<string> eligibleLocationsForRescan = this.LocationManager.GetEligibleLocationsForRescan(rescanTimerInterval); 

            int locationCount = eligibleLocationsForRescan.Count;

            if(locationCount>0)
            {
                try
                {
                    foreach (string location in eligibleLocationsForRescan)
                    {
                        SharePointLogger.Instance.Log("Processing rescan queue for location", location);

                        // RescanPathSafely logs and swallows each location's failure, so one
                        // failing location does not stop the rest of the queue.
                        RescanPathSafely(location);
                    }
                }
                finally
                {
                    SharePointLogger.Instance.Log("Processing rescan queue for location stopped. Total locations ", locationCount.ToString());
                }
            }
           
        }


        /// <summary>
        /// Rescans the item at the given path with additional exception handling and logging.
        /// </summary>
        /// <param name="path">The logical path to be scanned, e.g. C:\implode.txt</param>
        private void RescanPathSafely(string path)
        {
            // Blank paths throw out of the queue loop and end that tick's pass; the finally in
            // ProcessRescanQueue still logs the count.
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            CheckDisposed();

            try
            {
                // Any exception from the rescan is logged as a warning with only its message, and
                // not rethrown.
                RescanPath(CreatePathInformation(path));
            }
            catch (Exception ex)
            {

                SharePointLogger.Instance.Log(String.Format("Rescan scan failure: {0}", path), ex.Message, Pellenex.Diagnostics.ReportLevelType.Warning);
            }

        }

        /// <summary>
        /// Used at the start of timer ticks, queue processing and each rescan so no work starts
        /// after Dispose.
        /// </summary>
        private void CheckDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        #endregion
    }
}
