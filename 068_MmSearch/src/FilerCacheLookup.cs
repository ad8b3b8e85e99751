namespace MmSearch
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.IO;
    using System.Linq;

    using Pellenex.Diagnostics;
    using Pellenex.ValvaRo.Locations;
    using Cyredor.Search;

    using Search = ValvaRo.Search;

    #endregion Using Directives

    /// <summary>
    /// Provides file path information for the cached path that maps to the specified mail location. The lookup information
    /// is populated from the cache database and associates mappings from an instance of <see cref="Search.Location"/> and a cache
    /// file path.
    /// </summary>
    public class FilerCacheLookup<T> : IDisposable, IReporter
                                       where T : FilingLocation
    {
        #region Fields

        /// <summary>
        /// Opens the SQLite connection as soon as this object is constructed, so constructing a
        /// lookup requires the database file to be reachable.
        /// </summary>
        private readonly FilerDatabase database = new FilerDatabase();
        private readonly object cacheLock = new object();
        /// <summary>
        /// Stays null until Reload or CreateEmptyLookupTables runs. TryGetCachedPath relies on one
        /// of them having run first.
        /// </summary>
        private Dictionary<ValvaRo.Search.Location, string> cache;
        /// <summary>
        /// Starts at the minimum UTC time, so the first Reload always loads whenever the file has a
        /// real write time.
        /// </summary>
        private DateTime databaseLastModified = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);
        private readonly FilingLocationManager<T> locationManager;
        private HashSet<string> paths;
        private readonly object pathsLock = new object();
        private bool disposed = false;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="FilerCacheLookup"/> class.
        /// </summary>
        /// <param name="locationManager">The filing location collation manager.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="locationManager"/> parameter is a <b>null</b> reference.</exception>l
        public FilerCacheLookup(FilingLocationManager<T> locationManager)
        {
            if (locationManager == null)
            {
                throw new ArgumentNullException("locationManager");
            }

            this.locationManager = locationManager;
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Announces information about any errors that might have occured.
        /// </summary>
        public event EventHandler<ReportEventArgs> Announce;

        #endregion Events

        #region Methods

        /// <summary>
        /// Reloads the cache data if the cache has been modified since the last time it was loaded. If the cache
        /// has not been modified since this method was last invoked, then no reload will occur, as the cache database
        /// modified timestamp is used to determine if the file has been updated.
        /// </summary>
        public void Reload()
        {
            CheckDisposed();

            try
            {
                DateTime fileDate = FilerDatabase.LastWriteTimeUtc;
                // Reloads only when the file's write time moves forward. A replacement with an
                // older timestamp is not picked up.
                if (fileDate > databaseLastModified)
                {
                    // Both tables are built outside the locks and then swapped in, so readers see
                    // either the old table or the complete new one.
                    Dictionary<Search.Location, string> cachedPaths = BuildCachedPaths();
                    lock (cacheLock)
                    {
                        this.cache = cachedPaths;
                    }

                    HashSet<string> availableFiles = new HashSet<string>(BuildAvailableFiles());
                    lock (pathsLock)
                    {
                        this.paths = availableFiles;
                    }

                    // Set only after both tables are replaced, so a failure partway through lets
                    // the next Reload try again.
                    databaseLastModified = fileDate;
                }

            }
            catch (SQLiteException ex)
            {
                OnAnnounce(new Report(ReportLevelType.Error,
                                               this,
                                               PrivacyLevelType.Low,
                                               "Filing cache is corrupt",
                                               ex.Message));
                // An unreadable database leaves both tables empty rather than stale, and
                // databaseLastModified is not advanced, so a later Reload retries.
                CreateEmptyLookupTables();
            }
            catch (IOException ex)
            {
                OnAnnounce(new Report(ReportLevelType.Warning,
                                               this,
                                               PrivacyLevelType.Low,
                                               "Filing cache is unavailable",
                                               ex.Message));
                CreateEmptyLookupTables();
            }
        }

        /// <summary>
        /// Returns a boolean flag indicating if the provided location has a valid cached path.
        /// </summary>
        /// <param name="location">The location to lookup.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="location"/> parameter is a <b>null</b> reference.</exception>l
        public bool HasCachedPath(Search.Location location)
        {
            if (location == null)
            {
                throw new ArgumentNullException("location");
            }

            CheckDisposed();

            string path;
            return TryGetCachedPath(location, out path);
        }

        /// <summary>
        /// Attempts to return a valid cached path for the provided location. If a cached path could not be matched, or the
        /// destination of the cached path does not exist, then the path will be set to <b>null</b>.
        /// </summary>
        /// <param name="location">The location to lookup.</param>
        /// <param name="path">The variable in which to store the outgoing path.</param>
        /// <returns>A boolean flag set to true if a valid cached path could be matched and exists on file, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">The <paramref name="location"/> parameter is a <b>null</b> reference.</exception>l
        /// <exception cref="ArgumentOutOfRangeException">The <paramref name="location"/> parameter is not an item location (<see cref="ValvaRo.Search.PathInformation.IsItem"/> is <b>false</b>).</exception>
        public bool TryGetCachedPath(Search.Location location, out string path)
        {
            if (location == null)
            {
                throw new ArgumentNullException("location");
            }

            // This throws for non-item locations even when called through HasCachedPath.
            if (!location.IsItem)
            {
                throw new ArgumentOutOfRangeException("location", location, "Location must be an item");
            }

            CheckDisposed();

            bool found;
            string itemGuid;

            lock (cacheLock)
            {
                // The lookup is by Location equality, which must match the protocol, folder, name
                // and separator exactly as built in BuildCachedPaths.
                found = cache.TryGetValue(location, out itemGuid);

                if (!found)
                {
                    try
                    {
                        // For these protocols the item name may carry a path prefix. A second key
                        // is tried with only the last path segment and with trailing folder
                        // separators removed from the folder.
                        var itemNameHasFilenameForSome4Protocols =
                            new List<string>()
                                {
                                    "SharePoint",
                                    "ViewPoint",
                                    "Pw",
                                    "Procore",
                                    "Synergy",
                                    "Quatator"
                                }.Any(item => location.Protocol.Equals(item, StringComparison.OrdinalIgnoreCase));

                        if (itemNameHasFilenameForSome4Protocols)
                        {
                            var pathSeparators = new[] { '/', '\\' };
                            var itemNameWithFileExtension = location.ItemName;
                            // When the name contains no separator, LastIndexOfAny returns -1, so
                            // the whole name is kept.
                            var lastIndex = itemNameWithFileExtension.LastIndexOfAny(pathSeparators);
                            var nameOnly = itemNameWithFileExtension.Substring(lastIndex + 1).Trim();
                            var altLocation = new ValvaRo.Search.Location(
                                location.Protocol,
                                location.FolderName?.TrimEnd(location.FolderSeparator.ToCharArray()),
                                nameOnly,
                                location.FolderSeparator);
                            found = cache.TryGetValue(altLocation, out itemGuid);
                        }
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                }
            }

            string cachePath = null;
            if (found)
            {
                cachePath = FilerDatabase.BuildCachedPath(itemGuid);

                lock (pathsLock)
                {
                    // An entry also needs its file present as of the last Reload. Files added or
                    // removed since then are not reflected.
                    found = paths.Contains(cachePath);
                }
            }

            path = found ? cachePath : null;

            return found;
        }

        /// <summary>
        /// Dispose of this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Handles cleaning up of resources.
        /// </summary>
        /// <param name="disposing">If this parameter is <b>true</b>, then the resources will actually be
        /// disposed of, otherwise no cleaning up will occur.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                // The lookup tables are left in place, but every public member throws after this
                // point.
                database.Dispose();

                this.disposed = true;
            }
        }

        /// <summary>
        /// Raises the <see cref="Announce"/> event.
        /// </summary>
        /// <param name="message">The message to send.</param>
        protected void OnAnnounce(Report message)
        {
            EventHandler<ReportEventArgs> handler = this.Announce;
            if (handler != null)
            {
                handler(this, new ReportEventArgs(message));
            }
        }

        private static IEnumerable<string> BuildAvailableFiles()
        {
            // The file set holds full paths, so containment matches only when BuildCachedPath
            // produces identical text for the same file.
            FileFinder filer = new FileFinder(Search.PathInformation.TrailFolderSeparator(FilerDatabase.CacheDirectory, "\\"), "*.*");

            // Enumeration is deferred and runs when Reload copies the results into the HashSet.
            return filer.EnumerateFiles().Select(file => file.FullName);
        }

        private Dictionary<Search.Location, string> BuildCachedPaths()
        {
            CheckDisposed();

            Dictionary<Search.Location, string> cachedPaths = new Dictionary<Search.Location, string>();

            using (SQLiteCommand command = new SQLiteCommand("SELECT itemGuid, locationGuid, filename FROM Items", database.Connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    string itemGuid = reader[0] as string;
                    string locationGuid = reader[1] as string;
                    string filename = reader[2] as string;

                    // Rows with any blank column are skipped.
                    if (!String.IsNullOrWhiteSpace(itemGuid) && !String.IsNullOrWhiteSpace(locationGuid) && !String.IsNullOrWhiteSpace(filename))
                    {
                        T archiveLocation;
                        // Rows whose location GUID the manager does not know are dropped.
                        if (locationManager.TryGetFilingLocation(locationGuid, out archiveLocation))
                        {
                            string protocol = archiveLocation.Protocol;
                            string folderName = archiveLocation.FolderName;
                            string folderSeparator = archiveLocation.FolderSeparator;
                            Search.Location key = new Search.Location(protocol, folderName, filename, folderSeparator);
                            // The indexer is used so that duplicate keys do not throw: a later row
                            // for the same location overwrites an earlier one.
                            cachedPaths[key] = itemGuid;
                        }
                    }
                }
            }

            return cachedPaths;
        }

        private void CreateEmptyLookupTables()
        {
            CheckDisposed();

            lock (this.cacheLock)
            {
                this.cache = new Dictionary<ValvaRo.Search.Location, string>();
            }

            lock (this.pathsLock)
            {
                this.paths = new HashSet<string>();
            }
        }

        private void CheckDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        #endregion Methods
    }
}
