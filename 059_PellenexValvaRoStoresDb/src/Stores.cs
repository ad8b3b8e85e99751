/*
 * Wraps one SQLite connection to the stores database file and reads and writes its Collections,
 * Stores, StoresUsage, Contacts, ContactsStoresLink and Settings tables. Constructing an instance
 * opens the connection and, for the first instance in the process that completes it, runs the
 * schema upgrade under a static lock, so later calls can assume the tables exist. Many write
 * operations come in pairs: an instance method opens a ReadCommitted transaction, calls a static
 * overload with it and commits, while the static overload accepts a caller's transaction so
 * several updates can share one commit. Collection rows keep a JSON text path whose "protocol" and
 * "name" fields are matched with LIKE substring patterns, and store listings are turned into
 * case-insensitive dictionaries by ReadStores and ReadStore. Instance methods that call
 * CheckDisposed throw ObjectDisposedException once Dispose has released the connection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Pellenex.Diagnostics;

namespace Pellenex.ValvaRo.StoresDb
{
    /// <summary>
    /// This class defines stores descriptor file "mmStores.db".
    /// Sql tables, columns details are described here.
    /// </summary>

    public class Stores : IDisposable
    {
        /// <summary>
        /// The first connection of the process creates or upgrades the schema.
        /// </summary>
        static object upgradeLock = new object();
        /// <summary>
        /// Set only after UpgradeStoresDb returns, so if an upgrade throws the flag stays false and
        /// the next constructed instance tries the upgrade again.
        /// </summary>
        static bool upgraded = false;
        /// <summary>
        /// Owned by this instance: opened in the constructor, used by every instance query and
        /// released in Dispose; static overloads instead use the connection of the transaction they
        /// are given.
        /// </summary>
        readonly SQLiteConnection sqlStoresDb = null;

        /// <summary>
        /// Shared by all instances and by the static overloads, so profiling output from every
        /// connection goes to the same logger.
        /// </summary>
        private static Logger logger = new Logger("StoresDb");

        /// <summary>
        /// Opens a new connection per instance, then makes sure the schema is current; if Open or
        /// the upgrade throws, the constructor fails and no usable object is returned.
        /// </summary>
        public Stores()
        {
            logger.Info();
            logger.Profile();

            // open data base, each connection should create it's own object
            string dataSourcePath = string.Format(CultureInfo.InvariantCulture, "Data Source={0}", DatabasePath);
            // The connection string is built from DatabasePath, which is evaluated on each
            // construction, so a changed redirect setting only affects instances created
            // afterwards.
            sqlStoresDb = new SQLiteConnection(dataSourcePath);
            sqlStoresDb.Open();

            // The lock serialises the check-and-upgrade so two threads constructing at the same
            // moment cannot both run the upgrade; the second waits, then sees upgraded as true and
            // skips it.
            lock (upgradeLock)
            {
                if (!upgraded)
                {
                    // Runs on this instance's freshly opened connection inside its own
                    // transaction, so the whole upgrade commits or rolls back as one unit.
                    UpgradeStoresDb();
                    upgraded = true;
                }
            }
        }

        /// <summary>
        /// Resolves the database file location: a non-empty redirected root from the user settings
        /// wins, for example a root of D:\Data gives D:\Data\mmStores.db; otherwise the file sits
        /// in a fixed two-level subfolder of the local application data folder.
        /// </summary>
        public static string DatabasePath
        {
            get
            {
                string rootOverride = Common.Registry.UserSettings.Redirected_RootDirectory;
                // Both null and empty count as "not redirected", so clearing the setting to an
                // empty string falls back to the default location.
                if (!String.IsNullOrEmpty(rootOverride))
                {
                    return System.IO.Path.Combine(rootOverride, "mmStores.db");
                }
                else
                {
                    return System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Pellenex", "ValvaRo", "mmStores.db");
                }
            }
        }

        /// <summary>
        /// Invalidates all the stores in this collection (used when updating or removing catalogues)
        /// </summary>
        /// <param name="collectionId"></param>
        public void InvalidateCollectionStores(int collectionId)
        {
            // Runs the static overload inside a transaction of its own and commits; an exception
            // before Commit leaves the transaction to roll back when it is disposed.
            CheckDisposed();

            using (SQLiteTransaction transaction = BeginTransaction())
            {
                InvalidateCollectionStores(transaction, collectionId);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Invalidates all the stores in this collection (used when updating or removing catalogues)
        /// </summary>
        /// <param name="collectionId"></param>
        public static void InvalidateCollectionStores(SQLiteTransaction transaction, int collectionId)
        {
            // Stores of the collection are detached rather than deleted by setting their
            // collectionID to -1; the rows keep their storeId, so StoresUsage and contact links
            // stay attached and a later UpdateLocation with the same guid reattaches them.
            logger.Profile();

            using (SQLiteCommand sqlInvalidate = transaction.Connection.CreateCommand())
            {
                sqlInvalidate.Transaction = transaction;
                // A store with collectionID -1 has no matching Collections row, so queries that
                // filter on the collection's unloaded and hidden columns, such as
                // BuildActiveStores and IsStoreActive, stop returning it.
                sqlInvalidate.CommandText = "UPDATE Stores set collectionID=-1 WHERE collectionID=@collectionID";
                sqlInvalidate.Parameters.AddWithValue("@collectionID", collectionId);
                sqlInvalidate.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the SQLite model transaction for the stores database
        /// </summary>
        /// <returns></returns>
        public SQLiteTransaction BeginTransaction()
        {
            // The caller owns the returned transaction and must dispose it; commands only join it
            // when their Transaction property is set or it is passed to their constructor.
            return this.sqlStoresDb.BeginTransaction(IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// Updates the map of mapi stores in the store database. Locations hold
        /// the store globally unique id, the UI description, and the store location.
        /// (when listed in this order)
        /// 
        /// </summary>
        /// <param name="locations">List of locations to add to the stores database</param>
        public void UpdateAutoDiscoveryLocations(int collectionId,
                                                 bool isSearchOnly,
                                                 IEnumerable<Tuple<String, String, string, bool?>> locations,
                                                 bool invalidateCollectionStores = true
        )
        {
            // Wraps the static overload in one transaction, so invalidation and all location
            // updates commit together or not at all.
            CheckDisposed();

            using (SQLiteTransaction transaction = BeginTransaction())
            {
                UpdateAutoDiscoveryLocations(transaction, collectionId, isSearchOnly, locations, invalidateCollectionStores);
                transaction.Commit();
            }
        }

        public static void UpdateAutoDiscoveryLocations(SQLiteTransaction transaction,
                                                        int collectionId,
                                                        bool isSearchOnly,
                                                        IEnumerable<Tuple<String, String, string, bool?>> locations,
                                                        bool invalidateCollectionStores
        )
        {
            // Invalidating first means any store of this collection that is missing from locations
            // stays detached at -1 after the loop, while listed ones are reattached by guid.
            if (invalidateCollectionStores)
            {
                InvalidateCollectionStores(transaction, collectionId);
            }
            // The sequence is enumerated once, inside the caller's transaction; a null sequence
            // throws after the invalidation has already run in that transaction.
            foreach (var location in locations)
            {
                UpdateAutoDiscoveryLocation(collectionId, isSearchOnly, location, transaction);
            }
        }

        /// <summary>
        /// The tuple is read in the order guid, display name, path, flag; every store written here
        /// gets the type "msg".
        /// </summary>
        public static void UpdateAutoDiscoveryLocation(int collectionId, bool isSearchOnly, Tuple<string, string, string, bool?> location, SQLiteTransaction transaction)
        {
            var locationGUID = location.Item1;
            var name = location.Item2;
            var path = location.Item3;
            var fileableSearchable = location.Item4;

            // Only an explicit true takes this branch and writes the store with fileable and
            // searchable both 0; null and false fall through to the ordinary update.
            if (fileableSearchable != null && fileableSearchable == true)
            {
                UpdateLocationFileableAndSearch(collectionId, locationGUID, name, path, "msg", false, false, transaction);
            }
            else
            {
                // Here fileable is the inverse of isSearchOnly, for example isSearchOnly true with
                // a null flag stores fileable 0; the searchable column is not touched, so a newly
                // inserted row keeps its default of 1.
                UpdateLocation(collectionId, locationGUID, name, path, "msg", !isSearchOnly, transaction);
            }
        }
        /// <summary>
        /// Gets the collection details for provided collection type, protocol and name.
        /// </summary>
        public void GetCollectionDetails(string type, string protocol, string collectionName, out int collectionId, out bool unloaded, out bool hidden)
        {
            // Requires a live connection before the defaults are set, so a disposed instance
            // throws instead of returning them.
            CheckDisposed();
            // These defaults, id -1 with unloaded and hidden both true, are what the caller gets
            // when no collection matches.
            collectionId = -1;
            unloaded = true;
            hidden = true;

            using (SQLiteCommand getCollections = sqlStoresDb.CreateCommand())
            {
                // The path column holds JSON text, and both conditions are plain substring matches
                // on that text rather than a parse of it.
                getCollections.CommandText = "SELECT collectionId, unloaded, hidden FROM Collections WHERE type=@type AND path LIKE @protocol AND path LIKE @collectionName";
                getCollections.Parameters.AddWithValue("@type", type);
                // For a protocol of imap the pattern becomes %"protocol":%"imap"%, that is the key
                // followed anywhere later by the quoted value; SQLite's LIKE ignores ASCII case,
                // so IMAP matches as well.
                getCollections.Parameters.AddWithValue("@protocol", @"%""protocol"":%""" + protocol + @"""%");
                getCollections.Parameters.AddWithValue("@collectionName", @"%""name"":%""" + collectionName + @"""%");

                using (SQLiteDataReader reader = getCollections.ExecuteReader())
                {
                    // When several collections match, each row overwrites the outputs, so the last
                    // row read is the one returned.
                    while (reader.Read())
                    {
                        collectionId = System.Convert.ToInt32(reader.GetValue(0));
                        unloaded = System.Convert.ToBoolean(reader.GetValue(1));
                        hidden = System.Convert.ToBoolean(reader.GetValue(2));
                    }
                }
            }
        }

        /// <summary>
        /// Gets location count for this collection.
        /// </summary>
        public int GetCollectionLocationCount(string type, string protocol, string collectionName)
        {
            CheckDisposed();

            using (SQLiteCommand getLocations = sqlStoresDb.CreateCommand())
            {
                // Only stores still joined to a matching collection are counted; stores detached
                // to collectionId -1 fail the inner join and drop out.
                getLocations.CommandText = "SELECT COUNT(*) FROM Stores s INNER JOIN Collections c ON s.collectionId = c.collectionId WHERE c.type = @type AND c.path LIKE @protocol AND c.path LIKE @collectionName";
                getLocations.Parameters.AddWithValue("@type", type);
                getLocations.Parameters.AddWithValue("@protocol", @"%""protocol"":%""" + protocol + @"""%");
                getLocations.Parameters.AddWithValue("@collectionName", @"%""name"":%""" + collectionName + @"""%");

                // COUNT(*) always returns one row, so the result is 0 rather than null when
                // nothing matches.
                int locationsCount = Convert.ToInt32(getLocations.ExecuteScalar());

                return locationsCount;
            }
        }

        /// <summary>
        /// Unloads all collections of the provided type and protocol except the listed ones.
        /// </summary>
        public void DisableExtraCollectionsForProtocol(string type, string protocol, List<int> collectionIdList)
        {
            // Marks every collection of the given type and protocol as unloaded except those whose
            // ids are listed; nothing is deleted and the hidden flag is unchanged.
            CheckDisposed();

            using (SQLiteCommand updateCollections = sqlStoresDb.CreateCommand())
            {
                // Prepare a comma separated list of collection IDs to avoid.
                string collectionIDExceptionList = "";
                foreach (int collectionID in collectionIdList)
                {
                    // The first id is written bare and each later one gets a leading comma, for
                    // example ids 3 and 7 produce "3,7" and the clause NOT IN (3,7).
                    collectionIDExceptionList += string.IsNullOrWhiteSpace(collectionIDExceptionList) ? collectionID.ToString() : "," + collectionID.ToString();
                }

                // The ids are ints, so the text placed into the statement consists only of digits,
                // minus signs and commas; type and protocol still go in as parameters.
                updateCollections.CommandText = string.Format("UPDATE [Collections] SET [unloaded] = 1 WHERE [type]=@type AND [path] LIKE @protocol AND [collectionId] NOT IN ({0})", collectionIDExceptionList);
                updateCollections.Parameters.AddWithValue("@type", type);
                updateCollections.Parameters.AddWithValue("@protocol", @"%""protocol"":%""" + protocol + @"""%");
                updateCollections.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gets the list of collection IDs for a specified protocol from the Collections model.
        /// </summary>
        public List<int> GetCollectionIDsForProtocol(string type, string protocol)
        {
            // Returns every collection id of the type whose path matches the protocol, whether or
            // not it is unloaded or hidden; an empty list means no match.
            List<int> collectionIDs = new List<int>();

            CheckDisposed();

            using (SQLiteCommand getCollections = sqlStoresDb.CreateCommand())
            {
                getCollections.CommandText = "SELECT collectionId FROM Collections WHERE type=@type and path LIKE @protocol";
                getCollections.Parameters.AddWithValue("@type", type);
                getCollections.Parameters.AddWithValue("@protocol", @"%""protocol"":%""" + protocol + @"""%");

                using (SQLiteDataReader reader = getCollections.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        collectionIDs.Add(Convert.ToInt32(reader.GetValue(0)));
                    }
                }
            }
            return collectionIDs;
        }

        /// <summary>
        /// Gets the number of collection Paths for a specified protocol from the Collections model.
        /// </summary>
        public int GetActiveCollectionCountForProtocol(string type, string protocol)
        {
            // Unlike GetCollectionIDsForProtocol, only collections with unloaded=0 are counted;
            // the hidden flag is not considered.
            int collectionCount = 0;
            CheckDisposed();

            using (SQLiteCommand getCollections = sqlStoresDb.CreateCommand())
            {
                getCollections.CommandText = "SELECT COUNT(*) FROM Collections WHERE type=@type and path LIKE @protocol AND unloaded=0";
                getCollections.Parameters.AddWithValue("@type", type);
                getCollections.Parameters.AddWithValue("@protocol", @"%""protocol"":%""" + protocol + @"""%");
                collectionCount = Convert.ToInt32(getCollections.ExecuteScalar());
            }
            return collectionCount;
        }

        /// <summary>
        /// Returns the raw path text of every collection of the type with hidden=0, regardless of
        /// the unloaded flag; for JSON-described collections that is the full JSON string, not just
        /// the name.
        /// </summary>
        public List<string> GetVisibleCollectionPaths(string type)
        {
            List<string> paths = new List<string>();
            CheckDisposed();

            using (SQLiteCommand getCollections = sqlStoresDb.CreateCommand())
            {
                getCollections.CommandText = "SELECT path FROM Collections WHERE type=@type and hidden=@hidden";
                getCollections.Parameters.AddWithValue("@type", type);
                getCollections.Parameters.AddWithValue("@hidden", 0);

                using (SQLiteDataReader reader = getCollections.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The path column is declared NOT NULL, so the string cast does not meet
                        // DBNull for rows written through this schema.
                        paths.Add((String)reader.GetValue(0));
                    }
                }
            }
            return paths;
        }

        /// <summary>
        /// Gets the list of collection path IDs for a specified protocol from the Collections model.
        /// </summary>
        public List<int> GetCollectionPathsForProtocol(string type, string protocol)
        {
            // Runs the same query as GetCollectionIDsForProtocol and returns collection ids, not
            // path text.
            List<int> collectionPaths = new List<int>();
            CheckDisposed();

            using (SQLiteCommand getCollections = sqlStoresDb.CreateCommand())
            {
                getCollections.CommandText = "SELECT collectionId FROM Collections WHERE type=@type and path LIKE @protocol";
                getCollections.Parameters.AddWithValue("@type", type);
                getCollections.Parameters.AddWithValue("@protocol", @"%""protocol"":%""" + protocol + @"""%");

                using (SQLiteDataReader reader = getCollections.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        collectionPaths.Add(Convert.ToInt32(reader.GetValue(0)));
                    }
                }
            }
            return collectionPaths;
        }

        /// <summary>
        /// Updates the unloaded state of a collection.
        /// </summary>
        public void UpdateCollection(int collectionId, bool unloaded)
        {
            // Booleans are written as 1 or 0 to match the BOOLEAN columns' '0' default; an unknown
            // collectionId updates no row and raises no error.
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                using (SQLiteCommand updateCollections = transaction.Connection.CreateCommand())
                {
                    updateCollections.Transaction = transaction;
                    updateCollections.CommandText = "UPDATE Collections set unloaded=@unloaded WHERE collectionId=@collectionId";
                    updateCollections.Parameters.AddWithValue("@collectionId", collectionId);
                    updateCollections.Parameters.AddWithValue("@unloaded", unloaded ? 1 : 0);
                    updateCollections.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Updates the path of a collection.
        /// </summary>
        public void UpdateCollection(int collectionId, string path)
        {
            // Replaces the whole path text; for JSON-described collections the new value must keep
            // the "protocol" and "name" keys for the LIKE lookups in this class to find it again.
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                using (SQLiteCommand updateCollections = transaction.Connection.CreateCommand())
                {
                    updateCollections.Transaction = transaction;
                    updateCollections.CommandText = "UPDATE Collections set path=@path WHERE collectionId=@collectionId";
                    updateCollections.Parameters.AddWithValue("@collectionId", collectionId);
                    updateCollections.Parameters.AddWithValue("@path", path);
                    updateCollections.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Inserts a collection, then finds its id by parsing path as JSON and calling
        /// GetCollectionDetails with the protocol and name it contains, so path must be a JSON
        /// object with both keys.
        /// </summary>
        public void InsertIntoCollection(String type, String path, Boolean unloaded, Boolean hidden, out int collectionId)
        {
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                using (SQLiteCommand insertCatalogue = transaction.Connection.CreateCommand())
                {
                    insertCatalogue.Transaction = transaction;
                    // Collections has no uniqueness rule beyond its autoincrement id, so calling
                    // this twice with the same values adds a second row, and GetCollectionDetails
                    // then returns whichever matching row it reads last.
                    insertCatalogue.CommandText = "INSERT OR IGNORE INTO Collections (type, path, unloaded, hidden) VALUES(@type, @path, @unloaded, @hidden)";
                    insertCatalogue.Parameters.AddWithValue("@type", type);
                    insertCatalogue.Parameters.AddWithValue("@path", path);
                    insertCatalogue.Parameters.AddWithValue("@unloaded", unloaded ? 1 : 0);
                    insertCatalogue.Parameters.AddWithValue("@hidden", hidden ? 1 : 0);
                    insertCatalogue.ExecuteNonQuery();
                }
                // The insert is committed before the JSON is parsed, so a path that is not valid
                // JSON, or lacks "protocol" or "name", throws here after the row is already
                // stored.
                transaction.Commit();
            }
            // For a path of {"protocol":"imap","name":"Work"} this yields protocol imap and name
            // Work, which become the LIKE patterns used by the lookup below.
            String protocol = JObject.Parse(path)["protocol"].ToString();
            String name = JObject.Parse(path)["name"].ToString();
            // Reassigning the by-value unloaded and hidden parameters does not reach the caller;
            // only collectionId is returned.
            GetCollectionDetails(type, protocol, name, out collectionId, out unloaded, out hidden);
        }

        public void UpdateQeepLocations(int collectionId, IEnumerable<Tuple<long, string, string>> locations)
        {
            // Invalidation and every Qeep location update share one transaction and one commit.
            CheckDisposed();

            using (SQLiteTransaction transaction = BeginTransaction())
            {
                UpdateQeepLocations(transaction, collectionId, locations);
                transaction.Commit();
            }
        }

        public static void UpdateQeepLocations(SQLiteTransaction transaction, int collectionId, IEnumerable<Tuple<long, string, string>> locations)
        {
            // Invalidates unconditionally, so any Qeep store of this collection not present in
            // locations stays detached afterwards.
            InvalidateCollectionStores(transaction, collectionId);
            foreach (var location in locations)
            {
                UpdateQeepLocation(collectionId, location, transaction);
            }
        }

        /// <summary>
        /// Builds a deterministic store guid from the numeric Item1, so the same Qeep item always
        /// maps to the same Stores row; Item2 is the path and Item3 the display name.
        /// </summary>
        public static void UpdateQeepLocation(int collectionId, Tuple<long, string, string> location, SQLiteTransaction transaction)
        {
            const int type = 0;
            // Type 0 fills the fourth group with four hex zeros and Item1 is written as lowercase
            // hex padded to twelve digits, for example 255 gives
            // ed510000-0000-1111-0000-0000000000ff; values above twelve hex digits simply lengthen
            // the last group.
            string guid = String.Format("ed510000-0000-1111-{0:x4}-{1:x12}", type, location.Item1);
            String path = location.Item2;
            String name = location.Item3;
            // Qeep stores are always written as fileable with type "msg".
            UpdateLocation(collectionId, guid, name, path, "msg", true, transaction);
        }

        public void UpdateSharePointLocations(int collectionId, IEnumerable<Tuple<String, String, string>> locations)
        {
            CheckDisposed();

            using (SQLiteTransaction transaction = BeginTransaction())
            {
                // Runs invalidation and all updates in a single transaction that commits together.
                UpdateSharePointLocations(transaction, collectionId, locations);
                transaction.Commit();
            }
        }

        public static void UpdateSharePointLocations(SQLiteTransaction transaction, int collectionId, IEnumerable<Tuple<String, String, string>> locations)
        {
            // As with the other collection kinds, locations not included in this call remain
            // detached at -1.
            InvalidateCollectionStores(transaction, collectionId);
            foreach (var location in locations)
            {
                UpdateharePointLocation(collectionId, location, transaction);
            }
        }

        /// <summary>
        /// The tuple is read as guid, site name and folder URL; the site name becomes the
        /// description and the URL the location.
        /// </summary>
        public static void UpdateharePointLocation(int collectionId, Tuple<String, String, string> location, SQLiteTransaction transaction)
        {
            var locationGUID = location.Item1;
            var siteName = location.Item2;
            var folderSiteURL = location.Item3;
            // These stores are always fileable and typed "msg"; searchable is left to its column
            // default on insert.
            UpdateLocation(collectionId, locationGUID, siteName, folderSiteURL, "msg", true, transaction);
        }

        /// <summary>
        /// Returns the location text for a store guid, or null when no store has that guid because
        /// ExecuteScalar yields null and the string cast keeps it.
        /// </summary>
        public string GetStorePath(string storeGuid)
        {
            // Null, empty and whitespace-only guids are all rejected before the connection is
            // touched.
            if (string.IsNullOrWhiteSpace(storeGuid))
                throw new ArgumentNullException("storeGuid");

            CheckDisposed();

            using (SQLiteCommand command = sqlStoresDb.CreateCommand())
            {
                command.CommandText = "SELECT location FROM Stores WHERE storeGuid=@storeGuid";
                command.Parameters.AddWithValue("@storeGuid", storeGuid);
                return (string)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Recognises guids produced by UpdateQeepLocation through their fixed prefix, ignoring
        /// case; the argument must not be null, since StartsWith is called on it.
        /// </summary>
        public static bool IsQeepGuid(string storeGuid)
        {
            // ed510000-0000-1111-{0:x4}-{1:x12}
            return storeGuid.StartsWith("ed510000-0000-1111", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Returns null when the guid is unknown; unlike GetStorePath it does not validate the
        /// argument first.
        /// </summary>
        public string GetStoreDescription(string storeGuid)
        {
            CheckDisposed();

            using (SQLiteCommand command = sqlStoresDb.CreateCommand())
            {
                command.CommandText = "SELECT description FROM Stores WHERE storeGuid=@storeGuid";
                command.Parameters.AddWithValue("@storeGuid", storeGuid);
                return (string)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Matches the location text exactly; if several stores share one location, ExecuteScalar
        /// returns the guid of the first row SQLite produces.
        /// </summary>
        public string GetStoreGuidByLocation(string location)
        {
            if (string.IsNullOrWhiteSpace(location))
                throw new ArgumentNullException("location");

            CheckDisposed();

            string ret = null;
            using (SQLiteCommand command = sqlStoresDb.CreateCommand())
            {
                command.CommandText = "SELECT storeGuid FROM Stores WHERE location=@location";
                command.Parameters.AddWithValue("@location", location);
                ret = (string)command.ExecuteScalar();
            }
            return ret;
        }

        /// <summary>
        /// Return a list of store guids from the last used stores filtered to those that are also referenced
        /// in the incoming list of location stores
        /// </summary>
        /// <param name="locationGuids">list of guids to provide an intersection with the most recently used list</param>
        /// <returns>The list of primary guids in order of the most recently used list</returns>
        public List<string> GetLastUsedStoreGuids(List<string> locationGuids)
        {
            // Stores without a StoresUsage row are left out by the inner join, so never-used
            // stores cannot appear in the result.
            CheckDisposed();

            var storeList = new List<string>();
            using (SQLiteCommand command = sqlStoresDb.CreateCommand())
            {
                // Rows come back newest first, and that order is what the returned list keeps.
                command.CommandText = "SELECT Stores.storeGuid FROM Stores INNER JOIN StoresUsage ON Stores.storeId = StoresUsage.storeId ORDER BY StoresUsage.lastUsed DESC";

                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        storeList.Add(reader.GetString(0));
                    }
                }
            }

            //
            // Return the intersection of the two lists
            //
            return storeList.Intersect(locationGuids).ToList();
        }

        /// <summary>
        /// Finds stores whose description contains subject anywhere, case-insensitively for ASCII,
        /// and maps each guid to its description.
        /// </summary>
        public Dictionary<string, string> GetStoreGuidsBySubject(string subject)
        {
            var storeMap = new Dictionary<string, string>();

            CheckDisposed();

            using (SQLiteCommand command = sqlStoresDb.CreateCommand())
            {
                command.CommandText = "SELECT storeGuid, description FROM Stores WHERE description LIKE @description";
                // The subject is wrapped in % on both sides; an empty subject becomes the pattern
                // %% and matches every non-null description.
                command.Parameters.AddWithValue("@description", "%" + subject + "%");
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // storeGuid is UNIQUE in the schema, so Add does not meet a duplicate key
                        // from this query.
                        storeMap.Add(reader.GetString(0), reader.GetString(1));
                    }
                }
            }

            return storeMap;
        }
        /// <summary>
        /// Runs one LIKE query per word on a single reused command and appends guids word by word;
        /// the resulting list is not de-duplicated.
        /// </summary>
        public List<string> GetStoreGuidsBySubject(string[] subjectWords)
        {
            var storeGuids = new List<string>();
            CheckDisposed();

            using (SQLiteCommand command = sqlStoresDb.CreateCommand())
            {
                foreach (var subject in subjectWords)
                {
                    command.CommandText = "SELECT storeGuid FROM Stores WHERE description LIKE @description";
                    command.Parameters.AddWithValue("@description", "%" + subject + "%");
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            storeGuids.Add(reader.GetString(0));
                        }
                    }
                }
            }
            return storeGuids;
        }

        /// <summary>
        /// Returns the Store collection type
        /// </summary>
        /// <param name="storeGuid"></param>
        /// <returns></returns>
        public string GetStoreCollectionType(string storeGuid)
        {
            // Uses an implicit inner join, so the result is null both for an unknown guid and for
            // a store detached to collectionId -1.
            CheckDisposed();

            string ret = null;
            using (SQLiteCommand command = sqlStoresDb.CreateCommand())
            {
                command.CommandText = "SELECT Collections.Type from Stores, Collections where stores.storeGuid=@storeGuid AND stores.collectionId=collections.collectionId;";
                command.Parameters.AddWithValue("@storeGuid", storeGuid);
                ret = (string)command.ExecuteScalar();
            }
            return ret;
        }

        /// <summary>
        /// Returns the Store collection file path
        /// </summary>
        /// <param name="storeGuid"></param>
        /// <returns></returns>
        public string GetStoreCollection(string storeGuid)
        {
            // Returns the collection's display name: the "name" field when the path text is a JSON
            // object, otherwise the raw path; String.Empty when no row is found or any exception
            // is swallowed.
            CheckDisposed();

            string retVal = String.Empty;
            try
            {
                using (SQLiteCommand command = sqlStoresDb.CreateCommand())
                {
                    command.CommandText = "SELECT Collections.Path from Stores, Collections where stores.storeGuid=@storeGuid AND stores.collectionId=collections.collectionId;";
                    command.Parameters.AddWithValue("@storeGuid", storeGuid);

                    if (command.ExecuteScalar() != null)
                    {
                        retVal = (string)command.ExecuteScalar();
                        string localStr = retVal.Trim();
                        // The JSON test is only a check for braces at both ends of the trimmed
                        // text; when parsing or reading "name" fails, the untrimmed raw path is
                        // returned instead.
                        if (localStr.StartsWith("{") && localStr.EndsWith("}")) //For Json
                        {
                            try
                            {
                                // For {"protocol":"imap","name":"Work"} this returns Work, while a
                                // path such as C:\Mail comes back unchanged.
                                return JToken.Parse(localStr)["name"].ToString();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return retVal;
        }


        /// <summary>
        /// Returns the protocol of the Store's Json collection path
        /// </summary>
        /// <param name="storeGuid"></param>
        /// <returns></returns>
        public string GetStoreJsonCollectionProtocol(string storeGuid)
        {
            // Returns the "protocol" field of the store's JSON collection path, or an empty string
            // when the store or collection is missing or the path is not JSON with that key, since
            // every exception is caught.
            CheckDisposed();

            try
            {
                using (SQLiteCommand command = sqlStoresDb.CreateCommand())
                {
                    command.CommandText = "SELECT Collections.Path from Stores, Collections where stores.storeGuid=@storeGuid AND stores.collectionId=collections.collectionId;";
                    command.Parameters.AddWithValue("@storeGuid", storeGuid);

                    if (command.ExecuteScalar() != null)
                    {
                        // A missing "protocol" key makes the indexer return null and the ToString
                        // call throw, which the surrounding catch turns into the empty-string
                        // result.
                        return JToken.Parse(((string)command.ExecuteScalar()).Trim())["protocol"].ToString();
                    }
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// A store is active only when it joins to a collection that is neither unloaded nor
        /// hidden; the WHERE on col columns rejects the null row a LEFT JOIN gives for a detached
        /// store.
        /// </summary>
        public bool IsStoreActive(string storeGuid)
        {
            CheckDisposed();

            var retVal = false;
            using (SQLiteCommand command = sqlStoresDb.CreateCommand())
            {
                command.CommandText = "SELECT s.storeGuid FROM Stores as s LEFT JOIN Collections as col ON s.collectionId = col.collectionId WHERE storeGuid=@storeGuid AND col.unloaded=0 AND col.hidden=0";
                command.Parameters.AddWithValue("@storeGuid", storeGuid);
                if (command.ExecuteScalar() != null)
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Retrieves most recently used location store rows.
        /// </summary>
        /// <param name="type">type to be considered</param>
        /// <param name="filing">only fileable stores when true</param>
        /// <returns>List of dictionary rows of stores</returns>
        public List<Dictionary<string, Object>> BuildActiveStores(string type, bool filing)
        {
            // Lists stores of active collections ordered by most recent use, then by description,
            // each turned into a dictionary by ReadStores.
            if (string.IsNullOrWhiteSpace(type))
                throw new ArgumentNullException("type");

            CheckDisposed();
            logger.Profile();

            // filing true allows fileable IN (1) only; false allows both 1 and 0, so search-only
            // stores are included too.
            var filingOptions = (filing == true) ? new bool[] { true } : new bool[] { true, false };
            // s.type is compared with LIKE, so the match ignores ASCII case and the caller's value
            // may contain wildcards; in DESC order SQLite places null lastUsed values last, so
            // stores never used follow the used ones alphabetically.
            var query = "SELECT s.storeId, s.description, s.storeGuid, s.location, su.lastUsed, col.type, col.path " +
                        "FROM Stores as s " +
                        "LEFT JOIN StoresUsage as su ON s.storeId = su.storeId " +
                        "LEFT JOIN Collections as col ON s.collectionId = col.collectionId " +
                        "WHERE col.unloaded=0 AND col.hidden=0 AND s.type LIKE :type AND s.fileable IN ( {0} ) " +
                        " ORDER BY su.lastUsed DESC, s.description ASC;";

            // Only the literal 1 or 0 values are formatted into the statement, for example "1, 0"
            // when filing is false; type is still bound as a parameter.
            query = string.Format(
                CultureInfo.InvariantCulture,
                query,
                string.Join(", ", filingOptions.Select((filingOption) => filingOption ? "1" : "0"))
            );

            using (var command = new SQLiteCommand(query, sqlStoresDb))
            {
                command.Parameters.AddWithValue(":type", type);
                return ReadStores(command);
            }
        }

        /// <summary>
        /// Method to update a specified store List Usage. Insert a new Lists Usage record for new stores and updates existing record for existing Lists Usage.
        /// </summary>
        /// <param name="storeGuid"></param>
        public void UpdateStoreUsage(string storeGuid)
        {
            // Stamps the store as used now inside a transaction of its own.
            CheckDisposed();
            logger.Profile();

            using (SQLiteTransaction transaction = BeginTransaction())
            {
                UpdateStoreUsage(transaction, storeGuid);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Method to update a specified store List Usage. Insert a new Lists Usage record for new stores and updates existing record for existing Lists Usage.
        /// </summary>
        /// <param name="storeGuid"></param>
        public static void UpdateStoreUsage(SQLiteTransaction transaction, string storeGuid)
        {
            // Both arguments are checked before anything is written; a whitespace-only guid counts
            // as missing.
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            if (string.IsNullOrWhiteSpace(storeGuid))
                throw new ArgumentNullException("storeGuid");

            var conn = transaction.Connection;

            // INSERT INTO Model (if not exists)
            using (var command = new SQLiteCommand("INSERT OR IGNORE INTO StoresUsage select storeid, DATETIME('now') from stores where storeGuid=@storeGuid", conn, transaction))
            {
                command.Parameters.AddWithValue("@storeGuid", storeGuid);
                command.ExecuteNonQuery();
            }


            // UPDATE Model (if exists)
            using (var command = new SQLiteCommand("UPDATE StoresUsage set lastused=DATETIME('now') where storeid = (select storeid from stores where storeGuid=@storeGuid)", conn, transaction))
            {
                command.Parameters.AddWithValue("@storeGuid", storeGuid);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Kept as an alias that forwards to UpdateStoreUsage in the caller's transaction.
        /// </summary>
        [Obsolete("Use UpdateStoreUsage instead, pinned and account usage was just old nomenclature. Method will be removed in future.")]
        public static void PinStore(SQLiteTransaction transaction, string storeGuid)
        {
            UpdateStoreUsage(transaction, storeGuid);
        }
        [Obsolete("Use UpdateStoreUsage instead, pinned and account usage was just old nomenclature. Method will be removed in future.")]
        public static void PinStores(SQLiteTransaction transaction, IEnumerable<string> storeGuids)
        {
            // The null check runs first; a blank guid inside the sequence throws part-way, leaving
            // the earlier updates pending in the caller's transaction.
            if (storeGuids == null)
                throw new ArgumentNullException("storeGuids");

            foreach (var storeGuid in storeGuids)
                PinStore(transaction, storeGuid);
        }
        [Obsolete("Use UpdateStoreUsage instead, pinned and account usage was just old nomenclature. Method will be removed in future.")]
        public void PinStores(IEnumerable<string> storeGuids)
        {
            CheckDisposed();
            logger.Profile();

            // If any guid fails, Commit is never reached and disposing the transaction rolls back
            // every update made in this call.
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                PinStores(transaction, storeGuids);
                transaction.Commit();
            }
        }
        [Obsolete("Use UpdateStoreUsage instead, pinned and account usage was just old nomenclature. Method will be removed in future.")]
        public void PinStore(string storeGuid)
        {
            CheckDisposed();
            // Wraps the single guid in a one-element list so validation and transaction handling
            // are shared with PinStores.
            List<string> guidList = new List<string>(1);
            guidList.Add(storeGuid);
            this.PinStores(guidList);
        }
        /// <summary>
        /// Removes the usage row for the store, so it loses its last-used time; BuildActiveStores
        /// still lists it through its LEFT JOIN, with last_used null.
        /// </summary>
        [Obsolete("Use UpdateStoreUsage instead, pinned and account usage was just old nomenclature. Method will be removed in future.")]
        public static void UnpinStore(SQLiteTransaction transaction, string storeGuid)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            if (string.IsNullOrWhiteSpace(storeGuid))
                throw new ArgumentNullException("storeGuid");

            var conn = transaction.Connection;

            // if exists, delete model row
            using (var command = new SQLiteCommand("DELETE FROM StoresUsage where storeid = (select storeid from stores where storeGuid=@storeGuid)", conn, transaction))
            {
                command.Parameters.AddWithValue("@storeGuid", storeGuid);
                command.ExecuteNonQuery();
            }
        }
        [Obsolete("Use UpdateStoreUsage instead, pinned and account usage was just old nomenclature. Method will be removed in future.")]
        public static void UnpinStores(SQLiteTransaction transaction, IEnumerable<string> storeGuids)
        {
            if (storeGuids == null)
                throw new ArgumentNullException("storeGuids");

            // Each guid is validated and deleted in turn inside the caller's transaction.
            foreach (var storeGuid in storeGuids)
                UnpinStore(transaction, storeGuid);
        }
        [Obsolete("Use UpdateStoreUsage instead, pinned and account usage was just old nomenclature. Method will be removed in future.")]
        public void UnpinStores(IEnumerable<string> storeGuids)
        {
            CheckDisposed();
            logger.Profile();

            // All deletions commit together; a failure part-way rolls back the whole batch.
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                UnpinStores(transaction, storeGuids);
                transaction.Commit();
            }
        }
        [Obsolete("Use UpdateStoreUsage instead, pinned and account usage was just old nomenclature. Method will be removed in future.")]
        public void UnpinStore(string storeGuid)
        {
            CheckDisposed();
            // Delegates to UnpinStores with a one-element list.
            List<string> guidList = new List<string>(1);
            guidList.Add(storeGuid);
            this.UnpinStores(guidList);
        }
        /// <summary>
        /// Gets last used time for a location store in UTC time.
        /// </summary>
        /// <param name="storeGuid">single guid to look up</param>
        public DateTime? GetLocationLastUsedTime(string storeGuid)
        {
            // Returns null when the store has no usage row, or the guid is unknown; otherwise the
            // stored time marked as UTC.
            CheckDisposed();
            logger.Profile();

            using (var command = sqlStoresDb.CreateCommand())
            {
                command.CommandText = "SELECT lastused FROM StoresUsage where storeid = (select storeid from stores where storeGuid=@storeGuid)";
                command.Parameters.AddWithValue("@storeGuid", storeGuid);
                var retTime = (DateTime?)command.ExecuteScalar();
                if (retTime != null)
                {
                    // DATETIME('now') writes UTC text, so the kind is set to Utc rather than
                    // converting the value.
                    retTime = DateTime.SpecifyKind((DateTime)retTime, DateTimeKind.Utc);
                }
                return retTime;
            }
        }
        /// <summary>
        /// Creates or opens a current-user registry key and writes the integer 555 under the name
        /// "at"; the database is not touched.
        /// </summary>
        public void recordTelemetry()
        {
            CheckDisposed();
            logger.Profile();

            Microsoft.Win32.RegistryKey tmkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\ValvaRo\\IPC$\\tm\\stores");
            tmkey.SetValue("at", 555);
        }

        /// <summary>
        /// Retrieves all locations with links to email addresses.
        /// </summary>
        /// <param name="emailAddresses">list of email addresses</param>
        /// <returns>List of dictionary rows of stores</returns>
        public List<Dictionary<string, Object>> GetActiveStoresForContacts(ReadOnlyCollection<string> emailAddresses, string type)
        {
            CheckDisposed();
            logger.Profile();

            // Only the first 20 addresses of the collection are searched.
            return GetActiveStoresForContacts(emailAddresses, 20, type);
        }

        /// <summary>
        /// Updates the model to link a email address with a location store.
        /// The email address will be inserted if it does not already exist.
        /// </summary>
        /// <param name="emailAddress">email address contact</param>
        /// <param name="emailAlias">email alias for contact</param>
        /// <param name="storeGuid">single guid global unique id for location store, ed510000-0000-1111-{xxxx}-{xxxxxxxxxxxx} for Qeep</param>
        public void UpdateContactEmailStoresLink(string emailAddress, string emailAlias, string storeGuid)
        {
            // Links the contact to the store inside a transaction of its own.
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                UpdateContactEmailStoresLink(transaction, emailAddress, emailAlias, storeGuid);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Updates the model to link a email address with a location store.
        /// The email address will be inserted if it does not already exist.
        /// </summary>
        /// <param name="transaction">transaction with connection</param>
        /// <param name="emailAddress">email address contact</param>
        /// <param name="emailAlias">email alias for contact</param>
        /// <param name="storeGuid">single guid global unique id for location store, ed510000-0000-1111-{xxxx}-{xxxxxxxxxxxx} for Qeep</param>
        public static void UpdateContactEmailStoresLink(SQLiteTransaction transaction, string emailAddress, string emailAlias, string storeGuid)
        {
            // Upserts the contact, resolves the contact and store ids, then writes or refreshes
            // the link with the current UTC time.
            logger.Profile();

            SQLiteConnection conn = transaction.Connection;
            // The contact key is the alias when one is given, used unchanged; otherwise it is the
            // address lowercased, so an address in mixed case and in lower case map to the same
            // contact.
            string actualemail = string.IsNullOrEmpty(emailAlias) ? emailAddress.ToLower() : emailAlias;

            /* insert */
            using (SQLiteCommand command = conn.CreateCommand())
            {
                command.Transaction = transaction;
                // Contacts.email is UNIQUE, so an existing contact is left as it is by this insert
                // and only receives the alias in the following update.
                command.CommandText = "INSERT OR IGNORE INTO CONTACTS (email, alias) VALUES (@email, @alias)";
                command.Parameters.AddWithValue("@email", actualemail);
                command.Parameters.AddWithValue("@alias", emailAlias);
                command.ExecuteNonQuery();
            }
            using (SQLiteCommand command = conn.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "UPDATE Contacts set alias=@alias WHERE email=@email";
                command.Parameters.AddWithValue("@email", actualemail);
                command.Parameters.AddWithValue("@alias", emailAlias);
                command.ExecuteNonQuery();
            }

            /* find unique id for contact email address */
            long uniqueContactId = -1;
            using (SQLiteCommand command = conn.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "SELECT contactId FROM Contacts WHERE email=@email";
                command.Parameters.AddWithValue("@email", actualemail);
                // The id is read back inside the same transaction, so a contact inserted a moment
                // ago is visible here.
                uniqueContactId = Convert.ToInt32(command.ExecuteScalar());
            }

            /* find unique id for location store */
            long uniqueStoreId = -1;
            using (SQLiteCommand command = conn.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "SELECT storeId FROM Stores WHERE storeGuid=@storeGuid";
                command.Parameters.AddWithValue("@storeGuid", storeGuid);
                uniqueStoreId = Convert.ToInt32(command.ExecuteScalar());
            }

            /* model store location row to email address contact */
            using (SQLiteCommand command = conn.CreateCommand())
            {
                command.Transaction = transaction;
                // ContactsStoresLink has the primary key (contactId, storeId), so OR REPLACE
                // overwrites an existing link and renews its lastused, which drives the ordering
                // in GetActiveStoresForContacts.
                command.CommandText = "INSERT OR REPLACE INTO ContactsStoresLink (contactId, storeId, lastused) VALUES(@contactId, @storeId, DATETIME('now'))";
                command.Parameters.AddWithValue("@contactId", uniqueContactId);
                command.Parameters.AddWithValue("@storeId", uniqueStoreId);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the protocol section of a store location in title case, or "File" when the location has no protocol prefix: 
        /// ie. full location     "qeep:https://qeep.example/site/user/Holidays"
        /// returns protocol      "Qeep"
        /// ie. full location     "C:\Mail\Holidays"
        /// returns protocol      "File"  (colon appears after filesystem drive designator or not at all)
        /// </summary>
        /// <param name="storeGuid">the store guid to get the protocol</param>
        /// <returns>string representing the protocol from the start of the model location string</returns>
        public string StoreProtocol(string storeGuid)
        {
            // An unknown guid makes GetStorePath return null, which SplitPathLocation rejects with
            // ArgumentNullException.
            return SplitPathLocation(GetStorePath(storeGuid)).Item1;
        }

        /// <summary>
        /// Splits a location into its protocol and the remainder after the first colon; locations
        /// with no colon, or a colon at index 0 or 1 such as a drive letter, give "File" and the
        /// whole text.
        /// </summary>
        public static Tuple<string, string> SplitPathLocation(String pathLocation)
        {
            if (string.IsNullOrWhiteSpace(pathLocation))
                throw new ArgumentNullException("pathLocation");

            String locationSuffix = pathLocation;
            String protocol;
            int colonIndex = pathLocation.IndexOf(':');
            // In C:\Mail\Holidays the colon is at index 1, so the result is File and the original
            // string unchanged.
            if (colonIndex == -1 || colonIndex == 0 || colonIndex == 1)
            {
                protocol = "File";
            }
            else
            {
                // For qeep:Holidays the colon is at index 4, giving Qeep and Holidays; ToTitleCase
                // keeps a word that is entirely upper case as it is, so QEEP:x stays QEEP.
                protocol = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(pathLocation.Substring(0, colonIndex));
                locationSuffix = pathLocation.Substring(colonIndex + 1);
            }
            return new Tuple<String, String>(protocol, locationSuffix);
        }

        /// <summary>
        /// Update a setting 
        /// </summary>
        /// <param name="name">unique name of setting</param>
        /// <param name="value">value to update</param>
        public void UpdateSetting(string name, string value)
        {
            // Upserts a setting with an insert-or-ignore on the name key followed by an update; no
            // transaction is used, so each statement commits on its own.
            CheckDisposed();
            logger.Profile();


            using (SQLiteCommand command = sqlStoresDb.CreateCommand())
            {
                /* insert */
                command.CommandText = "INSERT OR IGNORE INTO Settings (name,value) VALUES(@name,@value);";
                command.Parameters.AddWithValue("@name", name);
                command.Parameters.AddWithValue("@value", value);
                command.ExecuteNonQuery();
            }
            using (SQLiteCommand command = sqlStoresDb.CreateCommand())
            {
                /* update */
                command.CommandText = "UPDATE Settings set value=@value where name = @name";
                command.Parameters.AddWithValue("@name", name);
                command.Parameters.AddWithValue("@value", value);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the raw path of the single active collection of type endesign.
        /// </summary>
        public string QeepServer()
        {
            CheckDisposed();
            logger.Profile();

            string retVal;
            using (SQLiteCommand command = sqlStoresDb.CreateCommand())
            {
                command.CommandText = "SELECT COUNT(*) FROM Collections AS col WHERE col.type='endesign' AND col.unloaded=0 AND col.hidden=0";
                int count = Convert.ToInt32(command.ExecuteScalar());

                // Exactly one such collection that is neither unloaded nor hidden must exist; zero
                // or several make it throw SystemException instead of returning a path.
                if (count == 0)
                    throw new SystemException("no Qeep server enabled");

                if (count != 1)
                    throw new SystemException("multiple Qeep servers are enabled, which is not supported");

                using (SQLiteCommand command1 = sqlStoresDb.CreateCommand())
                {
                    command1.CommandText = "SELECT Path FROM Collections AS col WHERE col.type='endesign' AND col.unloaded=0 AND col.hidden=0";
                    retVal = (string)command1.ExecuteScalar();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Removes the contacts suggestions so they don't appear in subsequent search
        /// </summary>
        /// <param name="locationGUID">Location GUID the list of suggestedContacts applies to</param>
        /// <param name="suggestedLocationContacts">An unique list of contact emails to suppress from the location</param>
        public void RemoveSuggestion(string locationGUID, ISet<string> suggestedLocationContacts)
        {
            // Deletes the links between each listed contact and the given store, so those contacts
            // stop being suggested for it; a null set throws before anything runs.
            if (suggestedLocationContacts == null)
                throw new ArgumentNullException("suggestedLocationContacts");

            CheckDisposed();
            logger.Profile();

            using (SQLiteTransaction transaction = BeginTransaction())
            {
                foreach (var contactEmail in suggestedLocationContacts)
                {
                    using (SQLiteCommand command = sqlStoresDb.CreateCommand())
                    {
                        // The email is lowercased to match how addresses are stored; the inner
                        // condition restricts deletion to links that also point at a store with
                        // this guid.
                        command.CommandText = "DELETE FROM ContactsStoresLink WHERE ContactsStoresLink.contactid IN (select contactid FROM Contacts WHERE Contacts.email=@email AND ContactsStoresLink.storeid IN (select storeid FROM Stores WHERE stores.storeguid=@guid))";
                        command.Parameters.AddWithValue("@email", contactEmail.ToLower());
                        command.Parameters.AddWithValue("@guid", locationGUID);
                        command.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
        }



        /// <summary>
        /// Turns each result row into a store dictionary and numbers the kept rows from 1 in result
        /// order.
        /// </summary>
        static List<Dictionary<string, Object>> ReadStores(DbCommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            logger.Profile();

            var results = new List<Dictionary<string, Object>>();
            using (var reader = command.ExecuteReader())
            {
                long i = 0;
                while (reader.Read())
                {
                    try
                    {
                        var store = ReadStore(reader);
                        // Sequence is useful for tracking search results
                        store["sequence"] = ++i;
                        results.Add(store);
                    }
                    catch (InvalidCastException)
                    {
                        // Ignore unexpected column types
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Reads one row whose columns must be, in order, storeId, description, storeGuid,
        /// location, lastUsed, collection type and collection path, as both callers' SELECT
        /// statements produce.
        /// </summary>
        static Dictionary<string, Object> ReadStore(DbDataReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Keys are compared ignoring case, so callers may ask for "Store_Guid" or
            // "store_guid".
            var store = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase)
            {
                { "store_id", (long)reader[0] },
                { "description", (string)reader[1] },
                { "store_guid", (string)reader[2] },
                { "path_location", (string)reader[3] }
            };

            // The as-cast turns DBNull, a store never used, into null instead of throwing.
            var lastUsed = reader[4] as DateTime?;
            if (lastUsed != null)
            {
                lastUsed = DateTime.SpecifyKind((DateTime)lastUsed, DateTimeKind.Utc);
            }
            store["last_used"] = lastUsed;

            string collectionType = (string)reader[5];
            // The stored type endesign is shown as Qeep, and all later comparisons use the renamed
            // value.
            collectionType = collectionType.Equals("endesign", StringComparison.OrdinalIgnoreCase) ? "Qeep" : collectionType;
            bool isStandard = collectionType.Equals("standard", StringComparison.OrdinalIgnoreCase);
            bool isSharePoint = collectionType.Equals("sharepointcollection", StringComparison.OrdinalIgnoreCase);
            bool isViewPoint = collectionType.Equals("viewpointcollection", StringComparison.OrdinalIgnoreCase);
            bool isAutoDiscovery = collectionType.Equals("autodiscovery", StringComparison.OrdinalIgnoreCase);

            string collectionPath = (string)reader[6];
            string collectionProtocol = null;
            // This label comes from a host substring in the location; for autodiscovery
            // collections it is overwritten below by the JSON protocol.
            if (store["path_location"].ToString().Contains("-my.sharepoint.com"))
            {
                collectionProtocol = "OneDrive";
            }
            if (isAutoDiscovery)
            {
                // Autodiscovery paths are JSON; a path that does not parse, or lacks either key,
                // throws an exception other than InvalidCastException, which ReadStores does not
                // catch.
                JToken collectionJson = JToken.Parse(collectionPath.Trim());
                collectionPath = collectionJson["name"].ToString();
                collectionProtocol = collectionJson["protocol"].ToString();
            }

            // For the four listed kinds "list" holds the collection path, or the JSON name for
            // autodiscovery; any other kind shows its type instead, for example Qeep for an
            // endesign collection.
            store["list"] = (isStandard || isSharePoint || isViewPoint || isAutoDiscovery) ? collectionPath : collectionType;
            store["collection_protocol"] = collectionProtocol;
            return store;
        }

        /// <summary>
        /// Finds active, fileable stores of the given type linked to any of the addresses, ordered
        /// by the most recent link to any of them, then by usage time, then by description.
        /// </summary>
        private List<Dictionary<string, Object>> GetActiveStoresForContacts(ReadOnlyCollection<string> emailAddresses, int limit, string type)
        {
            if (emailAddresses == null)
                throw new ArgumentNullException("emailAddresses");

            if (limit < 1)
                throw new ArgumentOutOfRangeException("limit", limit, "Address limit must be greater than zero");

            if (string.IsNullOrWhiteSpace(type))
                throw new ArgumentNullException("type");

            CheckDisposed();
            logger.Profile();

            // SQLite does not support arrays in SQL so we have to fabricate an SQL statement, with parameters for emails
            int emailCount = emailAddresses.Count;
            // An empty address list returns an empty result without running a query.
            if (emailCount == 0)
            {
                return new List<Dictionary<string,object>>();
            }
            // Only the first min(limit, count) addresses are used, for example 3 addresses with
            // limit 20 give the placeholders :address0, :address1, :address2.
            int searchSize = Math.Min(limit, emailCount);
            List<string> searchPatterns = new List<string>(searchSize);

            for (int i = 0; i < searchSize; ++i)
            {
                string arg = string.Format(CultureInfo.InvariantCulture, ":address{0}", i);
                // Format string for parameters, ie :address0
                searchPatterns.Add(arg);
            }
            // https://stackoverflow.com/a/25233136
            using (SQLiteCommand command = new SQLiteCommand(string.Format(
                CultureInfo.InvariantCulture,
                "SELECT s.storeId, s.description, s.storeGuid, s.location, su.lastUsed, col.type, col.path " +
                "FROM Stores as s " +
                "INNER JOIN (SELECT ces.storeId as storeid, Max(ces.lastused) AS largeststamp " +
                "FROM  ContactsStoresLink AS ces, Contacts AS ec " +
                "WHERE ces.contactId=ec.contactId " +
                " AND ec.email IN ( {0} ) " +
                "GROUP BY ces.storeId) as sq " +
                "ON s.storeId = sq.storeId " +
                "LEFT JOIN StoresUsage as su ON s.storeId = su.storeId " +
                "LEFT JOIN Collections as col ON s.collectionId = col.collectionId " +
                "WHERE ((col.unloaded=0 AND col.hidden=0) OR s.collectionId=NULL) AND s.type=:type AND s.fileable=1 " +
                "ORDER BY sq.largeststamp DESC, " +
                "su.lastUsed DESC, s.description ASC;",
                String.Join(", ", searchPatterns.ToArray(), 0, searchSize)
                ), this.sqlStoresDb))
            {
                command.Parameters.Add(new SQLiteParameter(":type", type));
                for (int i = 0; i < searchSize; ++i)
                {
                    // Addresses are lowercased with the invariant culture to match the lowercased
                    // stored emails; the placeholders and values are bound by the same index.
                    command.Parameters.AddWithValue(searchPatterns[i], emailAddresses[i].ToLowerInvariant());
                }
                return ReadStores(command);
            }
        }
        /// <summary>
        /// Update a set of locations with provided details
        /// </summary>
        /// <param name="collectionId">collection-id</param>
        /// <param name="locations">location details</param>
        public void UpdateLocations(int collectionId, IEnumerable<Tuple<String, String, string, String, bool>> locations)
        {
            // Invalidation and all location updates commit in one transaction.
            CheckDisposed();

            using (SQLiteTransaction transaction = BeginTransaction())
            {
                UpdateLocations(transaction, collectionId, locations);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Update a set of locations with provided details
        /// </summary>
        /// <param name="transaction">transaction</param>
        /// <param name="collectionId">collection-id</param>
        /// <param name="locations">location details</param>
        public static void UpdateLocations(SQLiteTransaction transaction, int collectionId, IEnumerable<Tuple<String, String, string, String, bool>> locations)
        {
            // Locations of this collection that are not in the list stay detached at -1
            // afterwards.
            InvalidateCollectionStores(transaction, collectionId);
            foreach (var location in locations)
            {
                UpdateLocation(collectionId, location, transaction);
            }
        }

        /// <summary>
        /// The tuple is read as guid, type, description, folder, fileable, which differs from the
        /// parameter order of the private overload it forwards to.
        /// </summary>
        public static void UpdateLocation(int collectionId, Tuple<String, String, string, String, bool> location, SQLiteTransaction transaction)
        {
            var locationGUID = location.Item1;
            var type = location.Item2;
            var description = location.Item3;
            var folder = location.Item4;
            var fileable = location.Item5;
            UpdateLocation(collectionId, locationGUID, description, folder, type, fileable, transaction);
        }

        /// <summary>
        /// Upserts a store by guid: storeGuid is UNIQUE, so the insert adds new stores and is
        /// ignored for existing ones, and the update then overwrites every field, reattaching a
        /// detached store to collectionId.
        /// </summary>
        static void UpdateLocation(int collectionId, string storeGuid, string description, string folder, String type, bool fileable, SQLiteTransaction transaction)
        {
            logger.Profile();

            SQLiteConnection conn = transaction.Connection;

            /* insert */
            using (SQLiteCommand command = conn.CreateCommand())
            {
                command.Transaction = transaction;
                // The searchable column is not written, so a new row takes its default of 1 and an
                // existing row keeps its current value.
                command.CommandText = "INSERT OR IGNORE INTO Stores (storeGuid, location, type, description, collectionId, fileable) VALUES(@storeGuid, @location, @type, @description, @collectionId, @fileable)";
                command.Parameters.AddWithValue("@storeGuid", storeGuid);
                command.Parameters.AddWithValue("@location", folder);
                command.Parameters.AddWithValue("@type", type);
                command.Parameters.AddWithValue("@description", description);
                command.Parameters.AddWithValue("@collectionId", collectionId);
                command.Parameters.AddWithValue("@fileable", fileable ? 1 : 0);
                command.ExecuteNonQuery();
            }
            using (SQLiteCommand command = conn.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "UPDATE Stores SET location=@location, type=@type, description=@description, collectionId=@collectionId, fileable=@fileable WHERE storeGuid=@storeGuid";
                command.Parameters.AddWithValue("@location", folder);
                command.Parameters.AddWithValue("@description", description);
                command.Parameters.AddWithValue("@collectionId", collectionId);
                command.Parameters.AddWithValue("@storeGuid", storeGuid);
                command.Parameters.AddWithValue("@type", type);
                command.Parameters.AddWithValue("@fileable", fileable ? 1 : 0);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same guid-keyed upsert as UpdateLocation but also writes searchable, so existing rows
        /// get both flags overwritten.
        /// </summary>
        public static void UpdateLocationFileableAndSearch(int collectionId, string storeGuid, string description, string folder, String type, bool fileable, bool searchable, SQLiteTransaction transaction)
        {
            logger.Profile();

            SQLiteConnection conn = transaction.Connection;

            /* insert */
            using (SQLiteCommand command = conn.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "INSERT OR IGNORE INTO Stores (storeGuid, location, type, description, collectionId, fileable, searchable) VALUES(@storeGuid, @location, @type, @description, @collectionId, @fileable, @searchable)";
                command.Parameters.AddWithValue("@storeGuid", storeGuid);
                command.Parameters.AddWithValue("@location", folder);
                command.Parameters.AddWithValue("@type", type);
                command.Parameters.AddWithValue("@description", description);
                command.Parameters.AddWithValue("@collectionId", collectionId);
                command.Parameters.AddWithValue("@fileable", fileable ? 1 : 0);
                command.Parameters.AddWithValue("@searchable", searchable ? 1 : 0);
                command.ExecuteNonQuery();
            }
            using (SQLiteCommand command = conn.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "UPDATE Stores SET location=@location, type=@type, description=@description, collectionId=@collectionId, fileable=@fileable, searchable=@searchable WHERE storeGuid=@storeGuid";
                command.Parameters.AddWithValue("@location", folder);
                command.Parameters.AddWithValue("@description", description);
                command.Parameters.AddWithValue("@collectionId", collectionId);
                command.Parameters.AddWithValue("@storeGuid", storeGuid);
                command.Parameters.AddWithValue("@type", type);
                command.Parameters.AddWithValue("@fileable", fileable ? 1 : 0);
                command.Parameters.AddWithValue("@searchable", searchable ? 1 : 0);
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Manage the current database version and do upgrade to latest version. Assumes schema change is always append only.
        /// All versions are logged in the Settings table.
        /// </summary>
        public void UpgradeStoresDb()
        {

            // Runs the versioned upgrade inside one transaction, so a failing step leaves the file
            // at its previous version.
            CheckDisposed();

            using (SQLiteTransaction transaction = BeginTransaction())
            {
                UpgradeStoresDb(transaction);
                transaction.Commit();
            }
        }
        /// <summary>
        /// Manage the current database version and do upgrade to latest version. assumes all schema change is always append only. All releases will be logged in the Setting table.
        /// </summary>
        public static void UpgradeStoresDb(SQLiteTransaction transaction)
        {
            // Reads the stored schema version, treating a file without a Settings table as -1,
            // then applies each step whose version is above it, so a new file runs every step and
            // ends at version 9.
            int currentDbVersion;
            bool settingsTableExists = false;

            SQLiteConnection conn = transaction.Connection;

            using (SQLiteCommand checkSettingsTableExists = new SQLiteCommand("SELECT count(*) FROM sqlite_master WHERE type='table' AND name='Settings';", conn))
            {
                checkSettingsTableExists.Transaction = transaction;
                // The count is 0 or 1, and Convert.ToBoolean maps a non-zero count to true.
                settingsTableExists = Convert.ToBoolean(checkSettingsTableExists.ExecuteScalar(), CultureInfo.InvariantCulture);
            }

            if (settingsTableExists)
            {
                using (SQLiteCommand getCurrentDbVersion = new SQLiteCommand("SELECT value FROM Settings WHERE name='dbversion'", conn))
                {
                    getCurrentDbVersion.Transaction = transaction;
                    // The value column has NONE affinity, so it may come back as the text '0' from
                    // the first insert or as the integer 7 or 9 from later updates;
                    // Convert.ToInt32 accepts both, and a missing dbversion row converts to 0.
                    currentDbVersion = Convert.ToInt32(getCurrentDbVersion.ExecuteScalar(), CultureInfo.InvariantCulture);
                }
            }
            else
            {
                currentDbVersion = -1;
            }

            // version 5 was the last schema with tables shipped in valvaro
            if (currentDbVersion < 5)
            {
                // Below version 5 the tables from older schemas are dropped, which discards all
                // collections, stores, contacts and links before they are recreated.
                CleanLegacyStoresDb(transaction);
            }
            // Always runs and is harmless when the tables exist; it must follow the cleanup so
            // dropped tables come back, and precede the later steps that need Contacts, Stores and
            // Settings.
            UpgradeStoresDbToV0(transaction);
            if (currentDbVersion < 7)
            {
                // A database at version 7 or 8 skips this step and only gets the searchable column
                // below.
                UpgradeStoresDbToV7(transaction);
            }
            if (currentDbVersion < 9)
            {
                UpgradeStoresDbToV9(transaction);
            }
        }

        private static void CleanLegacyStoresDb(SQLiteTransaction transaction)
        {

            SQLiteConnection conn = transaction.Connection;

            // Settings and StoresUsage are not in this list, so the recorded version and usage
            // rows survive the cleanup.
            using (SQLiteCommand removeCatalogues = new SQLiteCommand(@"DROP TABLE IF EXISTS Collections;
                            DROP TABLE IF EXISTS Stores;
                            DROP TABLE IF EXISTS strSettings;
                            DROP TABLE IF EXISTS iSettings;
                            DROP TABLE IF EXISTS ContactsStoresLink;
                            DROP TABLE IF EXISTS Contacts;", conn))
            {
                removeCatalogues.Transaction = transaction;
                // The command text holds several statements, all run within the upgrade
                // transaction.
                removeCatalogues.ExecuteScalar();
            }
        }

        private static void UpgradeStoresDbToV0(SQLiteTransaction transaction)
        {
            SQLiteConnection conn = transaction.Connection;

            // The keys declared here drive the upserts elsewhere: Settings.name for UpdateSetting,
            // StoresUsage.storeId for usage stamps, Stores.storeGuid for UpdateLocation,
            // Contacts.email for contacts and the (contactId, storeId) pair for links.
            using (SQLiteCommand upgradeSchema = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS [Settings] (
                            [name]              TEXT        NOT NULL PRIMARY KEY,
                            [value]             NONE        NOT NULL
                            );

                            CREATE TABLE IF NOT EXISTS [Collections] (
                            [collectionId]      INTEGER     NOT NULL PRIMARY KEY AUTOINCREMENT,
                            [type]              TEXT        NOT NULL,
                            [path]              TEXT        NOT NULL,
                            [unloaded]          BOOLEAN     DEFAULT '0' NOT NULL,
                            [hidden]            BOOLEAN     DEFAULT '0' NOT NULL,
                            [stamp]             TIMESTAMP   NULL
                            );

                            CREATE TABLE IF NOT EXISTS [StoresUsage] (
                            [storeId]           INTEGER     PRIMARY KEY NOT NULL,
                            [lastUsed]          TIMESTAMP
                            );

                            CREATE TABLE IF NOT EXISTS [AttachmentFolders] (
                            [folder]            TEXT        NOT NULL PRIMARY KEY,
                            [lastUsed]          TIMESTAMP
                            );

                            CREATE TABLE IF NOT EXISTS [Stores] (
                            [storeId]           INTEGER     PRIMARY KEY NOT NULL,
                            [storeGuid]         TEXT        UNIQUE NOT NULL,
                            [location]          TEXT        NOT NULL,
                            [description]       TEXT,
                            [collectionId]      INTEGER,
                            [fileable]          BOOLEAN     DEFAULT '1' NOT NULL,
                            [type]              TEXT        DEFAULT 'msg' NOT NULL 
                            );

                            CREATE TABLE IF NOT EXISTS [Contacts] (
                            [contactId]         INTEGER     PRIMARY KEY NOT NULL,
                            [email]             TEXT        UNIQUE NOT NULL,
                            [alias]             TEXT
                            );

                            CREATE TABLE IF NOT EXISTS [ContactsStoresLink] (
                            [contactId]         INTEGER     NOT NULL,
                            [storeId]           INTEGER     NOT NULL,
                            [lastused]          TIMESTAMP,
                            PRIMARY KEY (contactId, storeId)
                            );

                            INSERT OR IGNORE INTO Settings (name,value)
                            VALUES('dbversion','0');",conn))
            {
                upgradeSchema.Transaction = transaction;
                upgradeSchema.ExecuteScalar();
            }

        }

        /// <summary>
        /// Update the model to make sure all contact emails are lower case
        /// </summary>
        /// <param name="transaction"></param>
        private static void UpgradeStoresDbToV7(SQLiteTransaction transaction)
        {
            SQLiteConnection conn = transaction.Connection;

            // UPDATE OR IGNORE leaves an email unchanged when its lowercase form already exists on
            // another contact, since email is UNIQUE; the version is then set to 7.
            using (SQLiteCommand upgradeSchema = new SQLiteCommand(@"UPDATE OR IGNORE Contacts SET email = LOWER(email);

                            UPDATE Settings SET value = 7 WHERE name = 'dbversion';", conn))
            {
                upgradeSchema.Transaction = transaction;
                upgradeSchema.ExecuteScalar();
            }
        }
        private static void UpgradeStoresDbToV9(SQLiteTransaction transaction)
        {
            SQLiteConnection conn = transaction.Connection;

            // ALTER TABLE gives every existing store searchable = 1; the version is raised to 9 in
            // the same transaction, so the step cannot run a second time once it has committed.
            using (SQLiteCommand upgradeSchema = new SQLiteCommand(@"ALTER TABLE Stores ADD COLUMN[searchable] BOOLEAN NOT NULL DEFAULT 1;

                            UPDATE Settings SET value = 9 WHERE name = 'dbversion';", conn))
            {
                upgradeSchema.Transaction = transaction;
                upgradeSchema.ExecuteScalar();
            }
        }



        /// <summary>
        /// Called at the start of most instance methods so a disposed instance throws
        /// ObjectDisposedException instead of using a released connection.
        /// </summary>
        private void CheckDisposed()
        {
            if (disposed)
                throw new ObjectDisposedException(this.GetType().FullName);
        }

        /// <summary>
        /// Set only in Dispose(bool); guards against disposing the connection twice.
        /// </summary>
        bool disposed = false;
        /// <summary>
        /// SuppressFinalize is harmless here since the class declares no finalizer; calling Dispose
        /// more than once is allowed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only the disposing path releases the connection, and the disposed check makes repeat
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    sqlStoresDb.Dispose();
                    disposed = true;
                }
            }
        }
    }
}
