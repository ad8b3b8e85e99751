/*
 * Keeps a per-user SQLite queue of items waiting to be filed: one Items row per filing request,
 * plus side tables for mail stores, attachment requests, attachment folders and moved-item links.
 * Most operations come in pairs. A static method runs its SQL on a caller's transaction through
 * transaction.Connection. An instance wrapper checks disposal, opens a transaction on its own
 * connection, calls the static method and, for writes, commits. The first instance created in a
 * process creates or upgrades the schema under a static lock before other work, and
 * RecordFiledAction appends a CSV line for a filed item when a registry setting asks for it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Collections.ObjectModel;
using System.Text;
using CsvHelper;
using Pellenex.ValvaRo.Locations;
using Pellenex.ValvaRo.StoresDb;
using Pellenex.Diagnostics;
using Common.Statistics;
using Common.Registry;
using Microsoft.Win32;

#pragma warning disable 1591

namespace Pellenex.ValvaRo.CacheFiler
{
    /// <summary>
    /// Holds one open SQLite connection for its whole lifetime. Disposing the instance closes that
    /// connection, and from then on every instance method throws ObjectDisposedException. The
    /// static overloads do not touch this state, so they can run inside a transaction opened
    /// elsewhere.
    /// </summary>
    public class FilerDb : IDisposable
    {
        #region Fields

        /// <summary>
        /// Opened in the constructor and used by every instance method through BeginTransaction. It
        /// is released only by Dispose.
        /// </summary>
        private SQLiteConnection sqlItemsDb;
        /// <summary>
        /// Set once by Dispose(true) and checked by CheckDisposed at the start of each instance
        /// method.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Used only by the RetrieveFilingDetails overload that takes a time range and an
        /// ItemDataDb. That overload refreshes it on every call, so location names and paths are
        /// read fresh each time.
        /// </summary>
        private FilingLocationManager<FilingLocation> locationManager;

        /// <summary>
        /// Shared by all instances in the process so that only one constructor at a time can check
        /// and run the schema upgrade.
        /// </summary>
        private static object upgradeLock = new object();
        /// <summary>
        /// Process-wide flag, guarded by upgradeLock. Once it is set, later instances skip the
        /// upgrade even if they open a different database file after a redirect.
        /// </summary>
        private static bool upgraded = false;

        #endregion

        #region Constructors

        public FilerDb()
        {
            // The connection is opened before the upgrade because UpgradeItemsDb begins its
            // transaction on this connection. SQLite creates the file at DatabasePath if it does
            // not yet exist.
            sqlItemsDb = new SQLiteConnection(string.Format(CultureInfo.InvariantCulture, "Data Source={0}", DatabasePath));
            sqlItemsDb.Open();

            // Two instances built at the same time on different threads cannot both run the
            // upgrade scripts. The second one waits here and then sees upgraded already set.
            lock (upgradeLock)
            {
                if (!upgraded)
                {
                    try
                    {
                        UpgradeItemsDb();
                    }
                    finally
                    {
                        // Set in finally, so a failed upgrade is not retried by later instances in
                        // this process. The exception still leaves this constructor, and the
                        // object is not built.
                        upgraded = true;
                    }
                }
            }

            // Each protocol name maps to a backslash separator. The manager is created after the
            // upgrade and is refreshed before each use in RetrieveFilingDetails.
            this.locationManager = new FilingLocationManager<FilingLocation>(GetFolderSeparators(), true);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Fixed file name inside LocalApplicationDataDirectory. The database follows the same
        /// redirect as the default cache folder.
        /// </summary>
        public static string DatabasePath
        {
            get
            {
                return Path.Combine(LocalApplicationDataDirectory, "mmFiler.db");
            }
        }

        public static string CacheDirectory
        {
            get
            {
                // Default location when the registry holds no override value.
                string appDir = Path.Combine(LocalApplicationDataDirectory, "FilingCache");
                RegistryKey _regkey = Registry.CurrentUser.OpenSubKey(@"Software\Pellenex\ValvaRo");

                if (_regkey != null)
                {
                    // The registry value is used exactly as stored, without expanding environment
                    // variables. Any non-null value replaces the default, even an empty one.
                    object s = _regkey.GetValue("Redirected Filing Cache");
                    if (s != null)
                        appDir = s.ToString();
                }
                return appDir;
            }
        }

        private static string LocalApplicationDataDirectory
        {
            get
            {
                // A non-empty redirected root from user settings takes priority over the per-user
                // local application data folder.
                string redirectedRootDirectory = UserSettings.Redirected_RootDirectory;
                if (!string.IsNullOrEmpty(redirectedRootDirectory))
                {
                    return redirectedRootDirectory;
                }

                string appDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Pellenex",
                    "ValvaRo");

                return appDir;
            }
        }
        #endregion Public Properties

        #region Public Methods
        /*************************************************
        * SQLite
        *************************************************/
        #region Generic Methods

        public SQLiteTransaction BeginTransaction()
        {
            // Every instance wrapper opens its transaction through this method, so all of them
            // fail the same way once the object is disposed.
            CheckDisposed();
            return this.sqlItemsDb.BeginTransaction(IsolationLevel.ReadCommitted);
        }

        #endregion Generic Methods

        #region Specific Methods

        /// <summary>
        /// Pattern shared by the write wrappers below: open a transaction, call the static
        /// overload, commit. If the static call throws, the transaction is disposed without a
        /// commit, so its change is not kept.
        /// </summary>
        public void SetItemKey(string itemGuid, string key)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = this.BeginTransaction())
            {
                SetItemKey(transaction, itemGuid, key);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Static overloads take an open transaction and use its connection. A caller can therefore
        /// combine several updates into one atomic unit and commit once.
        /// </summary>
        public static void SetItemKey(SQLiteTransaction transaction, string itemGuid, string key)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                // An itemGuid with no row matches nothing, and the statement changes no data
                // without raising an error. The same holds for the other UPDATE helpers here.
                cmd.CommandText = "UPDATE Items SET key=@key WHERE itemGuid=@itemGuid";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
                cmd.Parameters.AddWithValue("@key", key);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Changes only the filename column of the matching row or rows.
        /// </summary>
        public void UpdateItemFilename(string itemGuid, string filename)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = this.BeginTransaction())
            {
                UpdateItemFilename(transaction, itemGuid, filename);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Does nothing unless the HKCU registry key exists and holds the logfiling-csvfile value,
        /// so CSV logging is opt-in per user. Database reads happen inside one read-only
        /// transaction, which is disposed without a commit.
        /// </summary>
        public void RecordFiledAction(string itemGuid)
        {
            CheckDisposed();

            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\brineLix\ValvaRo");
            // A missing registry key ends the method quietly, with no log entry and no file
            // written.
            if (regKey == null) return;

            object csvFileSetting = regKey.GetValue("logfiling-csvfile");
            // The value is read as text, so a numeric registry value is turned into its string
            // form before environment variables are expanded.
            if (csvFileSetting == null) return;

            var recordFilingCsvFile = Environment.ExpandEnvironmentVariables(csvFileSetting.ToString());

            // Environment variables are expanded first. A result without a backslash is taken as a
            // bare file name in the local application data folder, so 'filings.csv' becomes
            // ...\brineLix\ValvaRo\filings.csv. '%TEMP%\f.csv' expands to a path with a
            // backslash and is used as it stands.
            var recordFilingCsvFileAbsolutePath =
                recordFilingCsvFile.Contains("\\") ? recordFilingCsvFile :
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "brineLix",
                    "ValvaRo",
                    recordFilingCsvFile);

            // The resolved absolute path is logged at INFO level before any file is touched.
            Logger.logger.Log("Recording filed action", recordFilingCsvFileAbsolutePath, ReportLevelType.INFO);

            // This transaction is only used to read the item's filename and location guid from
            // Items.
            using (var transaction = this.BeginTransaction())
            {
                var filename = GetItemFilename(transaction, itemGuid);
                using (var itemDataDb = new ItemDataDb())
                {
                    string locationDesc;

                    // The location guid read here is turned into a readable store description by
                    // the Stores object, which is disposed right after the lookup.
                    var locationGuid = GetItemLocationGuid(transaction, itemGuid);
                    using (var stores = new Stores())
                    {
                        locationDesc = stores.GetStoreDescription(locationGuid);
                    }

                    // From, To and Subject come from the separate item-data database, not from
                    // this one.
                    var filingItemData = itemDataDb.getFilingItemData(itemGuid);
                    var recordsToLog = new List<RecordFiledActionCvsData>
                        {
                            new RecordFiledActionCvsData
                                {
                                    // Local time, not UTC, unlike the timestamps stored in Items.
                                    FilingTime = DateTime.Now,
                                    From = filingItemData.From,
                                    To = filingItemData.To,
                                    Subject = filingItemData.Subject,
                                    Location = locationDesc,
                                    Filename = GetItemFilename(transaction, itemGuid)
                                }
                        };

                    // Checked before the StreamWriter opens the file, because opening in append
                    // mode creates a missing file. After that, this check could no longer tell a
                    // new file from an existing one.
                    var createFile = !File.Exists(recordFilingCsvFileAbsolutePath);

                    // The second argument true opens the file in append mode. Each call adds to
                    // the end of the file and keeps earlier rows.
                    using (StreamWriter file = new StreamWriter(recordFilingCsvFileAbsolutePath, true))
                    {
                        using (var csvWriter = new CsvWriter(file))
                        {

                            // The header line is written only when this call created the file, so
                            // an existing log gets data rows only. For example, the first call
                            // writes a header and one row, and the second call writes just one
                            // row.
                            csvWriter.Configuration.HasHeaderRecord = createFile;

                            csvWriter.WriteRecords(recordsToLog);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Static counterpart of UpdateItemFilename above. It runs on the caller's transaction, and
        /// committing is left to the caller.
        /// </summary>
        public static void UpdateItemFilename(SQLiteTransaction transaction, string itemGuid, string filename)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "UPDATE Items SET filename=@filename WHERE itemGuid=@itemGuid";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
                cmd.Parameters.AddWithValue("@filename", filename);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Read-only wrapper. The transaction is disposed without a commit, since nothing was
        /// written.
        /// </summary>
        public string GetItemFilename(string itemGuid)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = this.BeginTransaction())
            {
                return GetItemFilename(transaction, itemGuid);
            }
        }

        /// <summary>
        /// Returns the empty string both when no row matches and when the filename column is NULL
        /// or empty. Callers cannot tell these cases apart.
        /// </summary>
        public static string GetItemFilename(SQLiteTransaction transaction, string itemGuid)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "SELECT filename FROM Items WHERE itemGuid=@itemGuid";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
                // The as cast turns DBNull from a NULL column into null, and ExecuteScalar gives
                // null when there is no row. Both then become the empty string.
                var result = cmd.ExecuteScalar() as string;

                if (String.IsNullOrEmpty(result))
                {
                    result = string.Empty;
                }

                return result;
            }
        }

        /// <summary>
        /// Looks an item up by its mail entry id instead of its guid.
        /// </summary>
        public static QuickFilingItemData GetFilingItemDataFromEntryId(SQLiteTransaction transaction, string mapiEntryId)
        {
            SQLiteConnection sqlConn = transaction.Connection;

            var quickFilingItemData = new QuickFilingItemData();

            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "SELECT itemId, itemGuid, key, locationGuid FROM Items WHERE mapiEntryId=@mapiEntryId";
                cmd.Parameters.AddWithValue("@mapiEntryId", mapiEntryId);

                using (var dr = cmd.ExecuteReader())
                {
                    // If several rows share the entry id, each row overwrites the fields, so the
                    // values of the last row read are kept. With no row, the new object keeps its
                    // default values.
                    while (dr.Read())
                    {
                        quickFilingItemData.ItemId = dr.GetInt32(0);
                        quickFilingItemData.ItemGuid = (String)dr.GetValue(1);
                        quickFilingItemData.ItemKey = dr.GetValue(2) as string;
                        quickFilingItemData.LocationGuid = (String)dr.GetValue(3);
                    }
                }
            }

            return quickFilingItemData;
        }

        /// <summary>
        /// Returns the empty string when no row matches. The locationGuid column is NOT NULL in the
        /// schema, so a matching row always holds a value.
        /// </summary>
        public static string GetItemLocationGuid(SQLiteTransaction transaction, string itemGuid)
        {
            SQLiteConnection sqlConn = transaction.Connection;

            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "SELECT locationGuid FROM Items WHERE itemGuid=@itemGuid";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
                // A direct cast, unlike the as cast in GetItemFilename. It relies on the column
                // never being NULL.
                var result = (string)cmd.ExecuteScalar();

                if (String.IsNullOrEmpty(result))
                {
                    result = string.Empty;
                }

                return result;
            }
        }

        /// <summary>
        /// Same as UpdateStatus, but the row is chosen by its numeric itemId, passed as a string.
        /// </summary>
        public void UpdateStatusWithItemId(string itemId, string status)
        {
            CheckDisposed();

            using (SQLiteTransaction transaction = this.BeginTransaction())
            {
                UpdateStatusWithItemId(transaction, itemId, status);
                transaction.Commit();
            }
        }

        /// <summary>
        /// The itemId arrives as text, for example "42". The itemId column has INTEGER affinity,
        /// and SQLite converts the text value to a number when comparing, so "42" matches row 42.
        /// </summary>
        public static void UpdateStatusWithItemId(SQLiteTransaction transaction, string itemId, string status)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                // A new status clears the error state: statusErrors goes back to 0 and lastError
                // to NULL. The timestamp is refreshed with UTC time, which moves the row into
                // RetrieveFilingDetails' time window again.
                cmd.CommandText = "UPDATE Items SET status=@status, updateTime=datetime('now'), statusErrors=0, lastError=NULL WHERE ItemId=@itemId";
                cmd.Parameters.AddWithValue("@itemId", itemId);
                cmd.Parameters.AddWithValue("@status", status);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Wrapper that sets the status of an item chosen by its guid.
        /// </summary>
        public void UpdateStatus(string itemGuid, string status)
        {
            CheckDisposed();

            using (SQLiteTransaction transaction = this.BeginTransaction())
            {
                UpdateStatus(transaction, itemGuid, status);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Every row with this guid is updated. When an item has several rows, for example one per
        /// location, all of them get the same status.
        /// </summary>
        public static void UpdateStatus(SQLiteTransaction transaction, string itemGuid, string status)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "UPDATE Items SET status=@status, updateTime=datetime('now'), statusErrors=0, lastError=NULL WHERE ItemGuid=@itemGuid";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
                cmd.Parameters.AddWithValue("@status", status);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Cancels every unfinished request for one mail item in a single statement.
        /// </summary>
        public void CancelByMapiEntryId(string entryId)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = this.BeginTransaction())
            {
                CancelByMapiEntryId(transaction, entryId);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Rows already marked 'Completed' are left as they are. Rows in any other state, including
        /// errored ones, become 'Cancelled', with counters cleared and updateTime refreshed.
        /// </summary>
        public static void CancelByMapiEntryId(SQLiteTransaction transaction, string entryId)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                // The status != 'Completed' condition keeps a finished filing from being turned
                // into a cancellation later.
                cmd.CommandText = "UPDATE Items SET status='Cancelled', updateTime=datetime('now'), statusErrors=0, lastError=NULL WHERE mapiEntryId=@mapiEntryId AND status!='Completed'";
                cmd.Parameters.AddWithValue("@mapiEntryId", entryId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Stores free text in the information column. Status and the error fields stay unchanged.
        /// </summary>
        public void UpdateInformation(string itemGuid, string information)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = this.BeginTransaction())
            {
                UpdateInformation(transaction, itemGuid, information);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Static counterpart of UpdateInformation; it runs on the caller's transaction.
        /// </summary>
        public static void UpdateInformation(SQLiteTransaction transaction, string itemGuid, string information)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "UPDATE Items SET information=@information WHERE ItemGuid=@itemGuid";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
                cmd.Parameters.AddWithValue("@information", information);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Safe to return after the transaction is disposed, because the static overload reads
        /// every row into a queue before returning.
        /// </summary>
        public IEnumerable<FilingItem> RetrieveItems(string status, bool includeErrored, bool includePending)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                return RetrieveItems(transaction, status, includeErrored, includePending);
            }
        }

        /// <summary>
        /// Returns rows with the given status, newest itemId first. The two flags decide whether
        /// rows with error counts, or with a stored error message, are left out.
        /// </summary>
        public static IEnumerable<FilingItem> RetrieveItems(SQLiteTransaction transaction, string status, bool includeErrored, bool includePending)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            var result = new Queue<FilingItem>();
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                // Example: includeErrored=false and includePending=true produce "... WHERE
                // status=@status AND statusErrors = 0 ORDER BY ItemID DESC". With both flags
                // false, a row is returned only if it has never failed and holds no message from
                // SetErrorMessage.
                cmd.CommandText = "SELECT itemId, ItemGuid, locationGuid, key, filename, information FROM Items WHERE status=@status"
                    + (includeErrored ? string.Empty : " AND statusErrors = 0")
                    + (includePending ? string.Empty : " AND lastError IS NULL")
                    + " ORDER BY ItemID DESC";
                cmd.Parameters.AddWithValue("@status", status);

                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        var record = new FilingItem();
                        record.ItemId = dr.GetValue(0).ToString();
                        record.ItemGuid = (String)dr.GetValue(1);
                        record.LocationGuid = (String)dr.GetValue(2);
                        // The key column may be NULL, and the as cast turns that into null instead
                        // of throwing.
                        record.Key = dr.GetValue(3) as string;

                        // filename and information are nullable. They are left unset on the record
                        // when NULL.
                        if (!dr.IsDBNull(4))
                            record.Filename = (String)dr.GetValue(4);

                        if (!dr.IsDBNull(5))
                            record.Information = (String)dr.GetValue(5);

                        result.Enqueue(record);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Records one failed attempt: the error count goes up by one and the message is stored.
        /// </summary>
        public void FlagError(string itemGuid, string error)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                FlagError(transaction, itemGuid, error);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Each call adds one to statusErrors. After two calls, a row shows statusErrors=2, and
        /// RetrieveFilingDetails marks it as "Error" instead of "Pending".
        /// </summary>
        public static void FlagError(SQLiteTransaction transaction, string itemGuid, string error)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                // Status is left unchanged, so the row keeps its queue state. RetrieveItems will
                // skip it unless includeErrored is true.
                cmd.CommandText = "UPDATE Items SET statusErrors=statusErrors + 1, lastError=@lastError WHERE ItemGuid=@itemGuid";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
                cmd.Parameters.AddWithValue("@lastError", error);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same as FlagError, but the row is chosen by its numeric itemId.
        /// </summary>
        public void FlagErrorWithItemId(string itemId, string error)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                FlagErrorWithItemId(transaction, itemId, error);
                transaction.Commit();
            }
        }

        /// <summary>
        /// The text itemId is compared against an INTEGER column, as in UpdateStatusWithItemId.
        /// </summary>
        public static void FlagErrorWithItemId(SQLiteTransaction transaction, string itemId, string error)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "UPDATE Items SET statusErrors=statusErrors + 1, lastError=@lastError WHERE itemId=@itemId";
                cmd.Parameters.AddWithValue("@itemId", itemId);
                cmd.Parameters.AddWithValue("@lastError", error);
                cmd.ExecuteNonQuery();
            }
            return;
        }

        /// <summary>
        /// Adds one queued filing request inside a transaction that is committed at once.
        /// </summary>
        public void InsertItem(string itemGuid, string locationGuid, string status, string entryId, string source, string afterFilingOption, ExtraOptions optionsFlags, string filingMethod)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                InsertItem(transaction, itemGuid, locationGuid, status, entryId, source, afterFilingOption, optionsFlags, filingMethod);
                transaction.Commit();
            }
        }

        /// <summary>
        /// itemId comes from the INTEGER PRIMARY KEY, and insertionTime and updateTime default to
        /// the current UTC timestamp. statusErrors starts at 0 and lastError at NULL, so a new row
        /// counts as neither errored nor pending in RetrieveItems' filters.
        /// </summary>
        public static void InsertItem(SQLiteTransaction transaction, string itemGuid, string locationGuid, string status, string entryId, string source, string afterFilingOption, ExtraOptions optionsFlags, string filingMethod)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "INSERT INTO Items (itemGuid, locationGuid, status, mapiEntryId, source, moveToAfterFiling, flags, filingMethod) VALUES(@itemGuid, @locationGuid, @status, @mapiEntryId, @source, @moveToAfterFiling, @flags, @filingMethod)";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
                cmd.Parameters.AddWithValue("@locationGuid", locationGuid);
                cmd.Parameters.AddWithValue("@status", status);
                cmd.Parameters.AddWithValue("@mapiEntryId", entryId);
                cmd.Parameters.AddWithValue("@source", source);
                cmd.Parameters.AddWithValue("@moveToAfterFiling", afterFilingOption);
                // The flags enum is stored as its integer value, and GetFlags turns it back into
                // the enum.
                cmd.Parameters.AddWithValue("@flags", (int)optionsFlags);
                cmd.Parameters.AddWithValue("@filingMethod", filingMethod);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Stores an error message without raising the error count.
        /// </summary>
        public void SetErrorMessage(string itemGuid, string error)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                SetErrorMessage(transaction, itemGuid, error);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Unlike FlagError, statusErrors is not touched. A row with a message but zero errors is
        /// shown as "Pending" by RetrieveFilingDetails and is left out by RetrieveItems when
        /// includePending is false.
        /// </summary>
        public static void SetErrorMessage(SQLiteTransaction transaction, string itemGuid, string error)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "UPDATE Items SET lastError=@lastError WHERE ItemGuid=@itemGuid";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
                cmd.Parameters.AddWithValue("@lastError", error);
                cmd.ExecuteNonQuery();
            }
            return;
        }

        /// <summary>
        /// Same as SetErrorMessage, but the row is chosen by its numeric itemId.
        /// </summary>
        public void SetErrorMessageWithItemId(string itemId, string error)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                SetErrorMessageWithItemId(transaction, itemId, error);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Sets lastError only, matching the row by itemId text compared against an INTEGER column.
        /// </summary>
        public static void SetErrorMessageWithItemId(SQLiteTransaction transaction, string itemId, string error)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "UPDATE Items SET lastError=@lastError WHERE ItemId=@itemId";
                cmd.Parameters.AddWithValue("@itemId", itemId);
                cmd.Parameters.AddWithValue("@lastError", error);
                cmd.ExecuteNonQuery();
            }
            return;
        }

        /// <summary>
        /// Read-only wrapper. The lists are filled before the transaction is disposed.
        /// </summary>
        public void RetrieveItemIdsAndStatuses(string itemGuid, List<string> statuses, List<string> itemIds)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                FilerDb.RetrieveItemIdsAndStatuses(transaction, itemGuid, statuses, itemIds);
            }
        }

        /// <summary>
        /// Appends to the caller's lists and does not clear them first. Entries at the same index
        /// belong to the same row, so statuses[i] is the status of itemIds[i].
        /// </summary>
        public static void RetrieveItemIdsAndStatuses(SQLiteTransaction transaction, string itemGuid, List<string> statuses, List<string> itemIds)
        {
            int index;
            string itemId;
            string status;

            SQLiteConnection sqlConn = transaction.Connection;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "SELECT status, itemId FROM Items where itemGuid = @itemGuid";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);

                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // The column index resets for each row. Status is read first and itemId
                        // second, matching the SELECT order.
                        index = 0;
                        status = dr.GetString(index++);
                        itemId = dr.GetInt32(index++).ToString();
                        statuses.Add(status);
                        itemIds.Add(itemId);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the instance's location manager and then reads item data through a transaction
        /// on the given ItemDataDb. The result list is complete before any transaction closes.
        /// </summary>
        public IEnumerable<FilingItem> RetrieveFilingDetails(string timerange, ItemDataDb itemDb)
        {
            CheckDisposed();
            // Reloads locations so that paths and descriptions match the current configuration.
            locationManager.Refresh();
            return this.RetrieveFilingDetails(this.locationManager, timerange, itemDb);
        }

        /// <summary>
        /// Opens the transaction for item data on the other database's connection, not on this one.
        /// </summary>
        public IEnumerable<FilingItem> RetrieveFilingDetails<T>(FilingLocationManager<T> locationManager, string timerange, ItemDataDb itemDb) where T : FilingLocation
        {
            CheckDisposed();
            // This read transaction lives only for the call. The results are already fully built
            // when it is disposed.
            using (SQLiteTransaction transaction = itemDb.BeginTransaction())
            {
                return this.RetrieveFilingDetails<T>(locationManager, timerange, transaction);
            }
        }

        /// <summary>
        /// Opens a transaction on this object's own connection for the Items query. Item data is
        /// read through the caller's other transaction.
        /// </summary>
        public IEnumerable<FilingItem> RetrieveFilingDetails<T>(FilingLocationManager<T> locationManager, string timerange, SQLiteTransaction itemTransaction) where T : FilingLocation
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = this.BeginTransaction())
            {
                return RetrieveFilingDetails(transaction, locationManager, timerange, itemTransaction);
            }
        }

        /// <summary>
        /// Builds one display record per Items row. Location details come from the manager, item
        /// data from the second transaction, and progress text from status, error count and
        /// lastError.
        /// </summary>
        public static IEnumerable<FilingItem> RetrieveFilingDetails<T>(SQLiteTransaction transaction, FilingLocationManager<T> locationManager, string timerange, SQLiteTransaction itemTransaction) where T : FilingLocation
        {
            int index;
            T location = default(T);

            SQLiteConnection sqlConn = transaction.Connection;
            var results = new List<FilingItem>();
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                // Returns every row still in progress, plus finished or cancelled rows updated
                // within the time range. timerange is a SQLite datetime modifier. With '-1 day',
                // for example, a row completed 30 hours ago is left out, but a pending row of any
                // age is included. Newest update first.
                cmd.CommandText = "SELECT status, itemId, itemGuid, key, filename, locationGuid, insertionTime, updateTime, statusErrors, lastError, filingMethod FROM Items WHERE (status!='Completed' AND status!='Cancelled') OR UpdateTime > datetime('now', @timerange) ORDER BY UpdateTime DESC";
                cmd.Parameters.AddWithValue("@timerange", timerange);

                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Any exception while reading a row drops just that row. The loop goes on
                        // with the next one, and the caller gets no error.
                        try
                        {
                            var record = new FilingItem();
                            index = 0;
                            var status = dr.GetString(index++);
                            record.Status = status;

                            record.ItemId = dr.GetInt32(index++).ToString();
                            record.ItemGuid = dr.GetString(index++);
                            // key and filename may be NULL. The index still moves on past each of
                            // them, so the later positional reads stay aligned.
                            if (!dr.IsDBNull(index))
                                record.Key = dr.GetString(index);
                            index++;

                            if (!dr.IsDBNull(index))
                                record.Filename = dr.GetString(index);
                            index++;

                            record.LocationGuid = dr.GetString(index++);
                            // If the guid is not known to the manager, the location fields stay
                            // unset and the row is still returned.
                            if (locationManager.TryGetFilingLocation(record.LocationGuid, out location))
                            {
                                record.LocationPath = ((FilingLocation)location).Path;
                                record.LocationDescription = ((FilingLocation)location).Description;
                                record.LocationProtocol = ((FilingLocation)location).Protocol;

                                record.CollectionProtocol = location.CollectionProtocol;

                            }


                            // SQLite's CURRENT_TIMESTAMP and datetime('now') store UTC with no
                            // zone marker, so the Kind is set to Utc. Without it, callers would
                            // treat the values as local time.
                            var insertionTime = dr[index++] as DateTime?;
                            if (insertionTime != null)
                                record.InsertionTime = DateTime.SpecifyKind(insertionTime.Value, DateTimeKind.Utc);

                            var updateTime = dr[index++] as DateTime?;
                            if (updateTime != null)
                                record.UpdateTime = DateTime.SpecifyKind(updateTime.Value, DateTimeKind.Utc);

                            var errors = dr.GetInt32(index++);

                            // Read by name, not by index. A NULL column gives DBNull, whose
                            // ToString is the empty string, so such a row falls through to the
                            // plain "Filed" label.
                            var fm = dr.GetValue(dr.GetOrdinal("filingMethod")).ToString();
                            record.FilingMethod = fm;
                            // Here index points at lastError. A NULL value means there is no
                            // stored message, so progress is taken from status alone.
                            if (dr.IsDBNull(index)) // no error time
                            {
                                if (status == "Completed")
                                {
                                    if (fm == "AutoFiling")
                                        record.Progress = "Filed (assisted)";
                                    else if (fm == "MobileFiling")
                                        record.Progress = "Filed (mobile)";
                                    else
                                        record.Progress = "Filed";
                                }
                                else if (status == "Cancel" || status == "Cancelled")
                                {
                                    record.Progress = "Cancelled";
                                }
                                else
                                {
                                    record.Progress = "Pending";
                                }
                            }
                            else
                            {
                                // A stored message with zero errors comes from SetErrorMessage and
                                // still counts as pending. A positive count comes from FlagError
                                // and shows as "Error". For example, statusErrors=2 with lastError
                                // "timeout" gives Progress "Error" and LastError "timeout".
                                if (errors == 0)
                                {
                                    record.LastError = dr.GetString(index++);
                                    record.Progress = "Pending";
                                }
                                else
                                {
                                    record.LastError = dr.GetString(index++);
                                    record.Progress = "Error";
                                }
                            }

                            // Item details are read through the second transaction, which belongs
                            // to the item-data database.
                            record.Data = ItemDataDb.getFilingItemData(itemTransaction, record.ItemGuid);

                            // Pending rows show their raw status in brackets, and SendQueued is
                            // replaced by "Sent". For example, SendQueued gives "Pending (Sent)"
                            // and Queued gives "Pending (Queued)". Other rows show Progress
                            // unchanged, such as "Filed (mobile)".
                            record.ProgressColumn = record.Progress.Equals("Pending")
                                                        ? string.Format(CultureInfo.InvariantCulture, 
                            "Pending ({0})", record.Status.Equals("SendQueued") ? $"Sent" : record.Status)
                                                        : record.Progress;

                            results.Add(record);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            return results;
        }

        public void RecordStoreInformation(string entryID, string storeEntryId)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                RecordStoreInformation(transaction, entryID, storeEntryId);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Links every Items row with this entry id to a MapiStores row. The store row is created
        /// the first time an entry id is seen.
        /// </summary>
        public static void RecordStoreInformation(SQLiteTransaction transaction, string entryID, string storeEntryId)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            Logger.logger.Profile();
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                // mapiStoreEntryId is UNIQUE, so a store that is already recorded is skipped. Each
                // store id is kept once and keeps its mapiStoreId.
                cmd.CommandText = "INSERT OR IGNORE INTO MapiStores (mapiStoreEntryId) VALUES(@mapiStoreEntryId)";
                cmd.Parameters.AddWithValue("@mapiStoreEntryId", storeEntryId);
                cmd.ExecuteNonQuery();
            }

            Logger.logger.Profile();
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                // The subquery finds the id for the store just ensured above. OR IGNORE means a
                // constraint conflict skips the row instead of failing the statement.
                cmd.CommandText = "UPDATE OR IGNORE Items SET mapiStoreId = (SELECT mapiStoreId FROM MapiStores WHERE mapiStoreEntryId = @mapiStoreEntryId) WHERE mapiEntryId = @mapiEntryId";
                cmd.Parameters.AddWithValue("@mapiStoreEntryId", storeEntryId);
                cmd.Parameters.AddWithValue("@mapiEntryId", entryID);
                cmd.ExecuteNonQuery();
            }
            Logger.logger.Profile();
        }

        /// <summary>
        /// Queues all attachment requests for one item atomically. Either every attachment is
        /// stored or, if any insert throws, none are.
        /// </summary>
        public void QueueAttachments(ReadOnlyCollection<AttachmentFilingInformation> attachmentsInformation, string itemGuid)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                QueueAttachments(transaction, attachmentsInformation, itemGuid);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Finds the item's numeric id once. For each attachment, it makes sure the folder text
        /// exists in AttachmentFolders and then adds a request row that points to that folder's id.
        /// </summary>
        public static void QueueAttachments(SQLiteTransaction transaction, ReadOnlyCollection<AttachmentFilingInformation> attachmentsInformation, string itemGuid)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            Logger.logger.Profile();

            int itemId;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "SELECT itemId FROM Items where itemGuid = @itemGuid";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
                // With no matching item, ExecuteScalar gives null, which Convert.ToInt32 turns
                // into 0, and 0 is then used as the itemId. With several matching rows, the first
                // row's id is used.
                itemId = Convert.ToInt32(cmd.ExecuteScalar());
            }
            Logger.logger.Profile();

            foreach (var attach in attachmentsInformation)
            {
                using (var cmd = sqlConn.CreateCommand())
                {
                    cmd.Transaction = transaction;
                    // attachmentFolder is UNIQUE, so each folder text is stored once. Later
                    // attachments filed to the same folder reuse its id.
                    cmd.CommandText = "INSERT OR IGNORE INTO AttachmentFolders (attachmentFolder) VALUES(@attachmentFolder)";
                    cmd.Parameters.AddWithValue("@attachmentFolder", attach.FilingLocation);
                    cmd.ExecuteNonQuery();
                }

                Logger.logger.Profile();
                using (var cmd = sqlConn.CreateCommand())
                {
                    cmd.Transaction = transaction;
                    // filename is not set here and stays NULL until filled in later. That is why
                    // RetrieveAttachments falls back to the attachment name.
                    cmd.CommandText = "INSERT INTO AttachmentFilingRequests (itemId, attachmentName, attachmentIndex, attachmentFolderId) VALUES(@itemId, @attachmentName, @attachmentIndex, (SELECT attachmentFolderId FROM AttachmentFolders WHERE attachmentFolder = @attachmentFolder))";
                    cmd.Parameters.AddWithValue("@itemId", itemId);
                    cmd.Parameters.AddWithValue("@attachmentName", attach.Name);
                    cmd.Parameters.AddWithValue("@attachmentIndex", attach.Index);
                    cmd.Parameters.AddWithValue("@attachmentFolder", attach.FilingLocation);
                    cmd.ExecuteNonQuery();
                }

                Logger.logger.Profile();
            }
        }

        /// <summary>
        /// Read-only wrapper. The list is complete before the transaction is disposed.
        /// </summary>
        public IEnumerable<Tuple<string, int, string>> RetrieveAttachments(string itemGuid)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                return RetrieveAttachments(transaction, itemGuid);
            }
        }

        /// <summary>
        /// Tuple order is filename (the name the attachment was queued under until one is set),
        /// attachment index, folder text. The WHERE on it.itemGuid drops
        /// rows that have no matching item.
        /// </summary>
        public static IEnumerable<Tuple<string, int, string>> RetrieveAttachments(SQLiteTransaction transaction, string itemGuid)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            var results = new List<Tuple<string, int, string>>();
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "SELECT COALESCE(ar.filename, ar.attachmentName), ar.attachmentIndex, af.attachmentFolder FROM AttachmentFilingRequests as ar LEFT JOIN AttachmentFolders as af on ar.attachmentFolderId = af.attachmentFolderId LEFT JOIN Items as it on ar.itemId = it.itemId WHERE it.itemGuid = @itemGuid";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);

                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        var filename = (String)dr.GetValue(0);
                        var attachmentIndex = dr.GetInt32(1);
                        var attachmentFolder = (String)dr.GetValue(2);
                        results.Add(new Tuple<string, int, string>(filename, attachmentIndex, attachmentFolder));
                    }
                }
            }
            return results;
        }

        public ExtraOptions GetFlags(string itemGuid)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                return GetFlags(transaction, itemGuid);
            }
        }

        /// <summary>
        /// Gives ExtraOptions.None both when there is no row and when flags is NULL. The flags
        /// column is nullable, so rows without a value read as None.
        /// </summary>
        public static ExtraOptions GetFlags(SQLiteTransaction transaction, string itemGuid)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "SELECT flags from Items WHERE itemGuid = @itemGuid";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
                var result = cmd.ExecuteScalar();

                // ExecuteScalar gives null when there is no row and DBNull.Value when the column
                // is NULL. Both cases must be checked before converting.
                if ((result != null) && (result != DBNull.Value))
                {
                    return (ExtraOptions)Convert.ToInt32(result);
                }
                return ExtraOptions.None;
            }
        }

        /// <summary>
        /// Tuple order is filename (null until one is set), attachment index, folder text,
        /// attachment name. The third item holds the folder text, not its id.
        /// </summary>
        public static IEnumerable<Tuple<string, int, string, string>> GetAttachmentsInformation(SQLiteTransaction transaction, string itemGuid)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            var results = new List<Tuple<string, int, string, string>>();
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "SELECT ar.filename, ar.attachmentIndex, af.attachmentFolder, ar.attachmentName FROM AttachmentFilingRequests as ar LEFT JOIN AttachmentFolders as af on ar.attachmentFolderId = af.attachmentFolderId LEFT JOIN Items as it on ar.itemId = it.itemId WHERE it.itemGuid = @itemGuid";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);

                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        var fileName = dr.GetValue(0) as string;
                        var attachmentIndex = dr.GetInt32(1);
                        var attachmentFolderId = (String)dr.GetValue(2);
                        var attachmentName = (String)dr.GetValue(3);
                        results.Add(new Tuple<string, int, string, string>(fileName, attachmentIndex, attachmentFolderId, attachmentName));
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Writes attachment requests in the same tuple shape that GetAttachmentsInformation reads.
        /// The filename is carried over too, so requests read for one item can be stored again
        /// under another itemGuid.
        /// </summary>
        public static void QueueAttachmentsInformation(SQLiteTransaction transaction, IEnumerable<Tuple<string, int, string, string>> attachmentsInformation, string itemGuid)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            Logger.logger.Profile();

            int itemId;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "SELECT itemId FROM Items where itemGuid = @itemGuid";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
                // Same lookup as QueueAttachments: a missing item gives 0, and duplicate guids
                // give the first row's id.
                itemId = Convert.ToInt32(cmd.ExecuteScalar());
            }
            Logger.logger.Profile();

            // Item1 is the filename, Item2 the index, Item3 the folder text and Item4 the
            // attachment name. Each folder text is made to exist before the request row looks up
            // its id.
            foreach (var attach in attachmentsInformation)
            {
                using (var cmd = sqlConn.CreateCommand())
                {
                    cmd.Transaction = transaction;
                    cmd.CommandText = "INSERT OR IGNORE INTO AttachmentFolders (attachmentFolder) VALUES(@attachmentFolder)";
                    cmd.Parameters.AddWithValue("@attachmentFolder", attach.Item3);
                    cmd.ExecuteNonQuery();
                }

                Logger.logger.Profile();
                using (var cmd = sqlConn.CreateCommand())
                {
                    cmd.Transaction = transaction;
                    // Unlike QueueAttachments, this also stores fileName, so a request that
                    // already has a filename keeps it.
                    cmd.CommandText = "INSERT INTO AttachmentFilingRequests (fileName, itemId, attachmentName, attachmentIndex, attachmentFolderId) VALUES(@fileName, @itemId, @attachmentName, @attachmentIndex, (SELECT attachmentFolderId FROM AttachmentFolders WHERE attachmentFolder = @attachmentFolder))";
                    cmd.Parameters.AddWithValue("@itemId", itemId);
                    cmd.Parameters.AddWithValue("@fileName", attach.Item1);
                    cmd.Parameters.AddWithValue("@attachmentName", attach.Item4);
                    cmd.Parameters.AddWithValue("@attachmentIndex", attach.Item2);
                    cmd.Parameters.AddWithValue("@attachmentFolder", attach.Item3);
                    cmd.ExecuteNonQuery();
                }
                Logger.logger.Profile();
            }
        }

        /// <summary>
        /// Records that itemGuid was moved from movedFromGuid. The table has no key, so repeated
        /// calls add duplicate rows.
        /// </summary>
        public static void AddMovedFromItemData(SQLiteTransaction transaction, string itemGuid, string movedFromGuid)
        {
            SQLiteConnection sqlConn = transaction.Connection;

            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "INSERT INTO MovedItemsData (itemGuid, movedFromGuid) VALUES(@itemGuid, @movedFromGuid)";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
                cmd.Parameters.AddWithValue("@movedFromGuid", movedFromGuid);
                // ExecuteScalar is used for an INSERT. It runs the statement, and no returned
                // value is read.
                cmd.ExecuteScalar();
            }
            Logger.logger.Profile();
        }

        public string GetAfterFilingOption(string itemGuid)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                return GetAfterFilingOption(transaction, itemGuid);
            }
        }

        /// <summary>
        /// Returns the moveToAfterFiling text, or the empty string when no row matches.
        /// </summary>
        public static string GetAfterFilingOption(SQLiteTransaction transaction, string itemGuid)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "SELECT moveToAfterFiling from Items WHERE itemGuid = @itemGuid";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
                // A direct cast. An absent row gives null, which is then turned into the empty
                // string below.
                var result = (string)cmd.ExecuteScalar();

                if (String.IsNullOrEmpty(result))
                {
                    result = string.Empty;
                }

                return result;
            }
        }

        public bool IsItemFiledAlready(string mapiEntryId, string locationGuid)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                return IsItemFiledAlready(transaction, mapiEntryId, locationGuid);
            }
        }

        /// <summary>
        /// True only if some row for this entry id and location already has status 'Completed'.
        /// Rows that are pending, errored or cancelled do not count.
        /// </summary>
        public static bool IsItemFiledAlready(SQLiteTransaction transaction, string mapiEntryId, string locationGuid)
        {
            var result = false;
            SQLiteConnection sqlConn = transaction.Connection;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "SELECT itemId from Items WHERE mapiEntryId = @mapiEntryId AND locationGuid = @locationGuid AND status = @status";
                cmd.Parameters.AddWithValue("@mapiEntryId", mapiEntryId);
                cmd.Parameters.AddWithValue("@locationGuid", locationGuid);
                cmd.Parameters.AddWithValue("@status", "Completed");
                var scalar = cmd.ExecuteScalar();

                // The first matching itemId is checked. null means no completed row was found.
                if ((scalar != null) && (Convert.ToInt32(scalar) != 0))
                {
                    result = true;
                }
            }
            return result;
        }

        public string GetMapiEntryId(string itemGuid)
        {
            CheckDisposed();
            using (SQLiteTransaction transaction = BeginTransaction())
            {
                return GetMapiEntryId(transaction, itemGuid);
            }
        }

        /// <summary>
        /// Returns the entry id stored at insert time, or the empty string when the guid is
        /// unknown.
        /// </summary>
        public static string GetMapiEntryId(SQLiteTransaction transaction, string itemGuid)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandText = "SELECT mapiEntryId from Items WHERE itemGuid = @itemGuid";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
                var result = (string)cmd.ExecuteScalar();

                if (String.IsNullOrEmpty(result))
                {
                    result = string.Empty;
                }

                return result;
            }
        }

        /// <summary>
        /// Joins Items to MapiStores. It returns the empty string when the item is unknown or
        /// RecordStoreInformation never linked it to a store.
        /// </summary>
        public static string GetMapiStoreEntryId(SQLiteTransaction transaction, string itemGuid)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            string result;
            using (var cmd = sqlConn.CreateCommand())
            {
                cmd.Transaction = transaction;
                // Implicit inner join: an item whose mapiStoreId is NULL or points nowhere gives
                // no row.
                cmd.CommandText = "SELECT mapiStoreEntryId from MapiStores, Items WHERE itemGuid = @itemGuid AND Items.mapiStoreId = MapiStores.mapiStoreId";
                cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
                result = (string)cmd.ExecuteScalar();

                if (String.IsNullOrEmpty(result))
                {
                    result = string.Empty;
                }
            }
            return result;
        }
        #endregion Specific Methods
        #endregion Public Methods

        #region IDisposable Members

        /// <summary>
        /// Standard dispose pattern. The class has no finalizer, so SuppressFinalize only matters
        /// for derived classes that add one.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path frees anything. A call with disposing false does nothing,
        /// because the connection is a managed object.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls harmless: the connection is disposed
            // only once.
            if (disposing && !disposed)
            {
                if (this.sqlItemsDb != null)
                {
                    this.sqlItemsDb.Dispose();
                }
                disposed = true;
            }
        }

        #endregion IDisposable Members

        #region Private Methods

        #region Generic Methods
        /*************************************************
         * SQLite
         *************************************************/
        private static void UpgradeItemsDb(SQLiteTransaction transaction)
        {
            // Makes sure the settings tables and a dbversion row exist. On a new file, dbversion
            // starts at 0 and every step below runs in order.
            UpgradeItemsDbToV0(transaction);

            SQLiteConnection sqlConn = transaction.Connection;

            long dbversion;
            // The version is read once. Each later check compares against this starting value, not
            // against the version an earlier step just wrote.
            using (var cmd = new SQLiteCommand("SELECT value FROM isettings WHERE name='dbversion'", sqlConn))
            {
                cmd.Transaction = transaction;
                dbversion = Convert.ToInt64(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
            }

            // Any database older than version 7 loses its Items table, which is rebuilt empty.
            // Queued requests in it are discarded.
            if (dbversion < 7)
            {
                using (var cmd = new SQLiteCommand("DROP TABLE IF EXISTS Items;", sqlConn))
                {
                    cmd.Transaction = transaction;
                    cmd.ExecuteScalar();
                }
                // The version 7 script uses CREATE TABLE IF NOT EXISTS. Side tables left from an
                // older file are kept as they were, and only Items is new.
                UpgradeItemsDbToV7(transaction);
            }

            // Example: a database at version 7 runs this block and every later one, ending at 13.
            // A database at 9 skips to the version 11 step, because no step targets version 10.
            if (dbversion < 8)
            {
                // Add flags column to Items
                using (var cmd = new SQLiteCommand(@"ALTER TABLE Items ADD COLUMN [flags] INTEGER NULL;
                            ALTER TABLE AttachmentFilingRequests ADD COLUMN attachmentIndex INTEGER NULL;
                            ALTER TABLE AttachmentFilingRequests ADD COLUMN attachmentName TEXT NULL;
                            UPDATE isettings SET value=8 WHERE name='dbversion';", sqlConn))
                {
                    cmd.Transaction = transaction;
                    cmd.ExecuteScalar();
                }
            }

            // The key column that SetItemKey writes and RetrieveItems reads. Each step writes its
            // own version number, so a version check on a later run finds the column already
            // added.
            if (dbversion < 9)
            {
                // Add key column to Items
                using (var cmd = new SQLiteCommand(@"ALTER TABLE Items ADD COLUMN [key] STRING NULL;     
                            UPDATE isettings SET value=9 WHERE name='dbversion';", sqlConn))
                {
                    cmd.Transaction = transaction;
                    cmd.ExecuteScalar();
                }
            }

            // Drops the ItemData table from this file; item details are read from the separate
            // item-data database instead.
            if (dbversion < 11)
            {
                // Getting rid off no used table ItemData     
                using (var cmd = new SQLiteCommand(@"DROP TABLE IF EXISTS [ItemData];   
                            UPDATE isettings SET value=11 WHERE name='dbversion';", sqlConn))
                {
                    cmd.Transaction = transaction;
                    cmd.ExecuteScalar();
                }
            }

            // Creates the MovedItemsData table used by AddMovedFromItemData.
            if (dbversion < 12)
            {
                using (var cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS [MovedItemsData] (
                            [itemGuid]         TEXT     NOT NULL,
                            [movedFromGuid]    TEXT     NOT NULL
                            );
                            UPDATE isettings SET value=12 WHERE name='dbversion';", sqlConn))
                {
                    cmd.Transaction = transaction;
                    cmd.ExecuteScalar();
                }
            }

            // Adds the filingMethod column read by RetrieveFilingDetails. Rows from before this
            // step hold NULL there, and RetrieveFilingDetails shows them as plain "Filed".
            if (dbversion < 13)
            {
                // Add filingMethod column to Items
                using (var cmd = new SQLiteCommand(@"ALTER TABLE Items ADD COLUMN [filingMethod] STRING NULL;     
                            UPDATE isettings SET value=13 WHERE name='dbversion';", sqlConn))
                {
                    cmd.Transaction = transaction;
                    cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Creates the two settings tables if missing. INSERT OR IGNORE adds dbversion 0 only when
        /// no row exists yet, so a recorded version is never reset.
        /// </summary>
        private static void UpgradeItemsDbToV0(SQLiteTransaction transaction)
        {
            SQLiteConnection sqlConn = transaction.Connection;
            using (var cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS [strsettings] (
                            [name]         TEXT     NOT NULL PRIMARY KEY,
                            [value]        TEXT     NOT NULL
                            );
                            CREATE TABLE IF NOT EXISTS [isettings] (
                            [name]          TEXT    NOT NULL PRIMARY KEY,
                            [value]         INTEGER NOT NULL
                            );
                            INSERT OR IGNORE INTO isettings (name,value) VALUES('dbversion','0');", sqlConn))
            {
                cmd.Transaction = transaction;
                cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Creates the version 7 schema. Items gets timestamp defaults in UTC, and the tables for
        /// stores, attachments, folders, senders and progress are created only if absent.
        /// </summary>
        private static void UpgradeItemsDbToV7(SQLiteTransaction transaction)
        {
            SQLiteConnection sqlConn = transaction.Connection;

            // Items holds a status, an error count and a last error. Together with the two
            // timestamps, these drive RetrieveItems' filters and RetrieveFilingDetails' progress
            // labels.
            using (var cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS [Items] (
                            [itemId]            INTEGER     PRIMARY KEY NOT NULL,
                            [insertionTime]     TIMESTAMP   DEFAULT CURRENT_TIMESTAMP NOT NULL,
                            [status]            TEXT        NOT NULL,
                            [statusErrors]      INTEGER     DEFAULT 0 NOT NULL,
                            [subject]           TEXT        NULL,
                            [sender]            INTEGER     NULL,
                            [sentTime]          TIMESTAMP,
                            [itemGuid]          TEXT        NOT NULL,
                            [locationGuid]      TEXT        NOT NULL,
                            [filename]          TEXT        NULL, 
                            [source]            TEXT        NULL,
                            [information]       TEXT        NULL,
                            [moveToAfterFiling] TEXT, 
                            [updateTime]        TIMESTAMP   DEFAULT CURRENT_TIMESTAMP NOT NULL,
                            [mapiEntryId]       TEXT        NOT NULL,
                            [mapiStoreId]       INTEGER,        
                            [lastError]         TEXT        NULL
                            );

                            CREATE TABLE IF NOT EXISTS [MapiStores] (
                            [mapiStoreId]       INTEGER     NOT NULL    PRIMARY KEY     AUTOINCREMENT,
                            [mapiStoreEntryId]  TEXT        NOT NULL    UNIQUE    
                            );

                            CREATE TABLE IF NOT EXISTS [AttachmentFilingRequests] (
                            [attachmentFilingRequestId]     INTEGER     NOT NULL    PRIMARY KEY     AUTOINCREMENT,
                            [itemId]                        INTEGER     NOT NULL,
                            [filename]                      TEXT        NULL, 
                            [attachmentFolderId]            INTEGER,  
                            [updateTime]                    TIMESTAMP   DEFAULT CURRENT_TIMESTAMP NOT NULL  
                            );

                            CREATE TABLE IF NOT EXISTS [AttachmentFolders] (
                            [attachmentFolderId]    INTEGER     NOT NULL    PRIMARY KEY     AUTOINCREMENT,
                            [attachmentFolder]      TEXT        NOT NULL    UNIQUE,  
                            [updateTime]            TIMESTAMP   DEFAULT CURRENT_TIMESTAMP NOT NULL  
                            );

                            CREATE TABLE IF NOT EXISTS [Sender] (
                            [senderId]              INTEGER     NOT NULL    PRIMARY KEY     AUTOINCREMENT,
                            [senderDisplay]         TEXT        NOT NULL   UNIQUE   
                            );

                            CREATE TABLE IF NOT EXISTS [Progress] (
                            [progressId]        INTEGER     NOT NULL    PRIMARY KEY     AUTOINCREMENT,
                            [itemGuid]          TEXT,
                            [verbosity]         INTEGER,
                            [type]              TEXT,
                            [data]              TEXT        NOT NULL
                            );

                            CREATE TABLE IF NOT EXISTS [isettings] (
                            [name]              TEXT        NOT NULL PRIMARY KEY,
                            [value]             INTEGER     NOT NULL
                            );
                            UPDATE isettings SET value='7' WHERE name='dbversion';", sqlConn))
            {
                cmd.Transaction = transaction;
                cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Builds a fresh map of ten protocol names, each with a backslash as its folder separator,
        /// for the location manager created in the constructor.
        /// </summary>
        private static Dictionary<string, string> GetFolderSeparators()
        {
            var separators = new Dictionary<string, string>();

            separators.Add("File", "\\");
            separators.Add("Sharepoint", "\\");
            separators.Add("Outlook", "\\");
            separators.Add("Pw", "\\");
            separators.Add("Viewpoint", "\\");
            separators.Add("Synergy", "\\");
            separators.Add("Quatator", "\\");
            separators.Add("Procore", "\\");
            separators.Add("Json", "\\");
            separators.Add("Huddle", "\\");
            return separators;
        }

        /// <summary>
        /// Runs all upgrade steps in one transaction, committed only after every step succeeds. If
        /// a step throws, the earlier steps of this run are not kept.
        /// </summary>
        private void UpgradeItemsDb()
        {
            this.CheckDisposed();
            using (SQLiteTransaction transaction = this.BeginTransaction())
            {
                UpgradeItemsDb(transaction);
                transaction.Commit();
            }
        }

        #endregion

        #region Common

        /// <summary>
        /// Called first by every instance method. It throws ObjectDisposedException with this
        /// type's full name once Dispose has run.
        /// </summary>
        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }
        #endregion Common

        /// <summary>
        /// One CSV line written by RecordFiledAction. CsvHelper turns the public properties into
        /// columns, and the header line, when written, uses their names.
        /// </summary>
        public class RecordFiledActionCvsData
        {
            public DateTime FilingTime { get; set; }
            public string From { get; set; }
            public string To { get; set; }
            public string Subject { get; set; }
            public string Location { get; set; }
            public string Filename { get; set; }
        }

        #endregion Private Methods
    }
}
