/*
 * Reads a delimited text file into a DataTable through one of two database text drivers: GetTable
 * uses the Jet OLE DB provider and GetTableUsingOdbc uses the ODBC text driver. Both treat the
 * file's folder as the database and its file name as the table. They quote that name in brackets
 * for a SELECT * and fill a new table whose Locale is the current culture. On the errors they
 * handle, they log, show a message box and still return the table, which is then empty or only
 * partly filled, so callers see no exception in those cases.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Windows;
using Pellenex.ValvaRo.Collections.Utilities;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    /// <summary>
    /// Holds only static methods, so instances carry no state.
    /// </summary>
    public class FileDataManager
    {
        /// <summary>
        /// Gets the data in the file as Datatable
        /// </summary>
        /// <param name="path">file path</param>
        /// <param name="isFirstRowHeader">is first column header</param>
        /// <returns>Returwns data as datatable</returns>
        public static DataTable GetTable(string path, bool isFirstRowHeader)
        {
            DataTable dataTable = new DataTable();

            try
            {
                // The Jet text driver reads HDR=Yes or HDR=No to decide whether the first row
                // supplies the column names.
                string isFirstRowHeaderValue = isFirstRowHeader ? "Yes" : "No";

                string pathOnly = System.IO.Path.GetDirectoryName(path);
                string fileName = System.IO.Path.GetFileName(path);

                // Doubling ']' keeps a name that contains it inside the bracketed identifier; for
                // example, 'a]b.csv' becomes [a]]b.csv]. A null path, or one ending in a
                // separator, gives an empty table name.
                string query = "SELECT * FROM [" + (fileName ?? string.Empty).Replace("]", "]]") + "]";

                OleDbConnectionStringBuilder connectionBuilder = new OleDbConnectionStringBuilder();
                connectionBuilder.Provider = "Microsoft.Jet.OLEDB.4.0";
                // DataSource is the folder that contains the file, not the file itself. A null
                // directory, as for a root or null path, is replaced by an empty string.
                connectionBuilder.DataSource = pathOnly ?? string.Empty;
                connectionBuilder["Extended Properties"] = "Text;HDR=" + isFirstRowHeaderValue;

                using (OleDbConnection con = new OleDbConnection(connectionBuilder.ConnectionString))
                {
                    using (OleDbCommand cmd = new OleDbCommand(query, con))
                    {
                        using (OleDbDataAdapter adapter = new OleDbDataAdapter(cmd))
                        {
                            // Locale is set before Fill so that string comparisons and sorting in
                            // the filled table follow the current culture.
                            dataTable.Locale = CultureInfo.CurrentCulture;
                            adapter.Fill(dataTable);
                        }
                    }
                }
            }
            catch (InvalidOperationException exception)
            {
                // Only InvalidOperationException and OleDbException are caught in this method, so
                // any other exception type reaches the caller.
                CollectionLogger.Instance.Log("Unknown error from GetTable()", exception, Diagnostics.ReportLevelType.Error);
                CollectionsMessageBox.Show(exception.Message, "Collections");
            }
            catch (OleDbException exception)
            {
                CollectionLogger.Instance.Log("Unknown error from GetTable()", exception, Diagnostics.ReportLevelType.Error);
                CollectionsMessageBox.Show(exception.Message, "Collections");
            }

            // After a handled failure this is still the table created above, empty or partly
            // filled.
            return dataTable;
        }

        /// <summary>
        /// Gets the data in the file as Datatable
        /// </summary>
        /// <param name="path">file path</param>
        /// <param name="isFirstRowHeader">is first column header</param>
        /// <returns>Returwns data as datatable</returns>
        public static DataTable GetTableUsingOdbc(string path, bool isFirstRowHeader)
        {
            DataTable dataTable = new DataTable();

            try
            {
                // The ODBC text driver takes True or False for its header flag rather than Yes or
                // No.
                string IsFirstRowHeaderValue = isFirstRowHeader ? "True" : "False";

                string pathOnly = Path.GetDirectoryName(path);
                string fileName = Path.GetFileName(path);

                string query = "SELECT * FROM [" + (fileName ?? string.Empty).Replace("]", "]]") + "]";

                OdbcConnectionStringBuilder connectionBuilder = new OdbcConnectionStringBuilder();
                connectionBuilder.Driver = "Microsoft Text Driver (*.txt; *.csv)";
                // Dbq names the folder the driver treats as the database; the file name serves as
                // the table in the query above.
                connectionBuilder["Dbq"] = pathOnly ?? string.Empty;

                // The text driver takes the header flag as its own ColNameHeader keyword; the
                // OLE DB "Extended Properties" (HDR) mean nothing to it.
                using (OdbcConnection con = new OdbcConnection(connectionBuilder.ConnectionString + ";ColNameHeader=" + IsFirstRowHeaderValue))
                {
                    // The adapter builds its own select command from the query text and the
                    // connection.
                    using (OdbcDataAdapter adapter = new OdbcDataAdapter(query, con))
                    {
                        dataTable.Locale = CultureInfo.CurrentCulture;
                        adapter.Fill(dataTable);
                    }
                }
            }
            catch (Exception exception)
            {
                // Unlike GetTable, this catch takes every exception type, so any failure here ends
                // in a log entry, a message box and the returned table.
                CollectionLogger.Instance.Log("Unknown error from Get Table using odbc", exception, Diagnostics.ReportLevelType.Error);
                CollectionsMessageBox.Show(exception.Message, "Collections");
            }

            return dataTable;
        }
    }
}
