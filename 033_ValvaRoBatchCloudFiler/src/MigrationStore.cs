/*
 * Persists batches and their per-item migrations in one SQLite file under the local application
 * data folder. Every data method opens its own new connection, runs its statements, closes the
 * connection and returns either a list or whether the expected rows changed, so no connection or
 * transaction outlives a call. Writes run inside a ReadCommitted transaction that is committed
 * before returning. Constructing with true creates the tables if they are missing and appends the
 * RetainHierarchy column, which the readers rely on by position. Dispose only sets a flag that
 * makes later calls throw ObjectDisposedException.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;

namespace ValvaRo.BatchCloudFiler
{
    internal class MigrationStore : IDisposable
    {
        /// <summary>
        /// Set by Dispose; no connection or handle is held, so this flag only blocks further use
        /// through CheckDisposed.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Does no schema work, so the database file and tables must already exist, for example
        /// from an earlier instance built with true.
        /// </summary>
        public MigrationStore()
        {
        }

        public MigrationStore(bool createAndUpgradeDatabase)
        {
            if (createAndUpgradeDatabase)
            {
                CreateAndUpradeDatabase();
            }
        }

        static string DatabasePath => Path.Combine(LocalApplicationDataDirectory, "mmMigrationStore.db");

        static string LocalApplicationDataDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "brineLix", "ValvaRo");

        void CheckDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        /// <summary>
        /// Opens the connection if it is still closed, so a caller may pass a fresh one;
        /// UpgradeDatabase depends on this because it never opens its own. A connection that is
        /// already open is used as it is.
        /// </summary>
        SQLiteTransaction BeginTransaction(SQLiteConnection connection)
        {
            CheckDisposed();
            if (connection != null && connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }
            return connection.BeginTransaction(IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// Inserts a Batches row from the batch's protocols, location JSON and RetainHierarchy. Id,
        /// DateCreated and Status come from the column defaults (an automatic id, the current
        /// timestamp and 0, which reads back as New), so the Batch object's own DateCreated and
        /// Status are not stored.
        /// </summary>
        public bool CreateBatch(Batch batch)
        {
            CheckDisposed();
            var rowsAffected = 0;
            using (var databaseConnection = GetDatabaseConnection())
            {
                databaseConnection.Open();
                using (var transaction = BeginTransaction(databaseConnection))
                {
                    using (var command = transaction.Connection.CreateCommand())
                    {
                        command.Transaction = transaction;

                        command.CommandText = @"INSERT OR IGNORE INTO Batches(ExportProtocol, ImportProtocol, ExportInfo, ImportInfo, RetainHierarchy)
                            VALUES (@exportProtocol, @importProtocol, @exportInfo, @importInfo, @retainHierarchy)";
                        command.Parameters.AddWithValue("@exportProtocol", batch.ExportProtocol);
                        command.Parameters.AddWithValue("@importProtocol", batch.ImportProtocol);
                        command.Parameters.AddWithValue("@exportInfo", batch.ExportInfo);
                        command.Parameters.AddWithValue("@importInfo", batch.ImportInfo);
                        command.Parameters.AddWithValue("@retainHierarchy", batch.RetainHierarchy);
                        rowsAffected = command.ExecuteNonQuery();
                        // The new id is read only when the insert really happened, on the same
                        // connection and transaction; an ignored insert leaves batch.Id unchanged
                        // and the method returns false.
                        if (rowsAffected == 1)
                        {
                            command.CommandText = "SELECT last_insert_rowid()";
                            // ExecuteScalar returns the row id boxed as a long, so it must be
                            // unboxed as long before narrowing to int; casting the object straight
                            // to int would throw InvalidCastException.
                            batch.Id = (int)(long)command.ExecuteScalar();
                        }
                        // Without this commit, disposing the transaction at the end of its using
                        // block rolls the insert back.
                        command.Transaction.Commit();
                    }
                }
                databaseConnection.Close();
            }
            if (rowsAffected == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rewrites the protocol, location JSON and RetainHierarchy columns of the row whose Id
        /// matches batch.Id, and leaves Status and both dates as stored; returns false when no row
        /// has that Id.
        /// </summary>
        public bool ModifyBatch(Batch batch)
        {
            CheckDisposed();
            var rowsAffected = 0;
            using (var databaseConnection = GetDatabaseConnection())
            {
                databaseConnection.Open();
                using (var transaction = BeginTransaction(databaseConnection))
                {
                    using (var command = transaction.Connection.CreateCommand())
                    {
                        command.Transaction = transaction;

                        command.CommandText = @"UPDATE Batches SET exportProtocol=@exportProtocol, 
                                                                   importProtocol=@importProtocol, 
                                                                   exportInfo=@exportInfo, 
                                                                   importInfo=@importInfo,
                                                                   retainHierarchy=@retainHierarchy WHERE Id=@id";
                        command.Parameters.AddWithValue("@id", batch.Id);
                        command.Parameters.AddWithValue("@exportProtocol", batch.ExportProtocol);
                        command.Parameters.AddWithValue("@importProtocol", batch.ImportProtocol);
                        command.Parameters.AddWithValue("@exportInfo", batch.ExportInfo);
                        command.Parameters.AddWithValue("@importInfo", batch.ImportInfo);
                        command.Parameters.AddWithValue("@retainHierarchy", batch.RetainHierarchy);
                        rowsAffected = command.ExecuteNonQuery();
                        command.Transaction.Commit();
                    }
                }
                databaseConnection.Close();
            }
            if (rowsAffected == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the batch's Migrations rows before its Batches row, inside one transaction, so
        /// both deletions are committed or neither is, and no migration row is left pointing at a
        /// deleted batch.
        /// </summary>
        public bool DeleteBatchAndMigrations(Batch batch)
        {
            CheckDisposed();
            var rowsAffected = 0;
            using (var databaseConnection = GetDatabaseConnection())
            {
                databaseConnection.Open();
                using (var transaction = BeginTransaction(databaseConnection))
                {
                    using (var command = transaction.Connection.CreateCommand())
                    {
                        command.Transaction = transaction;

                        // The @id parameter is added once and stays on the command, so both
                        // statements below bind the same batch id.
                        command.Parameters.AddWithValue("@id", batch.Id);
                        command.CommandText = "DELETE FROM Migrations WHERE BatchId=@id";
                        rowsAffected = command.ExecuteNonQuery();
                        command.CommandText = "DELETE FROM Batches WHERE Id=@id";
                        rowsAffected += command.ExecuteNonQuery();
                        command.Transaction.Commit();
                    }
                }
                databaseConnection.Close();
            }
            // rowsAffected sums both deletes, so 4 migrations plus 1 batch gives 5; any deletion
            // at all counts as success.
            if (rowsAffected > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts the whole list in one transaction, so an exception part way through commits none
        /// of it. INSERT OR IGNORE against UNIQUE(BatchId, ItemId) skips items already stored.
        /// Status and LastUpdate are not written, so new rows start at 0 (New) with the current
        /// timestamp whatever the Migration objects hold.
        /// </summary>
        public bool CreateMigrationList(List<Migration> migrationList)
        {
            CheckDisposed();
            var rowsAffected = 0;
            using (var databaseConnection = GetDatabaseConnection())
            {
                databaseConnection.Open();
                using (var transaction = BeginTransaction(databaseConnection))
                {
                    using (var command = transaction.Connection.CreateCommand())
                    {
                        command.Transaction = transaction;

                        foreach (var migration in migrationList)
                        {
                            command.CommandText = @"INSERT OR IGNORE INTO Migrations(BatchId, ItemId, Description, Info, StatusInfo)
                                VALUES (@batchId, @itemId, @description, @info, @statusInfo)";
                            command.Parameters.AddWithValue("@batchId", migration.BatchId);
                            command.Parameters.AddWithValue("@itemId", migration.ItemId);
                            command.Parameters.AddWithValue("@description", migration.Description);
                            command.Parameters.AddWithValue("@info", migration.Info);
                            command.Parameters.AddWithValue("@statusInfo", migration.StatusInfo);
                            rowsAffected += command.ExecuteNonQuery();
                        }

                        command.Transaction.Commit();
                    }
                }
                databaseConnection.Close();
            }
            // True when at least one item was newly inserted: a list of 10 of which 7 already
            // exist gives 3 and returns true. Repeating a list, or passing an empty one, returns
            // false.
            if (rowsAffected >= 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns every batch with its per-status item counts, taken from one grouped query.
        /// </summary>
        public IList<Batch> GetBatchList()
        {
            CheckDisposed();
            List<Batch> batchList = new List<Batch>();
            using (var databaseConnection = GetDatabaseConnection())
            {
                databaseConnection.Open();
                using (var command = databaseConnection.CreateCommand())
                {
                    // The LEFT JOIN keeps batches that have no migrations: their single joined row
                    // has a NULL Status, every CASE yields 0, and all three counts come out 0. The
                    // literals 0, 1 and 2 are MigrationStatus New, Completed and Failed.
                    command.CommandText = @"SELECT Batches.*,
                                 SUM(CASE WHEN Migrations.Status = 0 THEN 1 ELSE 0 END) AS NewCount,
	                             SUM(CASE WHEN Migrations.Status = 1 THEN 1 ELSE 0 END) AS CompletedCount,
	                             SUM(CASE WHEN Migrations.Status = 2 THEN 1 ELSE 0 END) AS FailedCount
                          FROM Batches
                          LEFT JOIN Migrations ON Batches.Id = Migrations.BatchId
                          GROUP BY Batches.Id";
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // Ordinals follow the Batches column order: 0 Id, 1
                                // ExportProtocol, 2 ImportProtocol, 3 ExportInfo, 4 ImportInfo, 5
                                // DateCreated, 6 DateCompleted, 7 Status, 8 RetainHierarchy
                                // (appended by UpgradeDatabase), then 9 to 11 for the three
                                // counts.
                                BatchStatus batchStatus = (BatchStatus)reader.GetInt32(7);
                                // In case EWS Batch Filer wasn't shut down properly ensure batch not stuck in the InProgress state.
                                if (batchStatus == BatchStatus.InProgress)
                                {
                                    batchStatus = BatchStatus.Incomplete;
                                }

                                Batch currentBatch = new Batch();
                                currentBatch.Id = reader.GetInt32(0);
                                // ExportProtocol must be assigned before ExportInfo, because the
                                // ExportInfo setter reads it to decide whether to build
                                // ExportLocationNames.
                                currentBatch.ExportProtocol = (ExportProtocol)reader.GetInt32(1);
                                currentBatch.ImportProtocol = (ImportProtocol)reader.GetInt32(2);
                                currentBatch.ExportInfo = reader.GetString(3);
                                currentBatch.ImportInfo = reader.GetString(4);
                                currentBatch.DateCreated = reader.GetFieldValue<DateTime>(5);
                                // DateCompleted stays NULL until UpdateBatch stores a Complete
                                // status; NULL becomes default(DateTime), which equals
                                // DateTime.MinValue and shows as N/A through
                                // DateTimeToTextConverter.
                                currentBatch.DateCompleted = reader[6] != DBNull.Value ? reader.GetFieldValue<DateTime>(6) : default(DateTime);
                                currentBatch.Status = batchStatus;
                                currentBatch.RetainHierarchy = reader.GetBoolean(8);
                                currentBatch.NewItemsCount = reader.GetInt32(9);
                                currentBatch.SucceededItemsCount = reader.GetInt32(10);
                                currentBatch.FailedItemsCount = reader.GetInt32(11);

                                batchList.Add(currentBatch);
                            }
                        }
                    }
                }
                databaseConnection.Close();
            }
            return batchList;
        }

        public IList<Migration> GetMigrationList(int batchId)
        {
            CheckDisposed();
            List<Migration> migrationList = new List<Migration>();
            using (var databaseConnection = GetDatabaseConnection())
            {
                databaseConnection.Open();
                using (var command = databaseConnection.CreateCommand())
                {
                    command.CommandText = "SELECT * FROM Migrations WHERE BatchId = @batchId";
                    command.Parameters.AddWithValue("@batchId", batchId);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // Ordinals follow the Migrations column order (BatchId, ItemId,
                                // Description, Info, LastUpdate, Status, StatusInfo), which is
                                // also the order of the Migration constructor's parameters.
                                Migration currentMigration = new Migration(reader.GetInt32(0), reader.GetString(1),
                                                                           reader.GetString(2), reader.GetString(3), reader.GetFieldValue<DateTime>(4), (MigrationStatus)reader.GetInt32(5), reader.GetString(6));

                                migrationList.Add(currentMigration);
                            }
                        }
                    }
                }
                databaseConnection.Close();
            }
            return migrationList;
        }

        /// <summary>
        /// Writes the status and status text of the row matched by its unique (BatchId, ItemId)
        /// pair and stamps LastUpdate with SQLite's datetime('now'), which is UTC; returns false
        /// when no such row exists.
        /// </summary>
        public bool UpdateMigration(Migration migration)
        {
            CheckDisposed();
            var rowsAffected = 0;
            using (var databaseConnection = GetDatabaseConnection())
            {
                databaseConnection.Open();
                using (var transaction = BeginTransaction(databaseConnection))
                {
                    using (var command = transaction.Connection.CreateCommand())
                    {
                        command.Transaction = transaction;

                        command.CommandText = @"UPDATE Migrations SET Status=@status, LastUpdate=datetime('now'), StatusInfo=@statusInfo WHERE BatchId=@batchId AND ItemId=@itemId";
                        command.Parameters.AddWithValue("@status", migration.Status);
                        command.Parameters.AddWithValue("@statusInfo", migration.StatusInfo);
                        command.Parameters.AddWithValue("@batchId", migration.BatchId);
                        command.Parameters.AddWithValue("@itemId", migration.ItemId);
                        rowsAffected = command.ExecuteNonQuery();
                        command.Transaction.Commit();
                    }
                }
                databaseConnection.Close();
            }
            if (rowsAffected == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates both tables only when they are missing, so it can run on an existing database,
        /// then calls UpgradeDatabase. A new Batches table has no RetainHierarchy column, and the
        /// upgrade appends it, so that column ends up at the ordinal 8 that GetBatchList reads.
        /// </summary>
        void CreateAndUpradeDatabase()
        {
            // UNIQUE(BatchId, ItemId) is what lets the INSERT OR IGNORE in CreateMigrationList
            // skip duplicates; the Status defaults of 0 give New to both new batches and new
            // items.
            var commonCreateStatements = @"
                CREATE TABLE IF NOT EXISTS [Batches] (
                [Id] INTEGER PRIMARY KEY AUTOINCREMENT,
                [ExportProtocol] INTEGER NOT NULL,
                [ImportProtocol] INTEGER NOT NULL,
                [ExportInfo] VARCHAR(1000),
                [ImportInfo] VARCHAR(1000),
                [DateCreated] TIMESTAMP DEFAULT CURRENT_TIMESTAMP NOT NULL,
                [DateCompleted] TIMESTAMP,
                [Status] INTEGER DEFAULT 0 NOT NULL);

                CREATE TABLE IF NOT EXISTS [Migrations] (
                [BatchId] INTEGER,
                [ItemId] VARCHAR(250),
                [Description] VARCHAR(250),
                [Info] VARCHAR(2000),
                [LastUpdate] TIMESTAMP DEFAULT CURRENT_TIMESTAMP NOT NULL,
                [Status] INTEGER DEFAULT 0 NOT NULL,
                [StatusInfo] VARCHAR(250),
                UNIQUE(BatchId, ItemId),
                FOREIGN KEY(BatchId) REFERENCES Batches(Id));";

            using (var databaseConnection = GetDatabaseConnection())
            {
                databaseConnection.Open();
                using (var command = new SQLiteCommand(commonCreateStatements))
                {
                    command.Connection = databaseConnection;
                    command.Transaction = BeginTransaction(databaseConnection);
                    command.ExecuteScalar();
                    command.Transaction.Commit();
                }
                databaseConnection.Close();
            }
            UpgradeDatabase();
        }

        /// <summary>
        /// Stores only the batch's Status; for Complete it also stamps DateCompleted with SQLite's
        /// current UTC time, so marking a batch Complete twice moves that time to the second call.
        /// </summary>
        public bool UpdateBatch(Batch batch)
        {
            CheckDisposed();
            var rowsAffected = 0;
            using (var databaseConnection = GetDatabaseConnection())
            {
                databaseConnection.Open();
                using (var transaction = BeginTransaction(databaseConnection))
                {
                    using (var command = transaction.Connection.CreateCommand())
                    {
                        command.Transaction = transaction;

                        command.CommandText = batch.Status == BatchStatus.Complete ? @"UPDATE Batches SET Status=@status, DateCompleted=datetime('now') WHERE Id=@id" : @"UPDATE Batches SET Status=@status WHERE Id=@id";
                        command.Parameters.AddWithValue("@status", batch.Status);
                        command.Parameters.AddWithValue("@id", batch.Id);
                        rowsAffected = command.ExecuteNonQuery();
                        command.Transaction.Commit();
                    }
                }
                databaseConnection.Close();
            }
            if (rowsAffected == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds RetainHierarchy only when table_info shows it is missing, so running this again
        /// changes nothing. DEFAULT 0 makes batches stored before the upgrade read back with
        /// RetainHierarchy false, while a new Batch object starts at true.
        /// </summary>
        void UpgradeDatabase()
        {
            CheckDisposed();
            if (!CheckIfColumnExists("Batches", "RetainHierarchy"))
            {
                using (var databaseConnection = GetDatabaseConnection())
                {
                    using (var transaction = BeginTransaction(databaseConnection))
                    {
                        using (var command = transaction.Connection.CreateCommand())
                        {
                            var connection = transaction.Connection;
                            command.CommandText = @"ALTER TABLE [Batches]  ADD COLUMN RetainHierarchy BOOLEAN NOT NULL DEFAULT 0";
                            command.Connection = databaseConnection;
                            command.Transaction = transaction;
                            command.ExecuteNonQuery();
                            command.Transaction.Commit();
                        }
                    }
                    databaseConnection.Close();
                }
            }
        }

        bool CheckIfColumnExists(string tableName, string columnName)
        {
            CheckDisposed();
            using (var databaseConnection = GetDatabaseConnection())
            {
                databaseConnection.Open();
                using (var command = databaseConnection.CreateCommand())
                {
                    command.CommandText = string.Format("PRAGMA table_info({0})", tableName);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        int nameColumn = reader.GetOrdinal("name");
                        while (reader.Read())
                        {
                            if (reader.GetString(nameColumn).Equals(columnName))
                            {
                                return true;
                            }
                        }
                    }
                }
                databaseConnection.Close();
            }
            return false;
        }

        /// <summary>
        /// Builds a new, unopened connection to the database file on each call; callers open it and
        /// dispose of it themselves.
        /// </summary>
        SQLiteConnection GetDatabaseConnection()
        {
            return new SQLiteConnection(string.Format(CultureInfo.InvariantCulture, "Data Source={0};PRAGMA journal_mode=WAL", DatabasePath));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!_disposed)
                {
                    _disposed = true;
                }
            }
        }
    }
}
