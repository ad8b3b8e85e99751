using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Windows;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.FilingUI.Model;

namespace Pellenex.ValvaRo.FilingUI.IO
{
    /// <summary>
    /// DatabaseManager class
    /// </summary>
    public class DatabaseManager : IDisposable
    {
        // Attributes
        private SQLiteConnection databaseConnection;
        /// <summary>
        /// The connection string is built once in the constructor, and the connection is opened
        /// lazily from it.
        /// </summary>
        private string connectionString = string.Empty;
        private DataTable dataTable;
        private DataSet dataset;
        /// <summary>
        /// The two timestamps are compared before saving. As long as they match, the save goes
        /// ahead; otherwise the user is asked to reopen the dialog.
        /// </summary>
        private string dataBaseTimeStampOnLoad = string.Empty;
        private string dataBaseTimeStampOnSave = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseManager"/> class
        /// that contains the path of the database
        /// </summary>
        /// <param name="fileName">Filename</param>
        public DatabaseManager(string fileName)
        {
            // database file name
            this.connectionString = string.Format(CultureInfo.InvariantCulture, "Data Source={0}", fileName);

            // Save the dataset
            this.dataset = new DataSet();
            // The invariant locale keeps sorting and comparison in the dataset independent of the
            // user's culture.
            this.dataset.Locale = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Free all associated resources
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Open the database connection
        /// </summary>
        public void OpenConnection()
        {
            // The connection object is created once and reused, so repeated Open/Close cycles
            // share it.
            if (this.databaseConnection == null)
            {
                // Open the connection, table
                this.databaseConnection = new SQLiteConnection(this.connectionString);
            }

            if (this.databaseConnection.State != ConnectionState.Open)
            {
                this.databaseConnection.Open();
            }
        }

        /// <summary>
        /// Get the collection of recent attachment filing locations
        /// from the given table
        /// </summary>
        /// <param name="tableName">Table name</param>
        /// <returns>Returns the observable collection</returns>
        public ObservableCollection<Model.RecentAttachmentFilingLocation> GetCollections(string tableName)
        {
            // Open connection and fill the dataset
            try
            {
                this.OpenConnection();
                try
                {
                    // Filling with AddWithKey applies the primary key, so duplicate folder rows
                    // raise a ConstraintException here.
                    this.dataTable = this.GetTable(tableName);
                }
                catch (System.Data.ConstraintException constraintException)
                {
                    ManagedAddInLogger.Instance.Log(tableName + " might have duplicate records", constraintException, ReportLevelType.Error);

                    ManagedAddInLogger.Instance.Log("Attempting to remove duplicate records", string.Empty, ReportLevelType.Information);

                    // The duplicates are deleted in the database directly, and then the fill is
                    // retried.
                    this.RemoveDuplicateRows(tableName);

                    ManagedAddInLogger.Instance.Profile();
                    // The partly filled table is cleared before the retry so that rows from the
                    // failed fill do not linger alongside the fresh ones.
                    this.dataTable.Clear();

                    // Once duplicate is removed, try to get the datatable again
                    this.dataTable = this.GetTable(tableName);
                }
            }
            finally
            {
                // close the connection
                this.CloseConnection();
            }

            // Create the attachment folder collection frp, the dataasset
            return RecentAttachmentFilingLocationItems.Create(this.dataTable);
        }

        /// <summary>
        /// Update the changes back to the database
        /// </summary>
        /// <param name="recentAttachmentFilingLocations">Collections collection</param>
        public void SetCollections(ObservableCollection<RecentAttachmentFilingLocation> recentAttachmentFilingLocations)
        {
            // Open connection and save the changes
            try
            {
                this.OpenConnection();

                // All the changes back to the database
                if (this.dataBaseTimeStampOnSave == this.dataBaseTimeStampOnLoad)
                {
                    RecentAttachmentFilingLocationItems.CollectionToTable(recentAttachmentFilingLocations, this.dataTable);
                    // The collection is merged into the in-memory table first, and then all
                    // pending row changes are written in one transaction.
                    this.SaveTable();

                    // After save, reload it
                    this.dataTable = this.GetTable("AttachmentFolders");
                }
                else
                {
                    MessageBox.Show(
                        "Unable to apply the changes. Database is changed by another module. \nPlease open the dialog again and redo your changes.",
                        "ValvaRo",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
            catch (SQLiteException sqlException)
            {
                // A busy database is logged and swallowed, and the user's changes are not saved.
                // Any other SQLite error is logged and rethrown.
                if (sqlException.ResultCode == SQLiteErrorCode.Busy)
                {
                    ManagedAddInLogger.Instance.Log(
                    "Unable to update attachment locations (Database busy)",
                    sqlException,
                    ReportLevelType.Error);
                }
                else
                {
                    ManagedAddInLogger.Instance.Log(
                    "Unable to update attachment locations (Unknown)",
                    sqlException,
                    ReportLevelType.Error);
                    throw;
                }
            }
            finally
            {
                this.CloseConnection();
            }
        }

        // Dispose the internal objects

        /// <summary>
        /// Free all associated resources
        /// </summary>
        /// <param name="disposing">Value indicating whether called from destructor</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The dataset is disposed only when a connection was ever created.
                if (this.databaseConnection != null)
                {
                    this.databaseConnection.Dispose();
                    this.dataset.Dispose();
                }
            }
        }

        /// <summary>
        /// Close the database connection
        /// </summary>
        private void CloseConnection()
        {
            if (this.databaseConnection != null)
            {
                this.databaseConnection.Close();
            }
        }

        // For the rest of the table
        // Serialize/Deserialize the data in the table

        /// <summary>
        /// Get the entire table in the database table
        /// </summary>
        /// <param name="tableName">Table name</param>
        /// <returns>Returns the entire table</returns>
        private DataTable GetTable(string tableName)
        {
            using SQLiteDataAdapter da = this.BuildDataAdapter(tableName, MissingSchemaAction.AddWithKey);
            da.Fill(this.dataset, tableName);
            return this.dataset.Tables[tableName];
        }

        /// <summary>
        /// This removes any duplicate rows inside the datatable based on the key "folder"
        /// This is a temporary fix to the problem of duplicate rows getting inserted during migration
        /// </summary>
        /// <param name="tableName">Table name</param>
        /// <param name="schemaAction">schemaAction</param>
        private void RemoveDuplicateRows(string tableName, MissingSchemaAction schemaAction = MissingSchemaAction.Add)
        {
            using SQLiteDataAdapter adapter = this.BuildDataAdapter("AttachmentFolders", MissingSchemaAction.Add);
            // Add, without the key, lets the fill succeed even when duplicate folder values are
            // present.
            adapter.Fill(this.dataset, tableName);
            this.dataTable = this.dataset.Tables[tableName];
            ArrayList indexToDelete = RemoveDuplicateRows(this.dataTable, "folder"); // folder is the key where we find the duplicate
            this.SaveChangesToAttachmentFoldersTable(adapter, indexToDelete);
        }

        /// <summary>
        /// Update the table back into the database table
        /// </summary>
        private void SaveTable()
        {
            // Save the results
            using (SQLiteTransaction transaction = this.databaseConnection.BeginTransaction())
            {
                using (SQLiteDataAdapter da = this.BuildDataAdapter("AttachmentFolders", MissingSchemaAction.AddWithKey))
                {
                    try
                    {
                        // Rows are accepted as they are written, so a retried Update does not
                        // resend them.
                        da.AcceptChangesDuringUpdate = true;
                        da.Update(this.dataset, "AttachmentFolders");
                        transaction.Commit();
                    }
                    catch (DBConcurrencyException exception)
                    {
                        ManagedAddInLogger.Instance.Log("Attachments dialog experienced a problem while saving", exception, ReportLevelType.Information);
                        MessageBox.Show("Attachments dialog experienced a problem while saving. Please try to save again.", "ValvaRo", MessageBoxButton.OK, MessageBoxImage.Warning);
                        // A concurrency failure rolls back the whole batch and leaves the on-disk
                        // table as it was before the save.
                        transaction.Rollback();
                    }
                }
            }
        }

        /// <summary>
        /// Build the SQLite Data Adapter
        /// </summary>
        /// <param name="tableName">Table name</param>
        /// <param name="schemaAction">SchemaAction</param>
        /// <returns>Returns the SQLite Data Adapter</returns>
        private SQLiteDataAdapter BuildDataAdapter(string tableName, MissingSchemaAction schemaAction = MissingSchemaAction.AddWithKey)
        {
            // select all
            SQLiteDataAdapter da = new SQLiteDataAdapter
            {
                MissingSchemaAction = schemaAction,
                SelectCommand = new SQLiteCommand(
                    string.Format(CultureInfo.InvariantCulture, "SELECT * From {0}", tableName),
                    this.databaseConnection),
            };
            // The command builder attaches itself to the adapter and generates INSERT, UPDATE and
            // DELETE commands from the SELECT. That is why its result can be discarded.
            _ = new SQLiteCommandBuilder(da);
            return da;
        }

        /// <summary>
        /// Collects the duplicate rows inside the datatable based on the given column
        /// This is a temporary fix to the problem of duplicate rows getting inserted during migration
        /// </summary>
        /// <param name="table">Table</param>
        /// <param name="columnName">Column name</param>
        /// <returns>Returns the rows with duplicates</returns>
        private ArrayList RemoveDuplicateRows(DataTable table, string columnName)
        {
            Hashtable hTable = new Hashtable();
            ArrayList duplicateList = new ArrayList();

            // add any old row to the table
            foreach (DataRow row in table.Rows)
            {
                // The key is lowercased, so folders differing only in case count as duplicates.
                // The first occurrence is kept and later ones are listed.
                string keyString = row[columnName].ToString().ToLower();
                if (hTable.Contains(keyString))
                {
                    // The returned list holds only the second and later rows for each key, never
                    // the first.
                    duplicateList.Add(row);
                }
                else
                {
                    hTable.Add(keyString, string.Empty);
                }
            }

            return duplicateList;
        }

        /// <summary>
        /// Save the changes for the attachment folders table
        /// </summary>
        /// <param name="adapter">SQLiteDataAdapter</param>
        /// <param name="list">list contains the rows deleted during the duplicate removal</param>
        private void SaveChangesToAttachmentFoldersTable(SQLiteDataAdapter adapter, ArrayList list)
        {
            // delete the rows from this table where this duplicacy appears:
            foreach (DataRow row in list)
            {
                // loop through list here
                if (row != null)
                {
                    // This deletes the last database row with this exact folder text, so the
                    // first occurrence is kept. The matching is case-sensitive, unlike the key
                    // used to find the duplicates.
                    string cellPath = row["folder"].ToString();
                    using SQLiteCommand command = this.databaseConnection.CreateCommand();
                    command.CommandText = "DELETE FROM AttachmentFolders WHERE rowid = (SELECT MAX(rowid) FROM AttachmentFolders WHERE folder = @folder)";
                    // The folder value is passed as a parameter, so quotes in a path cannot break
                    // the statement.
                    command.Parameters.AddWithValue("@folder", cellPath);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
