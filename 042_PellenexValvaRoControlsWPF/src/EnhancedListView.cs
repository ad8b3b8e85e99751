/*
 * Sorts the items of a GridView-based ListView when its column headers are clicked.
 * HandleColumnClick picks a direction from the previously clicked header. Order then gets the
 * default collection view of ItemsSource and defers its refresh. The Sort overloads turn the
 * column's display binding path into the primary SortDescription. The clicked header shows
 * AscendingTemplate or DescendingTemplate, and the previously sorted header loses its template.
 */
#pragma warning disable 1591

using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.ComponentModel;

namespace Pellenex.ValvaRo.Controls.Wpf
{
    public class EnhancedListView : ListView
    {
        /// <summary>
        /// Order sets this on every sort and the Sort overloads read it, so those overloads need
        /// Order to have run first.
        /// </summary>
        private ICollectionView dataView;
        private GridViewColumnHeader lastHeaderClicked = null;
        private ListSortDirection lastDirection = ListSortDirection.Ascending;

        private DataTemplate ascendingTemplate;
        private DataTemplate descendingTemplate;

        public DataTemplate AscendingTemplate
        {
            get
            {
                return this.ascendingTemplate;
            }
            set
            {
                this.ascendingTemplate = value;
            }
        }

        public DataTemplate DescendingTemplate
        {
            get
            {
                return this.descendingTemplate;
            }
            set
            {
                this.descendingTemplate = value;
            }
        }

        /// <summary>
        /// Ignores any click whose OriginalSource is not a column header. A header clicked for the
        /// first time sorts Ascending and a repeated click on it flips the direction. Clicking
        /// Name, Name, then Age gives Ascending, Descending, Ascending.
        /// </summary>
        public void HandleColumnClick(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked != null)
            {
                // The padding-role header fills the space right of the last column, so clicks on
                // it are skipped.
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    ListSortDirection direction = ListSortDirection.Ascending;

                    if (headerClicked == this.lastHeaderClicked)
                    {
                        direction = this.lastDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                    }

                    this.Order(headerClicked, direction);

                    if (direction == ListSortDirection.Ascending)
                    {
                        headerClicked.Column.HeaderTemplate = this.AscendingTemplate;
                    }
                    else
                    {
                        headerClicked.Column.HeaderTemplate = this.DescendingTemplate;
                    }

                    // Remove sort template from previously sorted header
                    if (this.lastHeaderClicked != null && this.lastHeaderClicked != headerClicked)
                    {
                        this.lastHeaderClicked.Column.HeaderTemplate = null;
                    }

                    this.lastHeaderClicked = headerClicked;
                    this.lastDirection = direction;
                }
            }
        }

        protected void Order(GridViewColumnHeader columnHeader, ListSortDirection direction)
        {
            this.dataView = CollectionViewSource.GetDefaultView(this.ItemsSource);

            // DeferRefresh makes the view re-sort once, when it is disposed, instead of after each
            // remove and insert.
            using (this.dataView.DeferRefresh())
            {
                this.Sort(columnHeader.Column, direction);
            }
        }

        protected void Sort(GridViewColumn column, ListSortDirection direction)
        {
            string sortBy = this.RetrievePropertyName(column);
            this.Sort(sortBy, direction);
        }

        protected void Sort(string sortBy, ListSortDirection direction)
        {
            // SortDescription compares by property name and direction, so removing both variants
            // drops any earlier key for this property. It is then inserted at index 0 as the
            // primary key, and keys for other columns stay on as secondary keys. Sorting by Name
            // and then by Age leaves [Age Ascending, Name Ascending].
            SortDescriptionCollection sortDescriptions = dataView.SortDescriptions;

            SortDescription ascendingSort = new SortDescription(sortBy, ListSortDirection.Ascending);
            sortDescriptions.Remove(ascendingSort);

            SortDescription descendingSort = new SortDescription(sortBy, ListSortDirection.Descending);
            sortDescriptions.Remove(descendingSort);

            SortDescription sortDescription = new SortDescription(sortBy, direction);
            sortDescriptions.Insert(0, sortDescription);
        }

        private string RetrievePropertyName(GridViewColumn column)
        {
            // Needs the column's DisplayMemberBinding to be a Binding with a path. That path
            // string, such as "Name", becomes the sort property.
            Binding binding = (Binding)column.DisplayMemberBinding;
            string propertyName = binding.Path.Path;

            return propertyName;
        }
    }
}
