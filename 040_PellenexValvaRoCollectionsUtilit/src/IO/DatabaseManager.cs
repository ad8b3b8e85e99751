/*
 * Reads and writes the shared collection list kept in a database file through ODBC, turning
 * tbl_sharedlists rows into collection panel items and back. One connection is created lazily from
 * the file name. It is opened for each load or save and closed in a finally block, so the same
 * object is reused until disposal. GetCollections records a timestamp at load. SetCollections
 * compares it with a fresh one and writes only when they are equal, so a save never lands on
 * changes made elsewhere after the load. After a save the table is read again, so later id lookups
 * see the stored rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.IO;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
  /// <summary>
  /// Database Management class for Access database.
  /// </summary>
  internal class DatabaseManager : FileManager, IDisposable
  {
    #region Private Fields

    private string connectionString;
    private string dataBaseTimeStampOnLoad = string.Empty;
    private string dataBaseTimeStampOnSave = string.Empty;
    private OdbcConnection dataBaseConnection;
    private DataTable dataTable;
    #endregion

    #region Public Constructors
    public DatabaseManager(string fileName) : base(fileName)
    {
      // The file path is appended to the ODBC connection string unquoted; nothing connects until
      // OpenConnection runs.
      this.connectionString = "Driver={Microsoft Access Driver (*.mdb)};DBQ=" + fileName;
    }

    #endregion

    #region Public Methods
    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

    #region Internal Methods

    /// <summary>
    /// Gets the collections.
    /// </summary>
    /// <param name="tableName">Name of the table.</param>
    /// <returns>Collection Array</returns>
    internal IEnumerable<CollectionPanelItem> GetCollections(string tableName)
    {
      try
      {
        this.OpenConnection();
        // SetCollections compares against this value at save time, so it must be refreshed on
        // every load or a save checks against a stale value.
        this.dataBaseTimeStampOnLoad = RegistryLocator.DatabaseTimestamp;
        this.dataTable = this.GetTable(tableName);
      }
      finally
      {
        this.CloseConnection();
      }

      // The table is a disconnected copy, so it is converted after the connection has been closed.
      return CollectionItems.Create(this.dataTable, false);
    }

    /// <summary>
    /// Sets the collections.
    /// </summary>
    /// <param name="readOnlyCollection"> Collection Items</param>
    internal void SetCollections(IEnumerable<CollectionPanelItem> readOnlyCollection)
    {
      try
      {
        this.OpenConnection();
        this.dataBaseTimeStampOnSave = RegistryLocator.DatabaseTimestamp;
        if (this.dataBaseTimeStampOnSave == this.dataBaseTimeStampOnLoad)
        {
          // A fresh copy is read on the open connection, so the item changes are applied onto the
          // rows as currently stored rather than onto the table from load.
          this.dataTable = this.GetTable("tbl_sharedlists");
          CollectionItems.CollectionToTable(readOnlyCollection, this.dataTable, false);
          this.SaveTable(this.dataTable);
          // Reloading after the save gives GetCollectionID and UpdateItemIDs the rows as now
          // stored, including rows just inserted.
          this.dataTable = this.GetTable("tbl_sharedlists");
        }
        else
        {
          CustomMessageBox.Show("Unable to apply the changes. Database is changed by another module. \nPlease open the dialog again and redo your changes.", System.Windows.MessageBoxButton.OK, "Collections", MessageBoxIcon.None);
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
      // Returns -1 when no row matches. The list_path match ignores case, so "C:\A.mmcollection"
      // finds a row stored as "c:\a.mmcollection", and the first match wins. The query needs the
      // connection object created by an earlier load or save; Fill opens it if it is closed.
      int collectionID = -1;
      List<DataRow> rows = new List<DataRow>();
      rows.AddRange(this.GetTable("tbl_sharedlists").Select());
      DataRow result = rows.Find(
          delegate(DataRow dtrow)
          {
            return dtrow["list_path"].ToString().Equals(collectionPath, StringComparison.OrdinalIgnoreCase);
          });

      if (result != null)
      {
        collectionID = Convert.ToInt32(result["id"], CultureInfo.InvariantCulture);
      }

      return collectionID;
    }

    /// <summary>
    /// Updates the item id
    /// </summary>
    /// <param name="items"> Collection Panel items </param>
    internal void UpdateItemIDs(List<CollectionPanelItem> items)
    {
      List<DataRow> rows = new List<DataRow>();
      rows.AddRange(this.GetTable("tbl_sharedlists").Select());
      items.ForEach(delegate(CollectionPanelItem item)
      {
        DataRow dtrow = rows.Find(delegate(DataRow datarow) { return datarow["list_path"].ToString().Equals(item.Path, StringComparison.OrdinalIgnoreCase); });
        if (dtrow != null)
        {
          // Items with no matching path keep their current Id. The direct (int) unboxing needs the
          // id column to come back as a 32-bit integer.
          item.Id = (int)dtrow["id"];
        }
      });
    }
    #endregion

    #region Private Methods

    private void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (this.dataBaseConnection != null)
        {
          this.dataBaseConnection.Dispose();
        }
      }
    }

    private void OpenConnection()
    {
      if (this.dataBaseConnection == null)
      {
        this.dataBaseConnection = new OdbcConnection(this.connectionString);
      }

      if (this.dataBaseConnection.State != ConnectionState.Open)
      {
        this.dataBaseConnection.Open();
      }
    }

    private void CloseConnection()
    {
      if (this.dataBaseConnection != null)
      {
        this.dataBaseConnection.Close();
      }
    }

    private DataTable GetTable(string tableName)
    {
      using (OdbcDataAdapter dataAdapter = new OdbcDataAdapter())
      {
        DataTable dataTable = new DataTable();
        dataTable.Locale = CultureInfo.InvariantCulture;
        // The name is wrapped in brackets with any "]" doubled, so "a]b" becomes [a]]b]; a null
        // name gives an empty bracket pair.
        dataAdapter.SelectCommand = new OdbcCommand("SELECT * FROM [" + (tableName ?? string.Empty).Replace("]", "]]") + "]", this.dataBaseConnection);
        using (OdbcCommandBuilder cmdBuilder = new OdbcCommandBuilder(dataAdapter))
        {
          // For sql server
          dataAdapter.SelectCommand.Parameters.Add("@Icon", OdbcType.Binary);

          // AddWithKey adds the primary key to the returned table, so its rows can be located by
          // key.
          dataAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
        }

        dataAdapter.Fill(dataTable);
        dataTable.TableName = tableName;
        return dataTable;
      }
    }

    /// <summary>
    /// Saves the table.
    /// </summary>
    /// <param name="datatable">Data table.</param>
    private void SaveTable(DataTable datatable)
    {
      using (OdbcTransaction transaction = this.dataBaseConnection.BeginTransaction())
      {
        try
        {
          using (OdbcDataAdapter dataAdapter = new OdbcDataAdapter())
          {
            dataAdapter.SelectCommand = new OdbcCommand("SELECT * FROM [tbl_sharedlists]", this.dataBaseConnection);
            dataAdapter.SelectCommand.Transaction = transaction;
            using (OdbcCommandBuilder cmdBuilder = new OdbcCommandBuilder(dataAdapter))
            {
              // Rows written successfully are marked unchanged. Only a concurrency conflict is
              // caught and rolled back; any other error leaves the method.
              dataAdapter.AcceptChangesDuringUpdate = true;
              dataAdapter.Update(datatable);
              transaction.Commit();
            }
          }
        }
        catch (DBConcurrencyException ex)
        {
          CollectionLogger.Instance.Log("Saving Table", ex, Pellenex.Diagnostics.ReportLevelType.Error);
          CustomMessageBox.Show(
            "Collections experienced a problem while saving. Please try to save again.", 
            System.Windows.MessageBoxButton.OK,
            "Collections",
            MessageBoxIcon.Warning);
          transaction.Rollback();
        }
      }
    }
    #endregion
  }
}
