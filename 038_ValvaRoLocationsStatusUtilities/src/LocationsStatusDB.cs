/*
 * Keeps a SQLite locations-status database in step with a separate stores database, and reads and
 * writes the status of each location. Both database files sit in one directory chosen at
 * construction. The stores file is opened read-only. The locations file is created when missing,
 * refreshed from the stores rows each time StatusTable is read, and updated by SaveTable.
 * SaveTable merges Location items into a freshly fetched table and writes the changes back in a
 * transaction. The object also remembers the last seen collection ids and a sync time, so callers
 * can poll IsCollectionAdded, IsCollectionRemoved and IsLocationsUpdated for changes.
 */
namespace ValvaRo.LocationsStatus.Utilities
{
    using global::Common.Locations;
    using global::Common.Registry;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Change-tracking state (loadedCollectionIds, lastSyncTime) belongs to each instance, but both
    /// lock objects are static, so saves are serialized across all instances in the process.
    /// </summary>
    public class LocationsStatusDB
    {
        #region Private Fields
        /// <summary>
        /// Guards the transaction in the static SaveTable overload. It is static, so that write is
        /// serialized for every caller, including callers outside the instance SaveTable.
        /// </summary>
        private static object onSaveLockObj = new object();
        /// <summary>
        /// Guards the whole fetch, merge and write sequence of the instance SaveTable. One save
        /// therefore reads the table only after the previous save has written its changes.
        /// </summary>
        private static object saveTableLockObj = new object();
        private string storesDatabaseFilePath = string.Empty;
        private string storesDatabaseName = "mmStores.db";
        private string locationsReadOnlyConnectionString = string.Empty;
        private string storesReadOnlyConnectionString = string.Empty;
        /// <summary>
        /// Set to the UTC time of construction and moved forward only by IsLocationsUpdated when a
        /// newer Collections stamp is found.
        /// </summary>
        private DateTime lastSyncTime;
        private string locationsDatabaseName = "LocationsStatus.db";
        /// <summary>
        /// Read-write connection string. It is the only one of the three used to create, fill or
        /// update the locations file.
        /// </summary>
        public string locationsConnectionString = string.Empty;
        private string locationsDatabaseFilePath = string.Empty;
        /// <summary>
        /// Collection ids seen at the last check. It is replaced wholesale by the incoming list
        /// whenever an addition or removal is detected.
        /// </summary>
        private IEnumerable<int> loadedCollectionIds = new List<int>();
        #endregion

        #region Constructors
        /// <summary>
        /// Resolves both file paths and the three connection strings, then reads the stores
        /// database at once. Any error from that read comes out of the constructor.
        /// </summary>
        public LocationsStatusDB()
        {
            string databaseDirectory = string.Empty;
            // A non-empty redirected root directory takes precedence; otherwise the per-user local
            // data directory is used.
            string configDatabaseDirectory = UserSettings.Redirected_RootDirectory;
            if (!string.IsNullOrEmpty(configDatabaseDirectory))
            {
                databaseDirectory = configDatabaseDirectory;
            }
            else
            {
                databaseDirectory = Locator.UserLocalPellenexValvaRoDataDirectory;
            }

            this.locationsDatabaseFilePath = Path.Combine(databaseDirectory, this.locationsDatabaseName);
            this.storesDatabaseFilePath = Path.Combine(databaseDirectory, this.storesDatabaseName);

            // Example: with directory D:\root this yields "Data
            // Source=D:\root\LocationsStatus.db". The two read-only strings add ";Read Only=True".
            this.locationsConnectionString = string.Format(CultureInfo.InvariantCulture, "Data Source={0}", this.locationsDatabaseFilePath);
            this.locationsReadOnlyConnectionString = string.Format(CultureInfo.InvariantCulture, "Data Source={0};Read Only=True", this.locationsDatabaseFilePath);
            this.storesReadOnlyConnectionString = string.Format(CultureInfo.InvariantCulture, "Data Source={0};Read Only=True", this.storesDatabaseFilePath);
            // Only Collections stamps later than this moment make IsLocationsUpdated report a
            // change.
            this.lastSyncTime = DateTime.UtcNow;

            // Seeds the baseline that IsCollectionAdded and IsCollectionRemoved compare against.
            this.loadedCollectionIds = this.FetchLoadedCollectionIds();
        }
        #endregion

        #region Public Properties
        public DateTime LastSyncTime
        {
            get
            {
                return this.lastSyncTime;
            }
            set
            {
                this.lastSyncTime = value;
            }
        }

        /// <summary>
        /// Every read creates the locations file if needed and re-syncs it with the stores database
        /// before returning a new DataTable. Reading the property therefore writes to disk, and
        /// each call returns a separate copy.
        /// </summary>
        public DataTable StatusTable
        {
            get
            {
                this.SetUpLocationsDatabase();
                return this.FetchLocationsStatusTable();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Items are matched to rows by LocationPath. Items with no matching row are ignored, and
        /// rows with no matching item are left unchanged.
        /// </summary>
        public void SaveTable(IEnumerable<Location> items)
        {
            lock (saveTableLockObj)
            {
                LocationStatusLogger.Instance.Log("Saving to locations status database", string.Empty);
                // The table is fetched again inside the lock, so the merge works on the current
                // file contents rather than an older copy held by the caller.
                var LocationsDataTable = this.FetchLocationsStatusTable();
                LocationUtility.LocationItemsToDataTable(LocationsDataTable, items);
                using (SQLiteConnection databaseConnection = new SQLiteConnection(this.locationsConnectionString))
                {
                    databaseConnection.Open();
                    try
                    {
                        // Calls the static overload, which takes its own lock and runs its own
                        // transaction on this open connection.
                        SaveTable(databaseConnection, LocationsDataTable);
                    }
                    catch (SQLiteException sqlException)
                    {
                        LocationStatusLogger.Instance.Log("Issue while updating Locations status database.", sqlException, Pellenex.Diagnostics.ReportLevelType.Error);
                        // A Busy error is logged and swallowed, so that save is dropped without
                        // the caller seeing an error. Any other SQLite error is rethrown after
                        // logging.
                        if (sqlException.ResultCode != SQLiteErrorCode.Busy)
                        {
                            throw;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns the ids of collections that are neither unloaded nor hidden; both flags are
        /// compared with the text '0'.
        /// </summary>
        public IEnumerable<int> FetchLoadedCollectionIds()
        {
            DataTable storesTable = new DataTable();
            List<int> collectionIds = new List<int>();
            LocationStatusLogger.Instance.Log("Fetching id's of loaded collections", string.Empty);
            using (SQLiteConnection databaseConnection = new SQLiteConnection(this.storesReadOnlyConnectionString))
            {
                databaseConnection.Open();
                using (SQLiteDataAdapter columnNameAdapter = new SQLiteDataAdapter("Select collectionId from Collections where unloaded = '0' AND hidden = '0'", databaseConnection))
                {
                    columnNameAdapter.Fill(storesTable);
                }

                foreach (DataRow row in storesTable.Rows)
                {
                    // Each value goes through its string form into Convert.ToInt32, so a
                    // non-numeric id throws FormatException.
                    collectionIds.Add(Convert.ToInt32(row[0].ToString(), CultureInfo.InvariantCulture));
                }
                databaseConnection.Close();
            }
            return collectionIds;
        }

        /// <summary>
        /// Set difference: returns true when any current id is missing from the remembered list.
        /// Example: remembered {1,2} and current {2,3} give {3}, so the result is true and the list
        /// becomes {2,3}. Because the list is replaced here, a following IsCollectionRemoved with
        /// {2,3} no longer sees that 1 was dropped.
        /// </summary>
        public bool IsCollectionAdded(IEnumerable<int> currentLoadedCollectionIds)
        {
            if (currentLoadedCollectionIds.Except(this.loadedCollectionIds).Any())
            {
                this.loadedCollectionIds = currentLoadedCollectionIds;
                LocationStatusLogger.Instance.Log("Loaded collection added", string.Empty);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirror of IsCollectionAdded. Example: remembered {1,2} and current {2} give {1}, so the
        /// result is true and the remembered list becomes {2}.
        /// </summary>
        public bool IsCollectionRemoved(IEnumerable<int> currentLoadedCollectionIds)
        {
            if (this.loadedCollectionIds.Except(currentLoadedCollectionIds).Any())
            {
                this.loadedCollectionIds = currentLoadedCollectionIds;
                LocationStatusLogger.Instance.Log("Location Collection removed", string.Empty);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the newest Collections stamp is later than LastSyncTime, then
        /// moves LastSyncTime to that stamp so the same change is reported once.
        /// </summary>
        public bool IsLocationsUpdated()
        {
            if (this.LastSyncTime < this.FetchLatestTimestamp())
            {
                LocationStatusLogger.Instance.Log("Locations got modified", string.Empty);
                this.LastSyncTime = this.FetchLatestTimestamp();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns storeGuid and location for every store whose collection is loaded and visible.
        /// FillLocationsTable reads these two columns by name.
        /// </summary>
        public DataTable FetchStoresTable()
        {
            DataTable storesTable = new DataTable();
            LocationStatusLogger.Instance.Log("Fetching data from stores database", string.Empty);
            using (SQLiteConnection databaseConnection = new SQLiteConnection(this.storesReadOnlyConnectionString))
            {
                databaseConnection.Open();
                using (SQLiteDataAdapter columnNameAdapter = new SQLiteDataAdapter("SELECT storeGuid, location FROM Stores where collectionId IN (Select collectionId from Collections where unloaded = '0' AND hidden = '0');", databaseConnection))
                {
                    columnNameAdapter.Fill(storesTable);
                }

                databaseConnection.Close();
            }
            return storesTable;
        }

        /// <summary>
        /// Reads the whole Locations table through the read-only connection. If that fails with
        /// CantOpen, the error is logged and a table with no columns or rows is returned, so
        /// SaveTable then has nothing to merge. Other SQLite errors are rethrown.
        /// </summary>
        public DataTable FetchLocationsStatusTable()
        {
            DataTable locationsTable = new DataTable();
            LocationStatusLogger.Instance.Log("Fetching data from locations status database", string.Empty);
            try
            {
                using (SQLiteConnection databaseConnection = new SQLiteConnection(this.locationsReadOnlyConnectionString))
                {
                    databaseConnection.Open();
                    using (SQLiteDataAdapter columnNameAdapter = new SQLiteDataAdapter("SELECT * FROM Locations", databaseConnection))
                    {
                        columnNameAdapter.Fill(locationsTable);
                    }

                    databaseConnection.Close();
                }
            }
            catch (SQLiteException sqlException)
            {
                LocationStatusLogger.Instance.Log("Fetching data from locations status database unsuccessfull.", sqlException);
                if (sqlException.ResultCode != SQLiteErrorCode.CantOpen)
                {
                    throw;
                }

            }
            return locationsTable;
        }

        /// <summary>
        /// MAX(stamp) is NULL for an empty Collections table and comes back as DBNull. That case
        /// yields DateTime.MinValue, which never exceeds LastSyncTime, so IsLocationsUpdated
        /// reports no change.
        /// </summary>
        public DateTime FetchLatestTimestamp()
        {
            LocationStatusLogger.Instance.Log("Fetching timestamp of latest collection ", string.Empty);
            DateTime time;
            using (var databaseConnection = new SQLiteConnection(this.storesReadOnlyConnectionString))
            {
                databaseConnection.Open();
                using (var command = new SQLiteCommand("SELECT MAX(stamp) FROM Collections;", databaseConnection))
                {
                    // The stamp is converted with the invariant culture, so its stored text is
                    // parsed the same way on every machine.
                    if (command.ExecuteScalar() != DBNull.Value)
                    {
                        time = Convert.ToDateTime(command.ExecuteScalar(), CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        time = DateTime.MinValue;
                        LocationStatusLogger.Instance.Log("Collections lastest datetime stamp set to DateTime.MinValue", string.Empty);
                    }
                }
                databaseConnection.Close();
            }
            return time;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Writes every added, modified or deleted row of dataTable in one transaction. The caller
        /// must pass an open connection and remains its owner. A DBConcurrencyException is logged
        /// as a warning and rolled back without being rethrown. Any other exception is rolled back
        /// and rethrown.
        /// </summary>
        public static void SaveTable(SQLiteConnection databaseConnection, DataTable dataTable)
        {
            lock (onSaveLockObj)
            {
                using (var transaction = databaseConnection.BeginTransaction())
                using (var adapter = BuildDataAdapter(databaseConnection, "Locations"))
                {
                    // With this setting each row is marked unchanged once it is written, so
                    // passing the same table again writes nothing more for that row.
                    adapter.AcceptChangesDuringUpdate = true;
                    try
                    {
                        // The adapter picks only rows whose RowState is not Unchanged. Rows that
                        // the merge assigned to are written back by LocationGUID, using the update
                        // command generated by the builder.
                        adapter.Update(dataTable);
                        transaction.Commit();
                        LocationStatusLogger.Instance.Log("Locations status database updated with status", string.Empty);
                    }
                    catch (DBConcurrencyException eConcurrency)
                    {
                        LocationStatusLogger.Instance.Log("DBConcurrencyException exception occurred while updating Locations status database", eConcurrency, Pellenex.Diagnostics.ReportLevelType.Warning);
                        transaction.Rollback();

                    }
                    catch (Exception e)
                    {
                        LocationStatusLogger.Instance.Log("Unknown exception occurred while updating Locations status database", e, Pellenex.Diagnostics.ReportLevelType.Error);
                        transaction.Rollback();
                        throw;
                    }
                }

            }
        }

        /// <summary>
        /// This function will update the row in the DataTable without using stored procedures and datareader.
        /// </summary>
        /// <param name="databaseConnection">The connection to the database.</param>
        /// <param name="tableName">Name of the table we need to work with.</param>
        /// <returns>An SQLiteDataAdapter instance that contains the columns of the original DataTable.</returns>
        private static SQLiteDataAdapter BuildDataAdapter(SQLiteConnection databaseConnection, string tableName)
        {
            databaseConnection.CreateCommand().CommandText = string.Format(CultureInfo.InvariantCulture, "SELECT * From {0}", tableName);

            // create the SQLiteDataAdapter object which will allow us to update the table 
            // without using a data reader and not have to do a sql insert, and delete
            SQLiteDataAdapter tableAdapter = new SQLiteDataAdapter
            {
                MissingSchemaAction = MissingSchemaAction.AddWithKey,
                SelectCommand = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "SELECT * From {0}", tableName), databaseConnection)
            };
            // The builder attaches itself to the adapter's events and generates insert, update and
            // delete commands from the SELECT. It needs the LocationGUID primary key, which
            // AddWithKey brings into the schema. No reference to the builder is kept.
            new SQLiteCommandBuilder(tableAdapter);

            return tableAdapter;
        }

        /// <summary>
        /// This will set up Locations database if not exist and loaded it.
        /// </summary>
        private void SetUpLocationsDatabase()
        {
            // The file is created only if missing, but the fill runs on every call, so stores
            // added or removed since the last call are reflected each time.
            if (!File.Exists(this.locationsDatabaseFilePath))
            {
                LocationStatusLogger.Instance.Log("Setting up locations status database", string.Empty);
                this.CreateLocationsDatabase();
            }
            LocationStatusLogger.Instance.Log("Loading locations status database", string.Empty);
            this.FillLocationsTable();
        }

        /// <summary>
        /// It creates the Locations database.
        /// </summary>
        private void CreateLocationsDatabase()
        {
            // Opening the read-write connection creates an empty file if none exists. IF NOT
            // EXISTS makes each CREATE TABLE a no-op when the table is already there.
            using (SQLiteConnection databaseConnection = new SQLiteConnection(this.locationsConnectionString))
            {
                databaseConnection.Open();
                using (SQLiteCommand createTableCommand = databaseConnection.CreateCommand())
                {
                    //// Table to hold settings in which we save the database version with value 1 
                    //// This has been done for upgrading the database whenever we change version in future.
                    createTableCommand.CommandText = "CREATE TABLE IF NOT EXISTS [Settings] ([Name] TEXT PRIMARY KEY NOT NULL, [Value] INTEGER NOT NULL);";
                    createTableCommand.ExecuteNonQuery();
                    // REPLACE keeps a single dbversion row even if this runs more than once.
                    createTableCommand.CommandText = "REPLACE  INTO Settings(Name, Value) values ('dbversion', '1')";
                    createTableCommand.ExecuteNonQuery();

                    //// Locations database
                    //// LocationGUID - It defines the unique store guid
                    //// LocationPath - This would store the path of particular location.
                    //// Status - This stores the status of particular location
                    //// LastScannedTime - This stores the time stamp on when we found the location to offline/unreachable.
                    createTableCommand.CommandText = "CREATE TABLE IF NOT EXISTS [Locations] ([LocationGUID] TEXT PRIMARY KEY NOT NULL, " +
                                                      "[LocationPath] TEXT NOT NULL, [Status] TEXT NOT NULL, [LastScannedTime] TIMESTAMP NULL) ;";
                    createTableCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// It fills the locations table with the Guid and paths from store table database. After this any new entries to be added and deleted store entries would be deleted from Locations also.
        /// </summary>
        private void FillLocationsTable()
        {
            // Brings Locations into step with the stores rows: it deletes locations whose store is
            // gone, then upserts every current store, all inside one transaction.
            using (SQLiteConnection databaseConnection = new SQLiteConnection(this.locationsConnectionString))
            {
                // The stores are read over their own read-only connection before the write
                // connection is opened.
                DataTable storeTable = this.FetchStoresTable();

                databaseConnection.Open();
                // The delete and all the upserts commit together. If one statement fails, the
                // transaction is not committed and none of the changes from this fill are kept.
                using (SQLiteTransaction fillTransaction = databaseConnection.BeginTransaction())
                {
                    using (SQLiteCommand cleanTableCommand = databaseConnection.CreateCommand())
                    {
                        //// purge older entries deleted from stores
                        cleanTableCommand.CommandText = string.Format(CultureInfo.InvariantCulture, "DELETE FROM Locations where LocationGUID NOT IN('{0}');", string.Join("','",
                                                        storeTable.AsEnumerable().Select(r => (r.Field<string>("storeGuid") ?? string.Empty).Replace("'", "''"))));
                        // Deletes every location whose GUID is not in the stores list. Single
                        // quotes in each GUID are doubled, and a null GUID becomes an empty
                        // string. Example: GUIDs a and b give NOT IN('a','b'). With no stores rows
                        // the clause is NOT IN(''), which removes every row with a non-empty GUID.
                        cleanTableCommand.ExecuteNonQuery();
                    }

                    foreach (DataRow row in storeTable.Rows)
                    {
                        // Upserts each store by GUID. The path always comes from the stores row.
                        // Status and LastScannedTime are read from the existing row by subqueries
                        // evaluated before the replace. A new GUID therefore gets 'Unknown' and a
                        // NULL time, and an existing GUID keeps its values.
                        using (SQLiteCommand insertOrRejectCommand = new SQLiteCommand("INSERT OR REPLACE INTO Locations(LocationGUID, LocationPath, Status, LastScannedTime) VALUES " +
                                                        "(@locationGuid, @locationPath, COALESCE((SELECT Status FROM Locations Where LocationGUID=@locationGuid), 'Unknown'), " +
                                                        "(SELECT LastScannedTime FROM Locations Where LocationGUID=@locationGuid));", databaseConnection, fillTransaction))
                        {
                            insertOrRejectCommand.Parameters.AddWithValue("@locationGuid", row["storeGuid"].ToString());
                            insertOrRejectCommand.Parameters.AddWithValue("@locationPath", row["location"].ToString());
                            insertOrRejectCommand.ExecuteNonQuery();
                        }
                    }
                    // Commit is reached only if the delete and every insert succeeded.
                    fillTransaction.Commit();
                }
            }
            LocationStatusLogger.Instance.Log("Locations database in sync with stores", string.Empty);

        }
        #endregion
    }
}
