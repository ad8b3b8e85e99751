/*
 * Keeps a per-user SQLite store of mail item fields keyed by item guid, so filing data can be
 * saved now and read back later. The constructor picks the file path, opens the connection and
 * brings the schema up to date before any other call can run. Reads and writes come in pairs. An
 * instance method opens its own ReadCommitted transaction. A static method works on a caller's
 * transaction, so several steps can share one. After Dispose, the instance methods throw
 * ObjectDisposedException.
 */
using System;
using System.Globalization;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.IO;
using Registry = Common.Registry;
using System.Collections.Generic;

namespace Pellenex.ValvaRo.CacheFiler
{
    public class ItemDataDb : IDisposable
    {
        private SQLiteConnection db;
        private bool disposed = false;
       
        /// <summary>
        /// Uses the redirected root directory from the user settings when it is non-empty.
        /// Otherwise it uses Pellenex\ValvaRo under the local application data folder. In both
        /// cases the file is mmItemData.db. The connection stays open until Dispose.
        /// </summary>
        public ItemDataDb()
        {
            string dbFullFile = string.Empty;
            var redirectedDir = Registry.UserSettings.Redirected_RootDirectory;

            if (!string.IsNullOrEmpty(redirectedDir))
            {
                dbFullFile = System.IO.Path.Combine(redirectedDir, "mmItemData.db");
            }
            else
            {
                var localUserAppDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                dbFullFile = System.IO.Path.Combine(localUserAppDataPath, "Pellenex", "ValvaRo", "mmItemData.db");
            }

            string conStr = string.Format(CultureInfo.InvariantCulture, "Data Source={0}", dbFullFile);

            this.db = new SQLiteConnection(conStr);
            this.db.Open();

            UpgradeItemDataDb();  //won't upgrade if the schema has been created new
        }

        /// <summary>
        /// Closes the connection through Dispose(true).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Opens a new transaction on the single shared connection. The caller owns it and must
        /// commit or dispose it.
        /// </summary>
        public SQLiteTransaction BeginTransaction() 
        {
            CheckDisposed();
            return this.db.BeginTransaction(IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// The transaction is disposed without a commit, which only ends it, since nothing was
        /// written. Returns null when no row matches.
        /// </summary>
        public FilingItemData getFilingItemData(String itemGuid)
        {
            CheckDisposed();

            using (SQLiteTransaction tran = BeginTransaction())
            {
                return getFilingItemData(tran, itemGuid);
            }
        }

        /// <summary>
        /// Selects ten columns but fills only Subject, From, To and MessageClass; all other fields
        /// stay null. Values are read by position: offset walks 0 to 3 (updateTime, subject, from,
        /// to). Then position 7 is class in the SELECT list. Reordering the SELECT therefore
        /// changes which field each value lands in. At most one row exists, because itemGuid is the
        /// primary key.
        /// </summary>
        public static FilingItemData getFilingItemData(SQLiteTransaction transaction, String itemGuid)
        {
            SQLiteConnection    db   = transaction.Connection;
            FilingItemData      data = null;

            using (SQLiteCommand cmdSelect = db.CreateCommand())
            {
                cmdSelect.Transaction = transaction;
                cmdSelect.CommandText = "SELECT [updateTime], [subject], [from], [to], [cc] ,[bcc], [body], [class], [transportHeaders], [sentTime] FROM ItemData WHERE itemGuid = @itemGuid";

                cmdSelect.Parameters.AddWithValue("@itemGuid", itemGuid);

                using (SQLiteDataReader rdr = cmdSelect.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        data = new FilingItemData();

                        Int32 offset = 0;
                        Int32 column;

                        //skip updateTime
                        if (!rdr.IsDBNull (column = offset++))
                        {
                        }
                        if (!rdr.IsDBNull (column = offset++))
                        {
                            data.Subject = (String) rdr.GetValue(column);
                        }
                        if (!rdr.IsDBNull (column = offset++))
                        {
                            data.From = (String) rdr.GetValue(column);
                        }
                        if (!rdr.IsDBNull (column = offset++))
                        {
                            data.To = (String) rdr.GetValue(column);
                        }
                        // Position 7 is written directly because offset here is 4, which is cc.
                        if (!rdr.IsDBNull (column = 7))
                        {
                            data.MessageClass = (String)rdr.GetValue(column);
                        }
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Reads every matching guid, newest updateTime first, and keeps the first one. The result
        /// is null when no row has exactly this subject.
        /// </summary>
        public static String GetLastUsedItemGuidBySubject(SQLiteTransaction transaction, String subject)
        {
            SQLiteConnection db = transaction.Connection;

            List<String> itemGuids = new List<String>();
            using (SQLiteCommand cmdSelect = db.CreateCommand())
            {
                cmdSelect.Transaction = transaction;
                cmdSelect.CommandText = "SELECT itemGuid FROM ItemData WHERE subject = @subject ORDER BY updateTime DESC";
                cmdSelect.Parameters.AddWithValue("@subject", subject);

                using (SQLiteDataReader rdr = cmdSelect.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        itemGuids.Add((String)rdr.GetValue(0));
                    }
                }
            }

            return itemGuids.FirstOrDefault();
        }
          

        /// <summary>
        /// Commits only if the insert succeeds. If the guid is already stored, the primary key
        /// makes the insert throw. The uncommitted transaction is then rolled back when it is
        /// disposed.
        /// </summary>
        public void setFilingItemData(String itemGuid, FilingItemData data)
        {
            CheckDisposed();

            using (SQLiteTransaction tran = BeginTransaction())
            {
                setFilingItemData(tran, itemGuid, data);

                tran.Commit();
            }
        }

        /// <summary>
        /// Null fields are stored as empty strings. updateTime takes its default, the current
        /// timestamp, which GetLastUsedItemGuidBySubject sorts by. sentTime is not written.
        /// </summary>
        public static void setFilingItemData(SQLiteTransaction transaction, String itemGuid, FilingItemData data)
        {
            SQLiteConnection db = transaction.Connection;

            using (SQLiteCommand cmdInsert = db.CreateCommand())
            {
                cmdInsert.Transaction = transaction;
                cmdInsert.CommandText = "INSERT INTO ItemData ([itemGuid], [subject], [from], [to], [cc], [bcc], [class], [transportHeaders]) VALUES(@itemGuid, @subject, @from, @to, @cc, @bcc, @class, @transportheaders)";

                cmdInsert.Parameters.AddWithValue("@itemGuid", itemGuid);
                cmdInsert.Parameters.AddWithValue("@subject", (data.Subject == null ? String.Empty : data.Subject));
                cmdInsert.Parameters.AddWithValue("@from", (data.From == null ? String.Empty : data.From));
                cmdInsert.Parameters.AddWithValue("@to", (data.To == null ? String.Empty : data.To));
                cmdInsert.Parameters.AddWithValue("@cc", (data.Cc == null ? String.Empty : data.Cc));
                cmdInsert.Parameters.AddWithValue("@bcc", (data.Bcc == null ? String.Empty : data.Bcc));
                cmdInsert.Parameters.AddWithValue("@body", (data.Body == null ? String.Empty : data.Body));
                cmdInsert.Parameters.AddWithValue("@class", (data.MessageClass == null ? String.Empty : data.MessageClass));
                cmdInsert.Parameters.AddWithValue("@transportheaders", (data.TransportHeaders == null ? String.Empty : data.TransportHeaders));

                cmdInsert.ExecuteNonQuery();
            }
        }
  
        /// <summary>
        /// Disposes the connection only once. A second call, or a call with disposing false, does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing && !this.disposed)
            {
                if (this.db != null)
                    this.db.Dispose();
                
                this.disposed = true;
            }
        }

        /// <summary>
        /// Runs in one committed transaction, so a step that throws leaves the schema as it was.
        /// </summary>
        private void UpgradeItemDataDb()
        {
            CheckDisposed();

            using (SQLiteTransaction sqliteTransaction = BeginTransaction())
            {
                UpgradeItemDataDb(sqliteTransaction);

                sqliteTransaction.Commit();
            }
        }

        /// <summary>
        /// First makes sure the settings table and its version row exist, then reads the version.
        /// It applies each step numbered above that version, and each step records its own number.
        /// On a new file, version 0 is inserted, so ItemData is created and the version becomes 1.
        /// Later opens read 1 and skip the step.
        /// </summary>
        private static void UpgradeItemDataDb(SQLiteTransaction transaction)
        {
            UpgradeItemDataDbToV0(transaction);

            SQLiteConnection db = transaction.Connection;

            //v0: get schema version
            long dbVersion;
            using (var cmd = new SQLiteCommand("SELECT value FROM settings WHERE name='dbversion'", db))
            {
                cmd.Transaction = transaction;
                // The version is stored as text and converted here. The row is always present,
                // because UpgradeItemDataDbToV0 has just inserted it if it was missing.
                dbVersion = Convert.ToInt64(cmd.ExecuteScalar(), CultureInfo.InvariantCulture);
            }

            //v1: create 'ItemData' table (i.e. schema version < 1)
            if (dbVersion < 1)
            {
                // Both statements run in one command. IF NOT EXISTS lets the step succeed even if
                // the table is already present while the version is still 0.
                using (var cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS [ItemData] (                                
                        [itemGuid]          TEXT        PRIMARY KEY NOT NULL,
                        [updateTime]        TIMESTAMP   DEFAULT CURRENT_TIMESTAMP NOT NULL,                               
                        [subject]           TEXT        NULL,
                        [from]              TEXT        NULL,
                        [to]                TEXT        NULL,
                        [cc]                TEXT        NULL,
                        [bcc]               TEXT        NULL,
                        [body]              TEXT        NULL,
                        [class]             TEXT        NULL,
                        [transportHeaders]  TEXT        NULL,
                        [sentTime]          TIMESTAMP
                    );
                    UPDATE settings SET value=1 WHERE name='dbversion';", db))
                {
                    cmd.Transaction = transaction;
                    cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// INSERT OR IGNORE adds the version row only once, so an existing version is never reset
        /// to 0.
        /// </summary>
        private static void UpgradeItemDataDbToV0(SQLiteTransaction transaction)
        {
            SQLiteConnection db = transaction.Connection;

            using (var cmd = new SQLiteCommand(@"CREATE TABLE IF NOT EXISTS [settings] (
                        [name]          TEXT    NOT NULL PRIMARY KEY,
                        [value]         TEXT    NOT NULL
                        );
                        INSERT OR IGNORE INTO settings (name,value) VALUES('dbversion','0');", db))
            {
                cmd.Transaction = transaction;
                cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Called at the start of the instance methods, so using the object after Dispose fails
        /// here and not later on the closed connection.
        /// </summary>
        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }
    }
}
