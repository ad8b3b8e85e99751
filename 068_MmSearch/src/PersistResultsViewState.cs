/*
 * Saves and restores the results grid's sort column, sort order, grouping switch and per-column
 * checked flags, on top of the state that the PersistDataGridState base handles under the given
 * registry path. Saving and loading both run the base step first and then the grid-specific
 * settings. Loading also updates the shared MenuManager checked items and the show-in-groups
 * toolbar button, and finishes by forcing two column widths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MmSearch
{
    /// <summary>
    /// Persists/recovers state of the main results grid.
    /// </summary>
    internal class PersistResultsViewState : PersistDataGridState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PersistResultsViewState"/> class.
        /// </summary>
        public PersistResultsViewState(ResultsView resultsGrid, String registryPath)
            : base (resultsGrid, registryPath)
        {
        }

        #region Private Members
        
        /// <summary>
        /// Key for column checked values.
        /// </summary>
        private const string CheckedKey = "ColumnChecked";

        /// <summary>
        /// Key for column names.
        /// </summary>
        private const string NamesKey = "ColumnNames";
      
        #endregion Private Members
        /// <summary>
        /// Saves the grid state.
        /// </summary>
        /// <param name="grid">State holder.</param>
        protected override void SaveState(DataGridView grid)
        {
            // Base state is written before the grid-specific values, matching the order LoadState
            // reads them.
            base.SaveState(grid);
            this.WriteSettings((ResultsView)grid);
        }
        
        /// <summary>
        /// Loads the grid state.
        /// </summary>
        /// <param name="grid">State holder.</param>
        protected override void LoadState(DataGridView grid)
        {
            base.LoadState(grid);
            this.ReadSettings((ResultsView)grid);
            // Runs last, so the two fixed widths override any width in effect after loading.
            this.ReSetColumWidths((ResultsView)grid);
        }

        #region Private Members

        /// <summary>
        /// Restores selected grid settings.
        /// </summary>
        private void ReadSettings(ResultsView resultsGrid)
        {
            if (resultsGrid == null)
            {
                throw new ArgumentNullException("resultsGrid");
            }

            string sortColumn = this.GetStringValue("SortColumn");
            if (sortColumn != null)
            {
                // The name lookup yields null when the saved column no longer exists in the grid.
                resultsGrid.SortColumn = resultsGrid.Columns[sortColumn];
            }

            string sortOrder = this.GetStringValue("SortOrder");
            if (sortOrder != null)
            {
                // Only the exact text of SortOrder.Descending selects descending; any other stored
                // value, such as None, becomes ascending.
                if (sortOrder.Equals(SortOrder.Descending.ToString()))
                {
                    resultsGrid.SortOrder = SortOrder.Descending;
                }
                else
                {
                    resultsGrid.SortOrder = SortOrder.Ascending;
                }
            }

            bool? bGroupEnabled = GetBoolValue("GroupEnabled");

            if (bGroupEnabled.HasValue)
            {
                // A stored grouping value updates the grid, the toolbar button and the sort glyph
                // together; with no stored value all three stay as they are.
                resultsGrid.EnableGroups = bGroupEnabled.Value;
                MenuManager.ToolStripButton("buttonShowInGroups").Checked = bGroupEnabled.Value;
                resultsGrid.UpdateSortGlyphDirection();
            }

            this.ReadColumnCheckedValues(resultsGrid);
        }

        /// <summary>
        /// Persists selected grid settings.
        /// </summary>
        private void WriteSettings(ResultsView resultsGrid)
        {
            if (resultsGrid == null)
            {
                throw new ArgumentNullException("resultsGrid");
            }

            this.SetValue("SortColumn", resultsGrid.SortColumn.Name);
            this.SetValue("SortOrder", resultsGrid.SortOrder);

            SubKey.SetValue("GroupEnabled", resultsGrid.EnableGroups);

            this.WriteColumnCheckedValues(resultsGrid);
        }

        /// <summary>
        /// Retrieves column checked values.
        /// </summary>
        private void ReadColumnCheckedValues(ResultsView resultsGrid)
        {
            int colCount = resultsGrid.Columns.Count;

            // Create default dictionary
            foreach (DataGridViewColumn column in resultsGrid.Columns)
            {
                // Every column first defaults to its current visibility, so a column with no saved
                // entry keeps that.
                MenuManager.CheckedItems.Add(column.Name, column.Visible);
            }

            List<bool> checkedValues = this.GetBoolListValues(CheckedKey);
            List<string> names = this.GetStringListValues(NamesKey);

            // Saved flags apply only when both lists exist and the flag count equals the current
            // column count; otherwise the defaults stand.
            if (names != null &&
                checkedValues != null &&
                checkedValues.Count == colCount &&
                checkedValues.Count == colCount)
            {
                for (int iLoop = 0; iLoop < colCount; iLoop++)
                {
                    string name = resultsGrid.Columns[iLoop].Name;

                    // Flags are matched by column name, not position: with columns A, B, C, saved
                    // names C, A, B and flags true, false, true, column A gets false while B and C
                    // get true.
                    int index = names.FindIndex(item => item == name);
                    if (index != -1 && resultsGrid.Columns[name] != null)
                    {
                        MenuManager.CheckedItems[name] = checkedValues[index];
                    }
                }
            }
        }

        /// <summary>
        /// Persists column checked values.
        /// </summary>
        private void WriteColumnCheckedValues(ResultsView resultsGrid)
        {
            // One flag per column, in current column order, taken from MenuManager.CheckedItems by
            // column name.
            List<bool> checkedValues = new List<bool>(resultsGrid.Columns.Count);

            foreach (DataGridViewColumn column in resultsGrid.Columns)
            {
                bool value = MenuManager.CheckedItems[column.Name];

                checkedValues.Add(value);
            }

            this.SetValues(CheckedKey, checkedValues);
        }

        private void ReSetColumWidths(ResultsView resultsGrid)
        {
            // Both columns are set to 40 pixels after every load.
            resultsGrid.Columns["columnScore"].Width = 40;
            resultsGrid.Columns["columnMessageClass"].Width = 40;
        }
        #endregion Private Members
    }
}
