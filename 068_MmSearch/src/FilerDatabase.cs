/*
 * Holds one SQLite connection to the filer cache database, opened when the object is built and
 * kept until disposal. Static helpers resolve the database path, its last write time and the cache
 * file path for an item id, and they work without an instance.
 */
using System;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using Pellenex.ValvaRo.CacheFiler;


namespace MmSearch
{
    class FilerDatabase : IDisposable
    {
        #region Fields
        private readonly SQLiteConnection connection;
        private bool disposed;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public FilerDatabase()
        {
            // Opening here means a connection failure surfaces as an exception from the
            // constructor rather than from a later query.
            this.connection = new SQLiteConnection(DatabaseConnectionString);
            connection.Open();
        }
        #endregion Constructors

        #region Properties
        public static string CacheDirectory
        {
            get
            {
                return FilerDb.CacheDirectory;
            }
        }

        public static DateTime LastWriteTimeUtc
        {
            get
            {
                // FilerCacheLookup.Reload compares this timestamp with the time it last loaded, to
                // decide whether to rebuild its lookups.
                return File.GetLastWriteTimeUtc(DatabasePath);
            }
        }

        public SQLiteConnection Connection
        {
            get
            {
                this.CheckDisposed();

                return this.connection;
            }
        }

        private static string DatabaseConnectionString
        {
            get
            {
                // InvariantCulture keeps the connection string independent of the user's locale.
                return String.Format(CultureInfo.InvariantCulture, "Data Source={0}", DatabasePath);
            }
        }

        private static string DatabasePath
        {
            get
            {
                return FilerDb.DatabasePath;
            }
        }
        #endregion Properties

        #region Methods
        public static string BuildCachedPath(string itemGuid)
        {
            if (itemGuid == null)
            {
                throw new ArgumentNullException("itemGuid");
            }

            // For example, itemGuid "abc" gives CacheDirectory\abc.msg. Lookups succeed only when
            // this path equals a full name collected from the cache directory.
            return Path.Combine(CacheDirectory, itemGuid + ".msg");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls close the connection only once.
            if (disposing && !disposed)
            {
                this.connection.Dispose();

                disposed = true;
            }
        }

        private void CheckDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }
        #endregion Methods
    }
}
