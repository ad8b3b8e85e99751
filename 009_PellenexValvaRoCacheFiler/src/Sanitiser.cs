using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Pellenex.Diagnostics;
using System.IO;
using System.Diagnostics;
using Pellenex.ValvaRo.Attachment;
using System.Reflection;
using Cyredor.DmLib.Clr;
using System.Globalization;

namespace Pellenex.ValvaRo.CacheFiler
{
    /// <summary>
    /// Cleans the filer's item database and its .msg cache directory. Static members work inside a
    /// caller's transaction. Instance members open and commit their own transaction on the
    /// connection opened by the constructor.
    /// </summary>
    public class Sanitiser : IDisposable, IReporter
    {
        public event EventHandler<ReportEventArgs> Announce;

        private Boolean disposed;

        private SQLiteConnection sqlItemsDb;
        private Pellenex.ValvaRo.Attachment.StartupController attachmentController;
        private Cyredor.DmLib.Clr.StartupController dmlibStartupController;

        public Sanitiser()
        {
            Logger.logger.Profile();
            //setup database connections
            sqlItemsDb = new SQLiteConnection(string.Format(CultureInfo.InvariantCulture,
                                                            "Data Source={0}",
                                                            FilerDb.DatabasePath));
            sqlItemsDb.Open();

            Logger.logger.Profile();

            Assembly assembly = Assembly.GetExecutingAssembly();

            string applicationIdentity = "ValvaRo";

            this.attachmentController = new Pellenex.ValvaRo.Attachment.StartupController();

            this.dmlibStartupController = new Cyredor.DmLib.Clr.StartupController(applicationIdentity,
                                                                               assembly);
            Logger.logger.Profile();
        }

        public SQLiteTransaction BeginTransaction()
        {
            this.CheckDisposed();
            // All public operations go through this single open connection at ReadCommitted.
            return this.sqlItemsDb.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
        }


        /// <summary>
        /// cancels pending items older than the specified age
        /// </summary>
        /// <param name="autocanceldays">the number of days to wait before cancelling (n > 0) or 
        /// number of minutes to wait before cancelling (n < 0); 0 cancels nothing</param>
        /// 
        public void CancelOldItems(int autocanceldays)
        {
            CheckDisposed();

            using (SQLiteTransaction transaction = this.BeginTransaction())
            {
                CancelOldItems(transaction, autocanceldays);
                transaction.Commit();
            }
        }

        /// <summary>
        /// cancels pending items older than the specified age
        /// </summary>
        /// <param name="autocanceldays">the number of days to wait before cancelling (n > 0) or 
        /// number of minutes to wait before cancelling (n < 0); 0 cancels nothing</param>
        /// 
        public static void CancelOldItems(SQLiteTransaction transaction, int autocanceldays)
        {
            SQLiteConnection connection = transaction.Connection;
            // Cancel any items that are old.
            if (autocanceldays != 0)
            {
                // The offset is handed to SQLite's datetime('now', @offset). For example, 3 gives
                // "-3 days" and -30 gives "-30 minutes", so a negative argument counts minutes
                // back from now.
                string daysString = autocanceldays > 0 ? string.Format(CultureInfo.InvariantCulture, "-{0} days", autocanceldays) :
                    string.Format(CultureInfo.InvariantCulture, "-{0} minutes", -autocanceldays);    // minutes are in negative numbers

                using (SQLiteCommand command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandText = "UPDATE Items " +
                                          "SET status='Cancel', statusErrors=0, lastError=NULL, updateTime=datetime('now') " +
                                          "WHERE insertionTime < datetime('now',@offset) AND (status='Marked' OR status='Cached' OR status='SendQueued')";
                    command.Parameters.AddWithValue("@offset", daysString);

                    command.ExecuteScalar();
                }
            }

            // delete cancelled items older than 48 hours
            using (SQLiteCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                // Cancelled rows live on for 48 hours after updateTime. The step above stamps
                // updateTime with now, so rows cancelled in this same call are never deleted by
                // this statement.
                command.CommandText = "DELETE FROM items where status='Cancel' and  UpdateTime < datetime('now','-48 Hours')";

                command.ExecuteScalar();
            }

            // remove any attachment filing requests after all other operations
            PurgeAttachmentFilingRequests(transaction);
        }

        /// <summary>
        /// Deletes finished items and orphaned filing requests in one transaction, then deletes
        /// cache files no remaining item refers to.
        /// </summary>
        public void PurgeCommand()
        {
            CheckDisposed();

            using (SQLiteTransaction transaction = this.BeginTransaction())
            {
                PurgeCompletedItems(transaction);
                Logger.logger.Profile();

                PurgeAttachmentFilingRequests(transaction);

                transaction.Commit();
                Logger.logger.Profile();

                // This runs only after the commit, so cached files are deleted only once the item
                // deletions are durable. If the commit throws, no files are touched.
                PurgeUnreferencedCacheCommand();
                Logger.logger.Profile();
            }
        }

        public static void PurgeCompletedItems(SQLiteTransaction transaction)
        {
            SQLiteConnection connection = transaction.Connection;
            Logger.logger.Profile();
            using (SQLiteCommand command = new SQLiteCommand("DELETE FROM Items WHERE status='Completed' " +
                                                             "OR status='Cancelled'; ", connection))
            {
                command.Transaction = transaction;
                // Completed and Cancelled rows are removed at any age. Rows with status 'Cancel'
                // are left to the 48-hour rule in CancelOldItems.
                command.ExecuteScalar();
            }
        }

        public static void PurgeAttachmentFilingRequests(SQLiteTransaction transaction)
        {
            SQLiteConnection connection = transaction.Connection;
            using (SQLiteCommand command = connection.CreateCommand())
            {
                // Requests are matched to items by itemId. Any request whose item row no longer
                // exists is removed.
                command.Transaction = transaction;
                command.CommandText = "DELETE FROM attachmentfilingrequests " +
                                      "WHERE NOT EXISTS " +
                                      "( SELECT * FROM items where items.itemId = AttachmentFilingRequests.itemId);";
                command.ExecuteScalar();
            }
        }

        /// <summary>
        /// delete any files in the cache directory which are not mentioned in any record in the database.
        /// </summary>
        public void PurgeUnreferencedCacheCommand()
        {
            this.CheckDisposed();

            // A missing cache directory is not an error. There is simply nothing to purge.
            string sourcepath = FilerDb.CacheDirectory;

            if (!Directory.Exists(sourcepath))
            {
                return;
            }

            Logger.logger.Log("PurgeUnreferencedCache", "start", ReportLevelType.Debug);

            Logger.logger.Profile();

            // find all the cached (msg) files
            string[] cachedfiles = Directory.GetFiles(sourcepath, "*.msg")
                .Select(f => Path.GetFileNameWithoutExtension(f).ToLower())
                .ToArray();

            Logger.logger.Profile();

            // query the database for unreferenced files
            List<string> unreferncedFiles = new List<string>();

            using (SQLiteTransaction transaction = this.BeginTransaction())
            {
                unreferncedFiles = findUnreferencedCacheFiles(transaction, cachedfiles);
                transaction.Commit();
            }

            // delete the files
            DeleteUnreferencedCacheFiles(unreferncedFiles);
        }

        /// <summary>
        /// finds the cache files that no item in the database refers to
        /// </summary>
        public static List<string> findUnreferencedCacheFiles(SQLiteTransaction transaction, string[] filePaths)
        {
            SQLiteConnection connection = transaction.Connection;

            //get all the item Ids
            List<string> allItemsIds = getAllItemsIds(transaction);
            List<string> filesPathList = new List<string>(filePaths);
            // Except is a set difference, so a name appearing twice in the input is returned once.
            return filesPathList.Except(allItemsIds).ToList();
        }

        public static List<string> getAllItemsIds(SQLiteTransaction transaction)
        {
            SQLiteConnection connection = transaction.Connection;
            List<string> output = new List<string>();
            // Every row is read, so memory grows with the number of items in the table.
            using (SQLiteCommand select = connection.CreateCommand())
            {
                select.Transaction = transaction;
                select.CommandText = "SELECT itemGuId FROM Items";

                using (SQLiteDataReader reader = select.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // NULL or blank GUIDs are skipped and never protect any file.
                        if (!reader.IsDBNull(0))
                        {
                            string itemGuId = (string)reader.GetValue(0);
                            if (!String.IsNullOrWhiteSpace(itemGuId))
                            {
                                output.Add(itemGuId.ToLower());
                            }
                        }
                    }
                }
            }
            return output;
        }

        private static void DeleteUnreferencedCacheFiles(List<string> filelist)
        {
            foreach (string filename in filelist)
            {
                try
                {
                    string fullCacheFilePath = Path.Combine(FilerDb.CacheDirectory, filename + ".msg");

                    // clear the read-only attribute to allow deletion
                    File.SetAttributes(fullCacheFilePath, File.GetAttributes(fullCacheFilePath) & ~FileAttributes.ReadOnly);

                    File.Delete(fullCacheFilePath);

                    Logger.logger.Log("DeleteUnreferencedCacheFiles delete", filename, ReportLevelType.Debug);
                }
                catch (Exception)
                {
                   //ignore file will be deleted next time round.
                }
            }
            Logger.logger.Log("DeleteUnreferencedCacheFiles", "done", ReportLevelType.Debug);
        }

        public void ManageCache(int mblimit)
        {
            CheckDisposed();

            using (SQLiteTransaction transaction = this.BeginTransaction())
            {
                ManageCache(transaction, mblimit);
                transaction.Commit();

                // The files of the deleted items go only once their deletion is committed.
                this.PurgeUnreferencedCacheCommand();
            }
        }

        /// <summary>
        /// Trims the cache toward mblimit megabytes by deleting finished items in batches of 100. A
        /// limit of 0 or less keeps deleting until no finished items remain or the time runs out.
        /// Nothing happens if the cache directory is absent. No file is deleted here: the files
        /// that no item refers to any more go in PurgeUnreferencedCacheCommand after the commit.
        /// </summary>
        public void ManageCache(SQLiteTransaction transaction, int mblimit)
        {
            string sourcepath = FilerDb.CacheDirectory;

            if (!Directory.Exists(sourcepath))
            {
                return;
            }

            Logger.logger.Profile();

            // Convert the MB limit to bytes.
            long byteLimit = (long)mblimit * 1024 * 1024;

            long totalSize;

            SQLiteConnection connection = transaction.Connection;

            // Once 10 seconds have passed since start, no further sizing or deleting happens. The
            // loop then ends on that pass, even if the cache is still over the limit.
            TimeSpan timeOutPeriod = new TimeSpan(0, 0, 10);
            // Keep deleting old items as long as we are over the specified limit.
            DateTime start = DateTime.Now;

            using (SQLiteCommand delete = connection.CreateCommand())
            {
                delete.Transaction = transaction;
                // Each pass deletes at most the 100 lowest itemIDs with a finished status,
                // including 'Cancel'. Only rows are deleted here, and their files are not
                // counted in the size of the next pass.
                delete.CommandText = "DELETE FROM Items WHERE (itemId) IN (SELECT itemID FROM Items WHERE status=='Completed' or status=='Cancelled' or status=='Cancel' ORDER BY itemID ASC LIMIT 100)";

                bool itemsToBeRemoved;
                do
                {
                    totalSize = 0;

                    itemsToBeRemoved = false;

                    // limit the delete time as the directory could have 1 million entries
                    if (DateTime.Now - start < timeOutPeriod)
                    {
                        // leave out any cache files that are not referenced in the database.
                        FileInfo[] files = new DirectoryInfo(sourcepath).GetFiles();
                        HashSet<string> unreferencedFiles = new HashSet<string>(findUnreferencedCacheFiles(transaction, files
                            .Where(f => f.Extension.ToLower() == ".msg")
                            .Select(f => Path.GetFileNameWithoutExtension(f.Name).ToLower())
                            .ToArray()));

                        // Find the total size of the cache files
                        foreach (FileInfo file in files)
                        {
                            if (file.Extension.ToLower() != ".msg" || !unreferencedFiles.Contains(Path.GetFileNameWithoutExtension(file.Name).ToLower()))
                                totalSize += file.Length;
                        }

                        // Check if the cache size is over the limit
                        if (totalSize > byteLimit)
                        {
                            // Delete the oldest 100 completed, cancelled or cancel items
                            itemsToBeRemoved = true;
                            delete.ExecuteScalar();
                            PurgeAttachmentFilingRequests(transaction);
                        }
                    }

                    using (SQLiteCommand select = connection.CreateCommand())
                    {
                        select.Transaction = transaction;
                        // Check if there are completed items that can be deleted
                        select.CommandText = "SELECT COUNT(*) FROM Items WHERE status=='Completed' or status=='Cancelled' or status=='Cancel'";

                        // only loop while there are items left that can be deleted.
                        if (Convert.ToInt32(select.ExecuteScalar()) == 0)
                        {
                            itemsToBeRemoved = false;
                        }
                    }
                } while (itemsToBeRemoved);
            }
        }

        #region protected

        protected virtual void OnAnnounce(Report message)
        {
            EventHandler<ReportEventArgs> handler = this.Announce;
            if (handler != null)
            {
                // Reading the handler into a local first means an unsubscribe between the null
                // check and the call cannot cause a null dereference.
                handler(this, new ReportEventArgs(message));
            }
        }

        #endregion protected

        #region Dispose

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            // The disposed flag makes repeated Dispose calls do nothing. After the first call,
            // every member that calls CheckDisposed throws.
            if (disposing && !this.disposed)
            {
                // If I have my own managed resources to clean up, I would do it here.
                if (this.dmlibStartupController != null)
                {
                    this.dmlibStartupController.Dispose();
                }

                if (this.attachmentController != null)
                {
                    this.attachmentController.Dispose();
                }
                this.disposed = true;
            }
        }

        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        #endregion Dispose
    }

    /// <summary>
    /// Carries a file path with the event. The path can be replaced after construction.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        private String path;
        public MessageEventArgs(String path)
        {
            this.path = path;
        }

        public String Path
        {
            get { return this.path; }
            set { this.path = value; }
        }
    }
}
