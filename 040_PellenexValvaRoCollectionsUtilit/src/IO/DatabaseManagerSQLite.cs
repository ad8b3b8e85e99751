/*
 * Reads and writes the Collections table of a SQLite database file as collection panel items. All
 * reads go into one shared DataSet, and SetCollections saves the table object kept by the last
 * GetCollections, so a load must come before a save. A timestamp taken at load is compared with
 * one taken at save, and nothing is written when they differ. One connection is created lazily,
 * opened per operation and closed in finally blocks. SQLite and concurrency failures during a save
 * are logged and reported in a message box rather than thrown.
 */
using System;
using System.Data;
using System.Data.SQLite;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
  /// <summary>
  /// Database Management Class For SQLite Database
  /// </summary>
  internal class DatabaseManagerSQLite : FileManager, IDisposable
  {
    #region Private Fields
    private string connectionString = string.Empty;
    private string databasePath = string.Empty;
    private string dataBaseTimeStampOnLoad = string.Empty;
    private string dataBaseTimeStampOnSave = string.Empty;
    private SQLiteConnection databaseConnection;
    private DataTable dataTable;
    private DataSet dataset;

    #endregion Private Fields

    #region Public Constructors

    public DatabaseManagerSQLite(string fileName) : base(fileName)
    {
      // The file name becomes the data source unquoted. The DataSet created here lives as long as
      // the object and collects every table that GetTable reads.
      this.connectionString = string.Format("Data Source={0}", fileName);
      this.dataset = new DataSet();
    }

    #endregion Public Constructors

    #region Public Methods
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Opens the connection for database.
    /// </summary>
    public void OpenConnection()
    {
      // The connection is created once and reused, and opening is skipped when it is already open,
      // so repeated calls only open it once.
      if (this.databaseConnection == null)
      {
        this.databaseConnection = new SQLiteConnection(this.connectionString);
      }

      if (this.databaseConnection.State != ConnectionState.Open)
      {
        this.databaseConnection.Open();
      }
    }

    /// <summary>
    /// Gets the collections.
    /// </summary>
    /// <param name="tableName">Name of the table.</param>
    /// <returns>Collection Array</returns>
    public System.Collections.Generic.IEnumerable<CollectionPanelItem> GetCollections(string tableName)
    {
      try
      {
        this.OpenConnection();
        this.dataBaseTimeStampOnLoad = RegistryLocator.DatabaseTimestamp;
        this.dataTable = this.GetTable(tableName);
      }
      finally
      {
        this.CloseConnection();
      }

      // This is the same DataSet table that SetCollections later writes the items into and saves.
      return CollectionItems.Create(this.dataTable, true);
    }

    /// <summary>
    /// Sets the collections.
    /// </summary>
    /// <param name="readOnlyCollection"> Collection Items</param>
    internal void SetCollections(System.Collections.Generic.IEnumerable<CollectionPanelItem> readOnlyCollection)
    {
      try
      {
        this.OpenConnection();
        this.dataBaseTimeStampOnSave = RegistryLocator.DatabaseTimestamp;
        if (this.dataBaseTimeStampOnSave == this.dataBaseTimeStampOnLoad)
        {
          // this.dataTable must be the Collections table from GetCollections. SaveTable always
          // updates the DataSet table named Collections, so edits to a table loaded under another
          // name are not written.
          CollectionItems.CollectionToTable(readOnlyCollection, this.dataTable, true);
          this.SaveTable();
          // Filling the existing table again refreshes it from the file; with the key loaded, rows
          // whose keys match are updated in place rather than added twice.
          this.dataTable = this.GetTable("Collections");
        }
        else
        {
          Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("Unable to apply the changes. Database is changed by another module. \nPlease open the dialog again and redo your changes.", System.Windows.MessageBoxButton.OK, "Collections", MessageBoxIcon.None);
        }
      }
      catch (SQLiteException sqlEx)
      {
        CollectionLogger.Instance.Log("Saving in database failed ", sqlEx, Pellenex.Diagnostics.ReportLevelType.Warning);
        // SaveTable handles its own SQLite errors, so this catch sees failures from opening the
        // connection or reloading the table. A busy database gets a retry message; other codes are
        // only logged.
        if (sqlEx.ResultCode == SQLiteErrorCode.Busy)
        {
          Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show("Collections experienced a problem while saving. Please try to save again.", System.Windows.MessageBoxButton.OK, "Collections", MessageBoxIcon.None);
        }
      }
      finally
      {
        this.CloseConnection();
      }
    }

    /// <summary>
    /// Gets the collection id.
    /// </summary>
    /// <param name="collectionPath"> Collection Path </param>
    /// <returns>Collection ID</returns>
    internal int GetCollectionID(string collectionPath)
    {
      // Returns -1 when no path matches; the comparison ignores case and the first match wins.
      // Each call re-reads Collections into the shared DataSet and needs the connection object
      // created by an earlier open.
      int collectionID = -1;
      System.Collections.Generic.List<DataRow> rows = new System.Collections.Generic.List<DataRow>();
      rows.AddRange(this.GetTable("Collections").Select());
      DataRow result = rows.Find(
          delegate(DataRow dtrow)
          {
            return dtrow["path"].ToString().Equals(collectionPath, StringComparison.OrdinalIgnoreCase);
          });

      if (result != null)
      {
        collectionID = Convert.ToInt32(result["collectionId"], System.Globalization.CultureInfo.InvariantCulture);
      }

      return collectionID;
    }

    /// <summary>
    /// Updates the item id
    /// </summary>
    /// <param name="items"> Collection Panel items </param>
    internal void UpdateItemIDs(System.Collections.Generic.List<CollectionPanelItem> items)
    {
      System.Collections.Generic.List<DataRow> rows = new System.Collections.Generic.List<DataRow>();
      rows.AddRange(this.GetTable("Collections").Select());
      items.ForEach(delegate(CollectionPanelItem item)
      {
        DataRow dtrow = rows.Find(delegate(DataRow datarow) { return datarow["path"].ToString().Equals(item.Path, StringComparison.OrdinalIgnoreCase); });
        if (dtrow != null)
        {
          // Convert.ToInt32 accepts whatever numeric type the id column comes back as, such as a
          // 64-bit integer. Items whose path is not found keep their Id.
          item.Id = Convert.ToInt32(dtrow["collectionId"]);
        }
      });
    }
    #endregion Public Methods

    #region Private methods
    private void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this.databaseConnection != null)
        {
          this.databaseConnection.Dispose();
        }
      }
    }

    private void CloseConnection()
    {
      if (this.databaseConnection != null)
      {
        this.databaseConnection.Close();
      }
    }

    private DataTable GetTable(string tableName)
    {
      using (SQLiteDataAdapter dataAdapter = this.BuildDataAdapter(this.databaseConnection, "Collections"))
      {
        // The select always reads the Collections table; tableName only names the DataSet table it
        // is filled into. For example, GetTable("X") fills Collections rows into a DataSet table
        // called X.
        dataAdapter.Fill(this.dataset, tableName);
      }

      return this.dataset.Tables[tableName];
    }

    /// <summary>
    /// Saves the table.
    /// </summary>
    private void SaveTable()
    {
      using (SQLiteTransaction transaction = this.databaseConnection.BeginTransaction())
      {
        using (SQLiteDataAdapter dataAdapter = this.BuildDataAdapter(this.databaseConnection, "Collections"))
        {
          try
          {
            dataAdapter.AcceptChangesDuringUpdate = true;
            // Saved rows are marked unchanged, so a later save does not send them again. Every
            // caught failure rolls the transaction back.
            dataAdapter.Update(this.dataset, "Collections");
            transaction.Commit();
          }
          catch (DBConcurrencyException ex)
          {
            CollectionLogger.Instance.Log("Saving Table", ex,  Pellenex.Diagnostics.ReportLevelType.Warning);
            System.Windows.MessageBox.Show("Collections experienced a problem while saving. Please try to save again.", "Collections", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            transaction.Rollback();
          }
          catch (SQLiteException sqlEx)
          {
            CollectionLogger.Instance.Log("Saving in database failed ", sqlEx, Pellenex.Diagnostics.ReportLevelType.Warning);
            // A busy database gets a message inviting a retry; any other SQLite error tells the
            // user the changes were not saved.
            if (sqlEx.ResultCode == SQLiteErrorCode.Busy)
            {
              System.Windows.MessageBox.Show("Collections experienced a problem while saving. Please try to save again.", "Collections", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            else
            {
              System.Windows.MessageBox.Show("Collections experienced a problem while saving. Your changes were not saved.", "Collections", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

            transaction.Rollback();
          }
        }
      }
    }

    /// <summary>
    /// Builds the data adapter.
    /// </summary>
    /// <param name="connection">Connection object.</param>
    /// <param name="tableName">Name of the table.</param>
    /// <returns>DataAdapter object.</returns>
    private SQLiteDataAdapter BuildDataAdapter(SQLiteConnection connection, string tableName)
    {
      this.databaseConnection.CreateCommand().CommandText = string.Format("SELECT * From {0}", tableName);
      // The table name goes into the SQL text unquoted.
      SQLiteDataAdapter dataAdapter = new SQLiteDataAdapter
                                        {
                                              MissingSchemaAction = MissingSchemaAction.AddWithKey,
                                              SelectCommand = new SQLiteCommand(
                                              string.Format("SELECT * From {0}", tableName),
                                              this.databaseConnection)
                                        };

      // The builder stays attached to the adapter, which lets Update generate insert, update and
      // delete commands from the select and the loaded key.
      SQLiteCommandBuilder builder = new SQLiteCommandBuilder(dataAdapter);

      return dataAdapter;
    }
    #endregion Private methods
  }
}
