using ValvaRo.Search;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.StoresDb;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Pellenex.ValvaRo.Locations
{
    /// <summary>
    /// Filing location cache and management.
    /// </summary>
    /// <typeparam name="T">Filing location type.</typeparam>
    public class FilingLocationManager<T> :
        IReporter
        where T : FilingLocation
    {
        #region Fields
        private static string databasePath =
            Stores.DatabasePath;

        private readonly IDictionary<string, string>
            folderSeparators;
        private readonly bool
            filing;

        private readonly List<T>
            locations =
                new List<T>();
        private readonly List<T>
            directorySearchable =
                new List<T>();
        private readonly Dictionary<string, ConcurrentDictionary<string, T>>
            directoryCache =
                new Dictionary<string, ConcurrentDictionary<string, T>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, T>
            guidCache =
                new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string>
            collectionPaths =
                new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private readonly object
            lastLock =
                new object();
        private T
            lastFilingLocation;
        private string
            lastProtocol,
            lastDirectory;

        private readonly object
            databaseModifiedLock =
                new object();
        private DateTime
            databaseModfied = DateTime.MinValue;
        #endregion

        #region Events
        /// <summary>
        /// The event that occurs when the location cache has started a refresh.
        /// </summary>
        public event EventHandler<EventArgs>
            RefreshStarting;

        /// <summary>
        /// The event that occurs when the location cache has completed a refresh.
        /// </summary>
        public event EventHandler<EventArgs>
            RefreshFinished;

        /// <summary>
        /// The event that occurs when a location is added to the location cache by a refresh.
        /// </summary>
        public event EventHandler<ItemEventArgs<T>>
            LocationAdded;

        /// <summary>
        /// The event that occurs when a location is removed from the location cache by a refresh.
        /// </summary>
        public event EventHandler<ItemEventArgs<T>>
            LocationRemoved;

        /// <summary>
        /// The event that occurs when a location is updated in the location cache by a refresh.
        /// </summary>
        public event EventHandler<ItemEventArgs<T>>
            LocationUpdated;

        /// <summary>
        /// The event that occurs to provide diagnostics.
        /// </summary>
        public event EventHandler<ReportEventArgs>
            Announce;

        /// <summary>
        /// The event that occurs when a major location update is begun.
        /// </summary>
        public event EventHandler<EventArgs>
            BeginMajorLocationsUpdate;

        /// <summary>
        /// The event that occurs when a major location update is finished.
        /// </summary>
        public event EventHandler<EventArgs>
            FinishMajorLocationsUpdate;

        /// <summary>
        /// The event that occurs when a minor location update is begun.
        /// </summary>
        public event EventHandler<EventArgs>
            BeginMinorLocationsUpdate;

        /// <summary>
        /// The event that occurs when a minor location update is finished.
        /// </summary>
        public event EventHandler<EventArgs>
            FinishMinorLocationsUpdate;
        #endregion

        #region Properties
        /// <summary>
        /// Stores database path.
        /// </summary>
        public static string DatabasePath =>
            databasePath;

        /// <summary>
        /// Returns a read-only collection of all filing locations in the cache.
        /// </summary>
        public ReadOnlyCollection<T> AllLocations
        {
            get
            {
                lock (locations)
                {
                    // A copy is returned, so callers can enumerate it while a refresh changes the
                    // list.
                    return locations.ToList().AsReadOnly();
                }
            }
        }
        /// <summary>
        /// Returns a read-only collection of all filing locations in use in the cache.
        /// </summary>
        public ReadOnlyCollection<T> UsedLocations =>
            AllLocations.Where(location => location.Used).ToList().AsReadOnly();
        /// <summary>
        /// Returns a read-only collection of all filing locations unused in the cache.
        /// </summary>
        public ReadOnlyCollection<T> UnusedLocations =>
            AllLocations.Where(location => location.Unused).ToList().AsReadOnly();

        /// <summary>
        /// Folder separators by protocol.
        /// </summary>
        protected IDictionary<string, string> FolderSeparators =>
            folderSeparators;
        /// <summary>
        /// Filing locations by guid.
        /// </summary>
        protected Dictionary<string, T> GuidCache =>
            guidCache;
        /// <summary>
        /// Is available for filing locations.
        /// </summary>
        protected bool Filing =>
            filing;
        #endregion

        /// <summary>
        /// Construct a new installation filing location manager.
        /// </summary>
        public FilingLocationManager(IDictionary<string, string> folderSeparators, bool filing)
        {
            if (folderSeparators == null)
            {
                throw new ArgumentNullException(nameof(folderSeparators));
            }

            this.folderSeparators = folderSeparators;
            this.filing = filing;
        }

        #region Pin location methods
        /// <summary>
        /// Pin the given collection and accounts for repeated use by the caller.
        /// </summary>
        /// <param name="locations">Collection of Locations or derived classes.</param>
        public void Pin(IEnumerable<T> locations)
        {
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            OnAnnounce(new Report(this, "Pin locations beginning"));
            try
            {
                using (Stores stores = new Stores())
                {
                    stores.PinStores(locations.Select(location => location.Guid));
                }
            }
            finally
            {
                OnAnnounce(new Report(this, "Pin locations finished"));
            }
        }
        /// <summary>
        /// Pin just the Unused filing locations in the collection.
        /// </summary>
        /// <param name="locations"></param>
        public void PinUnused(IEnumerable<T> locations)
        {
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            OnAnnounce(new Report(this, "Pinning unused locations"));
            Pin(locations.Where(location => location.Unused));
        }
        #endregion

        #region Unpin location methods
        /// <summary>
        /// Unpin the given collections and accounts.
        /// </summary>
        public void Unpin(IEnumerable<T> locations)
        {
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            OnAnnounce(new Report(this, "Unpin locations beginning"));
            try
            {
                using (Stores stores = new Stores())
                {
                    stores.UnpinStores(locations.Select(location => location.Guid));
                }
            }
            finally
            {
                OnAnnounce(new Report(this, "Unpin locations finished"));
            }
        }
        /// <summary>
        /// Unpin just the Used filing locations in the collection.
        /// </summary>
        /// <param name="locations"></param>
        public void UnpinUsed(IEnumerable<T> locations)
        {
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            OnAnnounce(new Report(this, "Unpinning used locations"));
            Unpin(locations.Where(location => location.Used));
        }
        #endregion

        /// <summary>
        /// Sorts the elements in the entire locations using the specified comparer.
        /// </summary>
        /// <param name="comparer">The IComparer implementation to use when comparing elements, or null to use the default comparer.</param>
        public virtual void Sort(IComparer<T> comparer)
        {
            lock (locations)
            {
                locations.Sort(comparer);
            }
        }

        /// <summary>
        /// Refresh the cache of filing locations from the provided collection.
        /// </summary>
        public virtual void RefreshFrom(ReadOnlyCollection<T> freshLocations)
        {
            if (freshLocations == null)
            {
                throw new ArgumentNullException(nameof(freshLocations));
            }

            // The set differences depend on the equality defined by T. A location that is equal
            // but changed lands in locationsData, and is then compared for major and minor
            // changes.
            HashSet<T>
                cachedLocations = new HashSet<T>(AllLocations),
                latestLocations =
                    new HashSet<T>(freshLocations);

            HashSet<T>
                locationsAdd =
                    new HashSet<T>(latestLocations.Except(cachedLocations).ToList());
            bool
                locationsAddable = locationsAdd.Count > 0;
            HashSet<T>
                locationsRemove =
                    new HashSet<T>(cachedLocations.Except(latestLocations).ToList());
            bool
                locationsRemovable = locationsRemove.Count > 0;
            HashSet<T>
                locationsData = new HashSet<T>(cachedLocations.Except(locationsRemove));
            HashSet<T>
                locationsDataMajor = new HashSet<T>(),
                locationsDataMinor = new HashSet<T>();
            foreach (T originalLocation in locationsData)
            {
                // First needs an equal entry in latestLocations. This holds because locationsData
                // excludes every cached location that is absent from the fresh set.
                T latestLocation = latestLocations.Where(location => location == originalLocation).First();
                if (originalLocation.HasMajorChange(latestLocation))
                {
                    locationsDataMajor.Add(latestLocation);
                }
                // A location with a major change is not counted again as minor, so each location
                // is updated once per list.
                if (originalLocation.HasMinorChange(latestLocation) &&
                    !locationsDataMajor.Contains(latestLocation))
                {
                    locationsDataMinor.Add(latestLocation);
                }
            }
            bool locationsDataMajorUpdatable = locationsDataMajor.Count > 0;
            bool locationsDataMinorUpdatable = locationsDataMinor.Count > 0;

            bool majorUpdatable =
                locationsAddable ||
                locationsRemovable ||
                locationsDataMajorUpdatable;
            bool minorUpdatable =
                locationsDataMinorUpdatable;
            // Adding, removing or a major data change raises the major events, and the minor
            // updates are applied inside the same pair. The minor events are raised only when
            // nothing but minor changes occurred.
            if (majorUpdatable)
            {
                OnBeginMajorLocationsUpdate();
                try
                {
                    // Each call rebuilds the searchable list and directory cache in its finally
                    // block, so the lookups are always rebuilt after the batch, even if one item
                    // throws.
                    Add(locationsAdd);
                    Remove(locationsRemove);
                    Update(locationsDataMajor);
                    Update(locationsDataMinor);
                }
                finally
                {
                    OnFinishMajorLocationsUpdate();
                }
            }
            else if (minorUpdatable)
            {
                OnBeginMinorLocationsUpdate();
                try
                {
                    Update(locationsDataMinor);
                }
                finally
                {
                    OnFinishMinorLocationsUpdate();
                }
            }
        }
        /// <summary>
        /// Refresh the cache of filing locations from the database.
        /// </summary>
        public virtual void Refresh()
        {
            // The refresh is skipped while the database file's last write time is unchanged. The
            // stamp is stored before the rebuild, so a rebuild that fails is not retried until the
            // file changes again.
            lock (databaseModifiedLock)
            {
                // For a missing file this returns a fixed early date rather than throwing. The
                // first call still differs from the initial MinValue, so it rebuilds.
                DateTime currentModified = File.GetLastWriteTimeUtc(DatabasePath);
                if (currentModified == databaseModfied)
                {
                    return;
                }
                databaseModfied = currentModified;
            }

            OnRefreshStarting();
            try
            {
                OnAnnounce(new Report(this, "Refreshing locations"));
                BuildLocations();
                ResetInternalCache();
            }
            finally
            {
                OnRefreshFinished();
            }
        }

        /// <summary>
        /// Add the provided locations to the filing location cache and indexes.
        /// </summary>
        public void Add(IEnumerable<T> locations)
        {
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            try
            {
                foreach (T location in locations)
                {
                    Add(location);
                }
            }
            finally
            {
                ResetInternalCache();
            }
        }
        /// <summary>
        /// Remove the provided locations from the filing location cache and indexes.
        /// </summary>
        public void Remove(IEnumerable<T> locations)
        {
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            try
            {
                foreach (T location in locations)
                {
                    Remove(location);
                }
            }
            finally
            {
                ResetInternalCache();
            }
        }
        /// <summary>
        /// Update the provided locations from matching loactions in the filing location cache.
        /// </summary>
        public void Update(IEnumerable<T> locations)
        {
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            try
            {
                foreach (T location in locations)
                {
                    Update(location);
                }
            }
            finally
            {
                ResetInternalCache();
            }
        }

        /// <summary>
        /// Attempts to retrieve the FilingLocation associated with the searching folder Guid.
        /// </summary>
        /// <param name="guid">Searching folder Guid.</param>
        /// <param name="filingLocation">Filing location associated with Guid if the Guid is located and is a FilingLocation.</param>
        /// <returns>True if Guid located and Guid identified a FilingLocation.</returns>
        public bool TryGetFilingLocation(string guid, out T filingLocation)
        {
            if (string.IsNullOrEmpty(guid))
            {
                throw new ArgumentNullException(nameof(guid));
            }

            return
                guidCache.TryGetValue(guid, out filingLocation);
        }
        /// <summary>
        /// Retrieve the FilingLocation associated with the searching folder Guid.
        /// </summary>
        /// <param name="guid">Searching folder Guid.</param>
        /// <returns>Filing location associated with the Guid.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="guid"/> is unknown.</exception>
        public T GetFilingLocation(string guid)
        {
            if (!TryGetFilingLocation(guid, out T filingLocation))
            {
                throw new ArgumentOutOfRangeException(nameof(guid), guid, "Unknown location guid");
            }

            return filingLocation;
        }

        /// <summary>
        /// Attempts to retrieve the FilingLocation associated with the protocol and directory.
        /// </summary>
        /// <param name="protocol">Location protocol.</param>
        /// <param name="directory">Location directory.</param>
        /// <param name="filingLocation">Filing location associated with protocol and directory if protocol and directory are both located and are a FilingLocation and location sub-folder identified.</param>
        /// <returns>True if protocol and directory located and identified a FilingLocation and location sub-folder.</returns>
        public bool TryGetFilingLocation(string protocol, string directory, out T filingLocation)
        {
            lock (lastLock)
            {
                // The most recent protocol and directory pair is answered before the argument
                // checks. A repeat of a null pair therefore returns the stored result instead of
                // throwing.
                if (lastDirectory == directory &&
                    lastProtocol == protocol)
                {
                    filingLocation = lastFilingLocation;
                    return lastFilingLocation != null;
                }
            }

            if (string.IsNullOrEmpty(protocol))
            {
                throw new ArgumentNullException(nameof(protocol));
            }
            if (string.IsNullOrEmpty(directory))
            {
                throw new ArgumentNullException(nameof(directory));
            }

            filingLocation = null;

            bool directoryProtocolAvailable = false;
            ConcurrentDictionary<string, T> directories;
            lock (directoryCache)
            {
                directoryProtocolAvailable = directoryCache.TryGetValue(protocol, out directories);
            }
            // An unknown protocol has no entry in the directory cache, so no search is made and
            // the result is false.
            if (directoryProtocolAvailable && !directories.TryGetValue(directory, out filingLocation))
            {
                lock (directorySearchable)
                {
                    // The searchable list is rebuilt only by ResetInternalCache. If its count no
                    // longer equals the cached locations, a lookup could return a stale or missing
                    // match, so the mismatch is raised instead.
                    if (directorySearchable.Count != AllLocations.Count)
                    {
                        throw new InvalidOperationException("Searchable entries and locations count mismatch");
                    }

                    string internalSeparator = folderSeparators[protocol];
                    string normalisedDirectory =
                        PathInformation.NormaliseLocation(directory, internalSeparator);
                    foreach (T searchable in directorySearchable)
                    {
                        // Directories are sorted longest path first, so the first prefix match is
                        // the deepest location that contains the folder. For example,
                        // "inbox/work/" wins over "inbox/" for "inbox/work/2020/".
                        if (searchable.MatchProtocolInterned(protocol) &&
                            normalisedDirectory.StartsWith(searchable.NormalisedPath, StringComparison.OrdinalIgnoreCase))
                        {
                            filingLocation =
                                searchable;
                            break;
                        }
                    }
                }
                // A null result is also cached, so a folder with no matching location is not
                // searched again until the cache is reset. If another thread added the key first,
                // its value is read back and used.
                if (!directories.TryAdd(directory, filingLocation) &&
                    !directories.TryGetValue(directory, out filingLocation))
                {
                    throw new InvalidOperationException("Unable to update location directory cache (directory).");
                }
            }

            // The last-result memo is replaced by each new pair and cleared by ResetInternalCache,
            // so it does not hold a location from before a refresh.
            lock (lastLock)
            {
                lastDirectory = directory;
                lastProtocol = protocol;
                lastFilingLocation = filingLocation;
            }
            return filingLocation != null;
        }
        /// <summary>
        /// Return the FilingLocation associated with the protocol and directory.
        /// </summary>
        /// <param name="protocol">Location protocol.</param>
        /// <param name="directory">Location directory.</param>
        /// <returns>Filing location.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="protocol"/> or <paramref name="directory"/> are unknown.</exception>
        public T GetFilingLocation(string protocol, string directory)
        {
            if (!TryGetFilingLocation(protocol, directory, out T filingLocation))
            {
                // A failed lookup is sorted into an unknown protocol or an unknown directory,
                // depending on whether the protocol has a directory map.
                lock (directoryCache)
                {
                    if (!(directoryCache.ContainsKey(protocol)))
                    {
                        throw new ArgumentOutOfRangeException(nameof(protocol), protocol, "Unknown protocol");
                    }
                }
                throw new ArgumentOutOfRangeException(nameof(directory), directory, "Unknown directory");
            }
            return filingLocation;
        }

        /// <summary>
        /// Clears location data to conserve memory.
        /// </summary>
        public void Squash()
        {
            // Paths are pruned and the per-directory results cleared, but the protocol maps stay,
            // so lookups go on working and simply search again.
            PruneCollectionPaths();
            SquashLocations(AllLocations);
            lock (directoryCache)
            {
                foreach (ConcurrentDictionary<string, T> directories in directoryCache.Values)
                {
                    directories.Clear();
                }
            }
        }

        #region Protected methods
        /// <summary>
        /// Build a collection from the provided raw account records.
        /// </summary>
        /// <param name="raw"></param>
        /// <returns></returns>
        protected virtual IEnumerable<FilingLocation> GatherLocations(
            IEnumerable<Dictionary<string, object>> raw) =>
            raw.Select(store => new
            {
                store,
                guid = (string)store["store_guid"]
            })
            .Select(e => new
            {
                store = e,
                sequence = (long)e.store["sequence"]
            })
            .Select(e => new
            {
                store = e,
                lastUsedTime = (DateTime?)e.store.store["last_used"]
            })
            .Select(e => new
            {
                store = e,
                pathLocation = (string)e.store.store.store["path_location"]
            })
            .Select(e => new
            {
                store = e,
                description = (string)e.store.store.store.store["description"]
            })
            .Select(e => new
            {
                store = e,
                collection = (string)e.store.store.store.store.store["list"]
            })
            .Select(e => new
            {
                store = e,
                collectionProtocol = (string)e.store.store.store.store.store.store["collection_protocol"]
            })
            .Select(e => new
            {
                store = e,
                location = BuildFilingLocation(
                    e.store.store.store.store.store.store.guid,
                    e.store.store.store.store.store.sequence,
                    e.store.collection,
                    e.store.store.description,
                    e.store.store.store.pathLocation,
                    e.store.store.store.store.lastUsedTime,
                    e.collectionProtocol)
            })
            .Select(e => e.location)
            .Where(location => location != null); // NOTE: Potentially ignored invalid results.

        /// <summary>
        /// Build caches of all locations from the database and resolve any conflicts.
        /// </summary>
        protected virtual void BuildLocations()
        {
            IEnumerable<Dictionary<string, object>>
                raw = BuildUsableStores();
            List<FilingLocation>
                locations = GatherLocations(raw).ToList();

            HashSet<string>
                guids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Existing objects found by guid are updated in place rather than replaced. This keeps
            // their identity and attached handlers for subscribers.
            lock (this.locations)
            {
                this.locations.Clear();
                foreach (FilingLocation gathered in locations)
                {
                    string guid = gathered.Guid;
                    if (guidCache.TryGetValue(guid, out T location))
                    {
                        location.UpdateFrom(gathered);
                    }
                    else
                    {
                        location = TransferFilingLocation(gathered);
                        AddInternal(location);
                    }
                    this.locations.Add(location);
                    guids.Add(guid);
                }
            }

            lock (guidCache)
            {
                // The keys are copied first because RemoveInternal changes guidCache while the
                // loop is running. Any guid missing from the database is removed and announced.
                foreach (string location in guidCache.Keys.ToList().Except(guids))
                {
                    // The guid came from the cache, so this lookup only fails if the cache changes
                    // at the same time.
                    T filingLocation = GetFilingLocation(location);
                    RemoveInternal(filingLocation);
                }
            }

            PruneCollectionPaths();
        }
        /// <summary>
        /// Transfer a Filing Location to a new object of type <typeparamref name="T"/>.
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        protected virtual T TransferFilingLocation(FilingLocation location)
        {
            // T must have a public constructor that takes a FilingLocation, or this throws at run
            // time.
            return (T)Activator.CreateInstance(typeof(T), location);
        }

        /// <summary>
        /// Attach a listener to location for change updates.
        /// </summary>
        /// <param name="location"></param>
        protected virtual void AttachUpdateHandler(T location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            location.PropertyChanged +=
                Location_PropertyChanged;
        }

        /// <summary>
        /// Remove a listener to location for change updates.
        /// </summary>
        /// <param name="location"></param>
        protected virtual void RemoveUpdateHandler(T location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            location.PropertyChanged -=
                Location_PropertyChanged;
        }

        /// <summary>
        /// Build collection of usable stores from the database.
        /// </summary>
        protected virtual IEnumerable<Dictionary<string, object>> BuildUsableStores()
        {
            // Stores whose path protocol has no folder separator configured are excluded here,
            // before locations are built.
            return BuildStores(filing)
                .Select(store => new
                {
                    store,
                    pathLocation = (string)store["path_location"]
                })
                .Where(e => folderSeparators.ContainsKey(Stores.SplitPathLocation(e.pathLocation).Item1))
                .Select(e => e.store);
        }
        #endregion

        #region On Event methods
        /// <summary>
        /// Raise the <see cref="RefreshStarting"/> event.
        /// </summary>
        protected virtual void OnRefreshStarting()
        {
            OnAnnounce(new Report(this, "Starting to update locations"));

            EventHandler<EventArgs>
                refreshHandler = RefreshStarting;
            refreshHandler?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Raise the <see cref="RefreshFinished"/> event.
        /// </summary>
        protected virtual void OnRefreshFinished()
        {
            OnAnnounce(new Report(this, "Finished updating locations"));

            EventHandler<EventArgs>
                refreshHandler = RefreshFinished;
            refreshHandler?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Raise the <see cref="LocationAdded"/> event.
        /// </summary>
        /// <remarks>Note: Do not insert a report, since this message is so high volume it stops the UI from responding.</remarks>
        protected void OnLocationAdded(T location)
        {
            EventHandler<ItemEventArgs<T>>
                addedHandler = LocationAdded;
            addedHandler?.Invoke(this, new ItemEventArgs<T>(location));
        }
        /// <summary>
        /// Raise the <see cref="LocationRemoved"/> event.
        /// </summary>
        protected void OnLocationRemoved(T location)
        {
            // Removals are reported one by one, unlike adds and updates, which stay silent because
            // of their volume.
            OnAnnounce(new Report(ReportLevelType.Information, this, "Filing location removed", location.Description));

            EventHandler<ItemEventArgs<T>>
                removedHandler = LocationRemoved;
            removedHandler?.Invoke(this, new ItemEventArgs<T>(location));
        }
        /// <summary>
        /// Raise the <see cref="LocationUpdated"/> event.
        /// </summary>
        /// <remarks>Note: Do not insert a report, since this message is so high volume it stops the UI from responding.</remarks>
        protected void OnLocationUpdated(T location)
        {
            EventHandler<ItemEventArgs<T>>
                updateHandler = LocationUpdated;
            updateHandler?.Invoke(this, new ItemEventArgs<T>(location));
        }
        /// <summary>
        /// Raise the <see cref="BeginMajorLocationsUpdate"/> event.
        /// </summary>
        protected void OnBeginMajorLocationsUpdate()
        {
            OnAnnounce(new Report(this, "Major location stores change detected"));

            EventHandler<EventArgs>
                beginHandler = BeginMajorLocationsUpdate;
            beginHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raise the <see cref="FinishMajorLocationsUpdate"/> event.
        /// </summary>
        protected void OnFinishMajorLocationsUpdate()
        {
            EventHandler<EventArgs>
                finishHandler = FinishMajorLocationsUpdate;
            finishHandler?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Raise the <see cref="BeginMinorLocationsUpdate"/> event.
        /// </summary>
        protected void OnBeginMinorLocationsUpdate()
        {
            OnAnnounce(new Report(this, "Minor location stores change detected"));

            EventHandler<EventArgs>
                beginHandler = BeginMinorLocationsUpdate;
            beginHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raise the <see cref="FinishMinorLocationsUpdate"/> event.
        /// </summary>
        protected void OnFinishMinorLocationsUpdate()
        {
            EventHandler<EventArgs>
                finishHandler = FinishMinorLocationsUpdate;
            finishHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Report an announcement internally and to external listeners.
        /// </summary>
        /// <param name="message"></param>
        /// <exception cref="ArgumentNullException"><paramref name="message"/> is null.</exception>
        protected void OnAnnounce(Report message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            RelayAnnouncement(this, new ReportEventArgs(message));
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Add the given location into the guid cache. Does not publish as an update.
        /// </summary>
        /// <param name="location"></param>
        protected void AddInternal(T location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            AttachUpdateHandler(location);
            lock (guidCache)
            {
                // Dictionary.Add throws on a duplicate guid. The handler is attached before this,
                // so a duplicate leaves an extra subscription in place.
                guidCache.Add(location.Guid, location);
            }
            OnLocationAdded(location);
        }
        /// <summary>
        /// Build a <see cref="FilingLocation"/> from the provided store fields.
        /// </summary>
        protected FilingLocation BuildFilingLocation(
            string guid,
            long sequence,
            string collection,
            string description,
            string pathLocation,
            DateTime? lastUsedTime,
            string collectionProtocol)
        {
            Tuple<string, string> split =
                Stores.SplitPathLocation(pathLocation);
            string directory = split.Item2;

            // A store with no directory part is reported with personal privacy level and dropped.
            // GatherLocations then filters out the null.
            if (string.IsNullOrEmpty(directory))
            {
                OnAnnounce(new Report(ReportLevelType.Warning, this, PrivacyLevelType.Personal, "Invalid filing location", guid));

                return null;
            }

            string protocol = split.Item1;
            // The indexer throws for an unconfigured protocol. BuildUsableStores has already
            // filtered stores to the protocols in folderSeparators.
            string internalSeparator = folderSeparators[protocol];

            string normalisedSeparator =
                PathInformation.TrailFolderSeparator(directory, internalSeparator);
            string guidCollectionPath =
                RetrieveCollectionPath(collection);
            return
                new FilingLocation(
                    guid,
                    sequence,
                    guidCollectionPath,
                    description,
                    protocol,
                    normalisedSeparator,
                    internalSeparator,
                    lastUsedTime,
                    collectionProtocol);
        }
        /// <summary>
        /// Change the location collection using the provided collection.
        /// </summary>
        /// <param name="locations"></param>
        /// <exception cref="ArgumentNullException"><paramref name="locations"/> is null.</exception>
        protected void ReplaceLocations(IEnumerable<T> locations)
        {
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            lock (this.locations)
            {
                this.locations.Clear();
                this.locations.AddRange(locations);
            }
        }
        #endregion

        #region Private Methods
        private static void SquashLocations(IEnumerable<T> locations)
        {
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            foreach (T location in locations)
            {
                location.Squash();
            }
        }

        /// <summary>
        /// Build a collection of a known type from the database.
        /// </summary>
        /// <param name="filing">Is available for filing locations.</param>
        /// <returns>Collection of dictionaries that define stores in the database.</returns>
        private static List<Dictionary<string, object>> BuildStores(bool filing)
        {
            using (Stores stores = new Stores())
            {
                // Only stores of type "msg" are read. The filing flag is passed on to the database
                // query.
                return stores.BuildActiveStores("msg", filing);
            }
        }

        private void PruneCollectionPaths()
        {
            lock (collectionPaths)
            {
                // The used paths come from the location list, so this pruning must run after the
                // list has been rebuilt.
                IEnumerable<string> usedPaths = AllLocations.Select(location => location.CollectionPath).Distinct();
                IEnumerable<string> unusedPaths = collectionPaths.Keys.Except(usedPaths);
                foreach (string unusedPath in unusedPaths.ToList())
                {
                    collectionPaths.Remove(unusedPath);
                }
            }
        }
        private string RetrieveCollectionPath(string collection)
        {
            // Whitespace-only names are rejected too. The exception escapes out of GatherLocations
            // while BuildLocations is enumerating it.
            if (string.IsNullOrWhiteSpace(collection))
            {
                throw new ArgumentNullException(nameof(collection));
            }

            string path;

            lock (collectionPaths)
            {
                // Equal collection names share one string instance. PruneCollectionPaths drops the
                // names that no location still uses.
                if (!collectionPaths.TryGetValue(collection, out path))
                {
                    path = collection;
                    collectionPaths.Add(collection, path);
                }
            }

            return path;
        }

        private void Add(T location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            // Add puts the location into the guid index before the list, and Remove takes it out
            // of the list before the index. This ordering keeps a listed location always findable
            // by guid.
            AddInternal(location);
            lock (locations)
            {
                locations.Add(location);
            }
        }
        private void Remove(T location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            lock (locations)
            {
                locations.Remove(location);
            }
            RemoveInternal(location);
        }
        private void RemoveInternal(T location)
        {
            lock (guidCache)
            {
                guidCache.Remove(location.Guid);
            }
            RemoveUpdateHandler(location);
            OnLocationRemoved(location);
        }
        private void Update(T location)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            bool locationCached;
            T cachedLocation;
            lock (guidCache)
            {
                locationCached =
                    guidCache.TryGetValue(location.Guid, out cachedLocation);
            }

            // An update for a guid that is not cached is ignored. It does not add the location.
            if (locationCached)
            {
                cachedLocation.UpdateFrom(location);
            }
        }

        private void ResetInternalCache()
        {
            ResetSearchableDirectories();
            ResetDirectoryCache();
            lock (lastLock)
            {
                lastDirectory = null;
                lastProtocol = null;
                lastFilingLocation = null;
            }
        }
        private void ResetDirectoryCache()
        {
            lock (directoryCache)
            {
                directoryCache.Clear();
                // Every configured protocol gets an empty directory map, so a protocol is reported
                // as unknown only if it is missing from folderSeparators.
                foreach (string protocol in folderSeparators.Keys)
                {
                    ConcurrentDictionary<string, T>
                        directories = new ConcurrentDictionary<string, T>(StringComparer.OrdinalIgnoreCase);
                    directoryCache.Add(protocol, directories);
                }
            }
        }
        private void ResetSearchableDirectories()
        {
            lock (directorySearchable)
            {
                ClearSearchableDirectories();
                AddSearchableDirectories();
            }
        }
        private void ClearSearchableDirectories()
        {
            lock (directorySearchable)
            {
                directorySearchable.Clear();
            }
        }
        private void AddSearchableDirectories()
        {
            lock (directorySearchable)
            {
                // The longest normalised path comes first, so the prefix search in
                // TryGetFilingLocation picks the deepest match.
                directorySearchable.AddRange(AllLocations.OrderByDescending(location => location.NormalisedPath.Length));
            }
        }

        private void Location_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is cast to T. This holds because the handler is attached only through
            // AttachUpdateHandler with T instances.
            OnLocationUpdated((T)sender);
        }

        private void RelayAnnouncement(object sender, ReportEventArgs e)
        {
            // forward report event to any listeners.
            Announce?.Invoke(sender, e);
        }
        #endregion
    }
}
