namespace ValvaRo.SharePoint.SearchUtilities
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Data.SQLite;
  using System.Globalization;
  using System.IO;
  using Newtonsoft.Json.Linq;
  using Pellenex.ValvaRo.SharePoint.Base;

  /// <summary>
  /// Database for caching item data.
  /// </summary>
  internal class SharePointScanCacheDb : IDisposable
  {
    /// <summary>
    /// The sqlite connection for itemdata.
    /// </summary>
    private SQLiteConnection scanCachedb;

    /// <summary>
    /// A <see cref="bool"/> holding whether the object has been disposed.
    /// </summary>
    private bool disposed;
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="SharePointScanCacheDb" /> class.
    /// </summary>
    public SharePointScanCacheDb()
    {
      Directory.CreateDirectory(Path.GetDirectoryName(ScanCacheDatabasePath));
      scanCachedb = new SQLiteConnection(
          string.Format(CultureInfo.InvariantCulture,
              "Data Source={0};PRAGMA auto_vacuum=FULL",
              ScanCacheDatabasePath));
      scanCachedb.Open();
      // Creates the table when missing, so CacheInfo can be used as soon as the constructor
      // returns.
      this.UpgradeItemDataDb();
    }
    #endregion

    #region :: Properties ::
    /// <summary>
    /// A <see cref="string"/> property which returns the path of the database.
    /// </summary>
    public static string ScanCacheDatabasePath
    {
      get
      {
        // Per-user file under the local application data folder.
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
            "brineLix",
            "ValvaRo",
            "mmSharePointScanCache.db");
      }
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Releases the database connection.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Begins the transaction for the database and returns it.
    /// </summary>
    /// <returns>The transaction that was started.</returns>
    public SQLiteTransaction BeginTransaction()
    {
      CheckDisposed();
      // Every operation in this class runs in a ReadCommitted transaction.
      return scanCachedb.BeginTransaction(IsolationLevel.ReadCommitted);
    }

    /// <summary>
    /// Gets item data from the database.
    /// </summary>
    /// <param name="itemGuid">Name of the item.</param>
    /// <returns>The item data.</returns>
    public IEnumerable<string> getItemData(string itemGuid)
    {
      // This is an iterator. CheckDisposed and the transaction run only when enumeration starts,
      // and the transaction stays open until the enumerator is disposed. There is no ORDER BY, so
      // row order is not fixed, and a GUID may yield several rows.
      CheckDisposed();
      using (SQLiteTransaction transaction = BeginTransaction())
      {
        SQLiteConnection connection = transaction.Connection;
        using (SQLiteCommand cmd = connection.CreateCommand())
        {
          cmd.Transaction = transaction;
          cmd.CommandText = "SELECT [FilesJson] FROM CacheInfo WHERE itemGuid = @itemGuid";
          cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
          using (SQLiteDataReader reader = cmd.ExecuteReader())
          {
            while (reader.Read())
            {
              // Gives null when the column value is not text.
              yield return reader[0] as string;
            }
          }
        }
      }
    }

    /// <summary>
    /// Stores given item data in the database.
    /// </summary>
    /// <param name="itemGuid">Name of item.</param>
    /// <param name="data">Data of item.</param>
    public void setItemData(string itemGuid, List<JToken> data)
    {
      CheckDisposed();
      using (SQLiteTransaction transaction = BeginTransaction())
      {
        // Each token becomes its own row under the same GUID. A throw before Commit rolls back all
        // of them. An empty list commits nothing.
        foreach (var item in data)
        {
          setItemData(transaction, itemGuid, item.ToString());
        }

        transaction.Commit();
      }
    }

    /// <summary>
    /// Stores given item data in the database.
    /// </summary>
    /// <param name="itemGuid">GUID of item.</param>
    /// <param name="data">Data of item.</param>
    public void setItemData(string itemGuid, string data)
    {
      CheckDisposed();
      using (SQLiteTransaction transaction = BeginTransaction())
      {
        // Data must not be null, since ToString is called on it.
        setItemData(transaction, itemGuid, data.ToString());

        transaction.Commit();
      }
    }

    /// <summary>
    /// Deletes item data for given Item.
    /// </summary>
    /// <param name="itemGuid">Name of the item.</param>
    public void DeleteItemData(string itemGuid)
    {
      CheckDisposed();
      using (SQLiteTransaction transaction = BeginTransaction())
      {
        DeleteItemData(transaction, itemGuid);
        transaction.Commit();
      }
    }

    /// <summary>
    /// Stores given item data in the database.
    /// </summary>
    /// <param name="transaction">Transaction to perform the operation within.</param>
    /// <param name="itemGuid">Name of item.</param>
    /// <param name="data">Data of item.</param>
    public static void setItemData(SQLiteTransaction transaction, string itemGuid, string data)
    {
      // The caller owns the transaction and must commit it.
      using (SQLiteCommand cmd = transaction.Connection.CreateCommand())
      {
        cmd.Transaction = transaction;
        // A plain INSERT with no uniqueness on itemGuid, so repeated calls add rows. To replace,
        // delete first.
        cmd.CommandText = "INSERT INTO CacheInfo ([itemGuid], [FilesJson]) VALUES(@itemGuid, @data)";
        cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
        cmd.Parameters.AddWithValue("@data", data);
        cmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Deletes item data given item path.
    /// </summary>
    /// <param name="transaction">Transaction to do the work in.</param>
    /// <param name="itemGuid">Name of the item.</param>
    public void DeleteItemData(SQLiteTransaction transaction, string itemGuid)
    {
      SQLiteConnection connection = transaction.Connection;

      // Removes every row for the GUID. No matching row is not an error.
      using (SQLiteCommand cmd = new SQLiteCommand("DELETE FROM CacheInfo WHERE itemGuid=@itemGuid; ", connection))
      {
        cmd.Parameters.AddWithValue("@itemGuid", itemGuid);
        cmd.Transaction = transaction;
        cmd.ExecuteScalar();
      }
    }
    #endregion

    #region :: Public Methods ::
    /// <summary>
    /// Deletes all cached item data.
    /// </summary>
    public void DeleteDatabase()
    {
      CheckDisposed();
      using (SQLiteTransaction transaction = BeginTransaction())
      {
        SQLiteConnection connection = transaction.Connection;
        // Empties the table but keeps the file and schema.
        using (SQLiteCommand cmd = new SQLiteCommand("DELETE FROM CacheInfo;", connection))
        {
          cmd.Transaction = transaction;
          cmd.ExecuteScalar();
        }

        transaction.Commit();
      }
    }
    #endregion

    #region Protected methods

    /// <summary>
    /// Disposes the specified disposing.
    /// </summary>
    /// <param name="disposing">if set to <c>true</c> [disposing].</param>
    protected virtual void Dispose(bool disposing)
    {
      // A second call does nothing. There is no finalizer, so disposing is always true in
      // practice.
      if (disposing && !disposed)
      {
        if (scanCachedb != null)
        {
          scanCachedb.Dispose();
        }

        disposed = true;
      }
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Opens the database creating if it doesn't exist.
    /// </summary>
    private void UpgradeItemDataDb()
    {
      CheckDisposed();
      using (SQLiteTransaction transaction = BeginTransaction())
      {
        UpgradeItemDataDb(transaction);
        transaction.Commit();
      }
    }

    /// <summary>
    /// Opens the database creating if it doesn't exist.
    /// </summary>
    /// <param name="transaction">Transaction to do the work in.</param>
    private static void UpgradeItemDataDb(SQLiteTransaction transaction)
    {
      SQLiteConnection connection = transaction.Connection;
      // An existing table keeps its schema, because this statement never alters it.
      using (SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE IF NOT EXISTS [CacheInfo] ([Id]    INTEGER PRIMARY KEY AUTOINCREMENT , [itemGuid]   VARCHAR(2048)  NOT NULL, [FilesJson] MEDIUMTEXT NOT NULL);", connection))
      {
        cmd.Transaction = transaction;
        cmd.ExecuteScalar();
      }
    }

    /// <summary>
    /// Checks whether the object has been disposed.
    /// </summary>
    private void CheckDisposed()
    {
      if (this.disposed)
      {
        throw new ObjectDisposedException(GetType().FullName);
      }
    }
    #endregion
  }
}
