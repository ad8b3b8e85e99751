/*
 * Runs regex find and replace over the filing locations shown in a tab's grid. FindFirst must come
 * first: it compiles the pattern, optionally filters the default collection view to matching rows,
 * and builds an iterator over the rows left in the view. FindNext, FindPrevious and Replace then
 * move that iterator, whose selection events scroll the grid to the current row. ReplaceAll edits
 * every matching visible row at once and marks unchanged rows as modified.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Data;
using Pellenex.ValvaRo.Collections.Utilities.IO;
using Pellenex.ValvaRo.Collections.Utilities.Locations;

namespace Pellenex.ValvaRo.Collections.Utilities.Model
{
    class QueryRunner
    {
        private EditPanelTabItem tabItem;
        private FilingLocationsIterator iterator;
        private Regex regex;

        public QueryRunner(EditPanelTabItem tabItem)
        {
            this.tabItem = tabItem;
        }

        public bool IsFound
        {
            get { return iterator != null; }
        }

        private string Filter { get; set; }

        /// <summary>
        /// Returns null while Filter is empty, so assigning it to the view removes any filter;
        /// otherwise each row is tested against the current regex.
        /// </summary>
        private System.Predicate<object> ActiveFilterCallback
        {
            get { return this.Filter.Length == 0 ? (System.Predicate<object>)null : this.FilterCallback; }
        }

        public void FindFirst(string searchTerm, bool showFoundOnly, bool matchCase)
        {
            var options = matchCase 
                ? RegexOptions.None
                : RegexOptions.IgnoreCase;

            // The search term is used as a regular expression without escaping, so an invalid
            // pattern makes this constructor throw ArgumentException before the view is touched.
            this.regex = new Regex(searchTerm, options);

            var view = CollectionViewSource.GetDefaultView(tabItem.Items);

            // The filter text is set here; the view refreshes when this predicate is
            // applied to it.
            Filter = showFoundOnly ? searchTerm : string.Empty;
            view.Filter = ActiveFilterCallback;

            FindFirst(searchTerm);
        }

        /// <summary>
        /// Needs a prior FindFirst with a non-empty term, because otherwise iterator is null and
        /// IsFound is false.
        /// </summary>
        public void FindNext()
        {
            iterator.Clear();
            iterator.SelectNext(regex);
        }

        public void FindPrevious()
        {
            iterator.Clear();
            iterator.SelectPrevious(regex);
        }

        public void Replace(string replaceTerm)
        {
            iterator.Replace(replaceTerm);
            // Moves on to the next match right after replacing the current one.
            FindNext();
        }

        public void ReplaceAll(string replaceTerm)
        {
            var locations = GetItemsInView();

            // All is what makes the lazy query run over the rows, and it stops early only if a row
            // that passed Where fails both checks again, since the lambda then returns false.
            locations.Where(item =>
                                item.DescriptionContains(this.regex) ||
                                item.FolderContains(this.regex))
                .All(location =>
                    {
                        bool found = false;

                        // Description and folder are checked separately, so a row matching in both
                        // gets both replaced.
                        if (location.DescriptionContains(this.regex))
                        {
                            location.ReplaceDescription(this.regex, replaceTerm);
                            SetModifiedState(location);
                            found = true;
                        }

                        if (location.FolderContains(this.regex))
                        {
                            location.ReplaceFolder(this.regex, replaceTerm);
                            SetModifiedState(location);
                            found = true;
                        }

                        return found;
                    });

            CollectionLogger.Instance.Log("Replace All in locations", replaceTerm, Pellenex.Diagnostics.ReportLevelType.Detail);
        }

        private bool FilterCallback(object item)
        {
            // Items are cast without checking, so the view must hold only EditableFilingLocation
            // items.
            return ((EditableFilingLocation)item).Contains(this.regex);
        }

        private void FindFirst(string searchTerm)
        {
            if (iterator != null)
            {
                iterator.Clear();
            }

            // An empty term leaves no iterator, so IsFound turns false; the view filter was
            // already removed because Filter was empty.
            if (!string.IsNullOrEmpty(searchTerm))
            {
                List<EditableFilingLocation> items = GetItemsInView();
                iterator = new FilingLocationsIterator(items);
                iterator.SelectionChanged += Iterator_SelectionChanged;
                iterator.SelectFirst(this.regex);
            }
            else
            {
                iterator = null;
            }
        }

        private void Iterator_SelectionChanged(object sender, ItemEventArgs<EditableFilingLocation> e)
        {
            EditableFilingLocation location = e.Item;

            if (tabItem != null && tabItem.GridView != null && location != null)
            {
                tabItem.GridView.ScrollIntoView(location);
            }
        }

        /// <summary>
        /// The default view enumerates only the rows that pass its filter, in view order, so with
        /// show-found-only on, the iterator and ReplaceAll see only matching rows.
        /// </summary>
        private List<EditableFilingLocation> GetItemsInView()
        {
            var view = CollectionViewSource.GetDefaultView(tabItem.Items);
            var items = view.Cast<EditableFilingLocation>();
            return items.ToList();
        }

        private void SetModifiedState(EditableFilingLocation item)
        {
            // Only Unchanged moves to Modified, and any other row state is left as it is.
            if (item.RowState == EditorRowState.Unchanged.ToString())
            {
                item.RowState = EditorRowState.Modified.ToString();
            }
        }
    }
}
