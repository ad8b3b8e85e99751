/*
 * Saves a DataGridView's column layout to the current user's registry and applies it again when
 * the grid is next created. The constructor opens or creates the subkey at registryPath and hooks
 * the grid's HandleCreated and HandleDestroyed events, which run LoadState and SaveState. Column
 * names, widths, display indexes and visibility go into four multi-string values whose entries
 * line up by position. Numbers and booleans are written and parsed with the invariant culture. The
 * protected get and set helpers form a small typed layer over the one RegistryKey, which this
 * class owns and closes in Dispose; after that every helper throws ObjectDisposedException.
 */
namespace MmSearch
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Microsoft.Win32;
    using System.Windows.Forms;

    internal class PersistDataGridState : IDisposable
    {
        /// <summary>
        /// Value names under the subkey; each holds one entry per grid column.
        /// </summary>
        private const string NamesKey = "ColumnNames";
        private const string VisiblesKey = "ColumnVisibles";
        private const string WidthsKey = "ColumnWidths";
        private const string OrdersKey = "ColumnOrders";

        /// <summary>
        /// Opened once in the constructor and used for every read and write until Dispose.
        /// </summary>
        private readonly RegistryKey subKey;
        private bool disposed;

        public PersistDataGridState(DataGridView dataGridView, string registryPath)
        {
            if (dataGridView == null)
            {
                throw new ArgumentNullException("dataGridView");
            }

            if (string.IsNullOrWhiteSpace(registryPath))
            {
                throw new ArgumentNullException("registryPath");
            }

            // CreateSubKey opens the key if it exists and creates it otherwise, with write access.
            this.subKey = Registry.CurrentUser.CreateSubKey(registryPath);
            // State is loaded when the grid's handle is created and saved when it is destroyed.
            dataGridView.HandleCreated += this.DataGridView_HandleCreated;
            dataGridView.HandleDestroyed += this.DataGridView_HandleDestroyed;
        }

        protected RegistryKey SubKey
        {
            get
            {
                this.CheckDisposed();
                return this.subKey;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A second Dispose does nothing. The disposing-false path does nothing either, and
                // the class declares no finalizer.
                if (!this.disposed)
                {
                    if (this.subKey != null)
                    {
                        this.subKey.Dispose();
                    }

                    this.disposed = true;
                }
            }
        }

        protected virtual void LoadState(DataGridView grid)
        {
            if (grid == null)
            {
                throw new ArgumentNullException("grid");
            }

            this.CheckDisposed();
            List<string> names = this.GetStringListValues(NamesKey);
            List<int> widths = this.GetIntListValues(WidthsKey);
            List<int> orders = this.GetIntListValues(OrdersKey);
            List<bool> visibles = this.GetBoolListValues(VisiblesKey);

            // A missing value makes its list null, and then nothing is applied, as on a first run.
            if (names != null && widths != null && orders != null && visibles != null)
            {
                int gridColumnCount = grid.Columns.Count;
                bool gridAndNamesCountsMatch = gridColumnCount == names.Count;
                bool gridAndWidthsCountMatch = gridColumnCount == widths.Count;
                bool gridAndOrdersCountMatch = gridColumnCount == orders.Count;
                bool gridAndVisiblesCountMatch = gridColumnCount == visibles.Count;

                // All four lists must have exactly one entry per grid column. After a column is
                // added or removed, the saved layout is ignored as a whole until the next save
                // overwrites it.
                if (gridAndNamesCountsMatch && gridAndWidthsCountMatch && gridAndOrdersCountMatch &&
                    gridAndVisiblesCountMatch)
                {
                    for (int i = 0; i < gridColumnCount; i++)
                    {
                        string colName = grid.Columns[i].Name;
                        // Columns are matched by name, so saved values follow a column even if its
                        // position in the collection changed. Example: with names ["A","B"] and
                        // grid columns B, A, column B gets the values at index 1.
                        int itemIndex = names.FindIndex((item) => { return item == colName; });

                        if (itemIndex != -1)
                        {
                            // The entries at itemIndex in the other lists belong to this name
                            // because SaveState wrote all four lists in the same column order.
                            DataGridViewColumn currentColumn = grid.Columns[colName];

                            if (currentColumn != null)
                            {
                                // DisplayIndex is assigned column by column, and each assignment
                                // can shift the display indexes of other columns.
                                currentColumn.DisplayIndex = orders[itemIndex];
                                currentColumn.Width = widths[itemIndex];
                                currentColumn.Visible = visibles[itemIndex];
                            }
                        }
                    }
                }
            }
        }

        protected virtual void SaveState(DataGridView grid)
        {
            if (grid == null)
            {
                throw new ArgumentNullException("grid");
            }

            this.CheckDisposed();
            DataGridViewColumnCollection columns = grid.Columns;
            int columnsCount = columns.Count;
            List<string> names = new List<string>(columnsCount);
            List<int> widths = new List<int>(columnsCount);
            List<int> orders = new List<int>(columnsCount);
            List<bool> visibles = new List<bool>(columnsCount);

            // One pass fills all four lists, so entry i of each list describes the same column;
            // hidden columns are saved too, with Visible false.
            foreach (DataGridViewColumn col in columns)
            {
                names.Add(col.Name);
                widths.Add(col.Width);
                orders.Add(col.DisplayIndex);
                visibles.Add(col.Visible);
            }

            // Each write replaces the stored value whole; the typed overloads convert down to the
            // string[] overload.
            this.SetValues(NamesKey, names);
            this.SetValues(WidthsKey, widths);
            this.SetValues(OrdersKey, orders);
            this.SetValues(VisiblesKey, visibles);
        }

        protected void SetValues(string name, List<bool> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            this.CheckDisposed();
            // bool.ToString gives "True" or "False", which GetBoolListValues reads back with
            // bool.Parse.
            this.SetValues(
                name,
                data.ConvertAll((x) => x.ToString(CultureInfo.InvariantCulture)));
        }

        protected void SetValues(string name, List<int> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            this.CheckDisposed();
            // Invariant formatting keeps the stored digits the same under any user culture,
            // matching the invariant int.Parse on load.
            this.SetValues(
                name,
                data.ConvertAll((x) => x.ToString(CultureInfo.InvariantCulture)));
        }

        protected void SetValues(string name, List<string> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            this.CheckDisposed();
            this.SetValues(name, data.ToArray());
        }

        protected void SetValue(string name, object data)
        {
            this.CheckDisposed();
            this.SetValue(name, data.ToString());
        }

        protected void SetValues(string name, string[] data)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            this.CheckDisposed();
            // Written as a MultiString value with one string per entry, which GetStringArrayValues
            // reads back as string[].
            this.subKey.SetValue(name, data, RegistryValueKind.MultiString);
        }

        protected void SetValue(string name, string data)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            this.CheckDisposed();
            // Stored as a plain String value, the kind GetStringValue expects.
            this.subKey.SetValue(name, data, RegistryValueKind.String);
        }

        protected List<int> GetIntListValues(string name)
        {
            this.CheckDisposed();
            List<string> strList = this.GetStringListValues(name);

            if (strList != null)
            {
                // A malformed entry makes int.Parse throw FormatException, which propagates to the
                // caller, such as LoadState.
                return strList.ConvertAll((x) => int.Parse(x, CultureInfo.InvariantCulture));
            }

            return null;
        }

        protected List<bool> GetBoolListValues(string name)
        {
            this.CheckDisposed();
            List<string> strList = this.GetStringListValues(name);

            if (strList != null)
            {
                return strList.ConvertAll((x) => bool.Parse(x));
            }

            return null;
        }

        protected List<string> GetStringListValues(string name)
        {
            this.CheckDisposed();
            string[] data = this.GetStringArrayValues(name);

            if (data != null)
            {
                return new List<string>(data);
            }

            return null;
        }

        protected string[] GetStringArrayValues(string name)
        {
            this.CheckDisposed();
            // The as cast yields null both when the value is missing and when it has another
            // registry kind, so callers see the two cases alike.
            return this.GetValue(name) as string[];
        }

        protected bool? GetBoolValue(string name)
        {
            this.CheckDisposed();
            string strValue = this.GetStringValue(name);

            if (strValue == null)
            {
                return null;
            }

            // A stored string that is not a Boolean literal makes bool.Parse throw FormatException
            // rather than return null.
            return bool.Parse(strValue);
        }

        protected string GetStringValue(string name)
        {
            this.CheckDisposed();
            return this.GetValue(name) as string;
        }

        protected object GetValue(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            this.CheckDisposed();

            // RegistryKey.GetValue returns null when no value has this name.
            return this.subKey.GetValue(name);
        }

        private void DataGridView_HandleCreated(object sender, EventArgs e)
        {
            this.CheckDisposed();
            // The sender is cast to DataGridView; only grids whose events were hooked in the
            // constructor reach this handler.
            this.LoadState((DataGridView)sender);
        }

        private void DataGridView_HandleDestroyed(object sender, EventArgs e)
        {
            this.CheckDisposed();
            this.SaveState((DataGridView)sender);
        }

        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }
    }
}
