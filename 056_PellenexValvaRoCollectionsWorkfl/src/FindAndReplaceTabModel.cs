/*
 * Runs find, find-next, replace and replace-all over the location rows of the editor selected in
 * the edit panel, in Description, Path or both. Matching is literal text, with case sensitivity
 * optional, and hits are shown by setting IsDescriptionMatch or IsFolderMatch on rows. The search
 * position is the current item of the editor's default collection view plus lastItem, the row
 * highlighted by the last find-next. Replace edits that row and then searches on. CheckSelection
 * rebuilds the view when the selected editor changes, and edits mark rows modified and push clones
 * onto the tab's undo stack.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using Pellenex.ValvaRo.Collections.Utilities;
using Pellenex.ValvaRo.Collections.Utilities.Enums;
using Pellenex.ValvaRo.Collections.Utilities.IO;
using Pellenex.ValvaRo.Collections.Utilities.Locations;
using Pellenex.ValvaRo.Collections.Workflow.ViewModel;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    public class FindAndReplaceTabModel : BindableObject
    {
        private EditPanelViewModel editpanel;
        /// <summary>
        /// Default view over the selected editor's Items; its current item is the find-next cursor.
        /// </summary>
        private ICollectionView collectionView;
        /// <summary>
        /// The editor the view was built for, compared with the panel's selection to detect a
        /// switch.
        /// </summary>
        private Editor currentSelection;
        /// <summary>
        /// Row holding the pending find-next highlight; Replace edits this row, and null means no
        /// hit is pending.
        /// </summary>
        private EditableFilingLocation lastItem;
        private Window window;
        /// <summary>
        /// Settings of the previous search; FindNext compares the new settings with these to decide
        /// whether to restart from the top.
        /// </summary>
        private string findText;
        private bool matchcase;
        private EditorColumns currentoption;
        /// <summary>
        /// Set by FindAll so that the next FindNext first clears the find-all highlights.
        /// </summary>
        private bool lastHitFindAllButton;
        private CollectionsPanelViewModel collectionpanel;

        public FindAndReplaceTabModel(EditPanelViewModel editpanel, Window window, CollectionsPanelViewModel collectionpanel)
        {
            this.collectionpanel = collectionpanel;
            this.editpanel = editpanel;
            this.window = window;
            // This subscription is removed again in Window_Closing.
            this.collectionpanel.SelectionChanged += this.SelectionChanged;
            this.window.Closing += this.Window_Closing;
        }

        public void Replace(string findText, string replaceText, bool matchcase, EditorColumns currentOption)
        {
            // With no pending hit the first press only finds; each later press replaces the
            // current hit and moves on to the next one.
            if (lastItem == null)
                this.FindNext(findText, matchcase, currentOption);
            else
            {
                ReplaceMatch(findText, replaceText, matchcase);
                this.FindNext(findText, matchcase, currentOption);
            }
        }

        public void ReplaceAll(string findText, string replaceText, bool matchcase, EditorColumns currentOption)
        {
            // Clears highlights and resets the cursor, so a find-next after replace-all starts
            // again from the first row.
            this.CheckSelection();
            this.lastHitFindAllButton = false;
            this.ClearSelection();
            var modifiedrecords = new List<EditableFilingLocation>();

            if (this.collectionView != null)
            {
                int count = 0;
                // One escaped pattern is built once and reused for every row.
                Regex regex = this.ConstructReplacePattern(findText, matchcase);
                collectionView.Cast<EditableFilingLocation>().ToList().All(Location =>
                {
                    // The clone is taken before any edit so the undo entry holds the row's prior
                    // values; it is kept only if a column changes.
                    var e = Location.Clone();

                    if (this.IsMatch(Location.Description, findText, matchcase))
                    {
                        if (currentOption == EditorColumns.Both || currentOption == EditorColumns.Description)
                        {
                            // Each edited row is snapshotted once. After the description edit adds
                            // the clone, the path check below skips a second clone of the same row.
                            if (modifiedrecords.Count == 0 || !ReferenceEquals(modifiedrecords[modifiedrecords.Count - 1], e))
                            {
                                modifiedrecords.Add(e);
                            }

                            // Replaces every occurrence in the column: replacing "a" with "b"
                            // turns "aXa" into "bXb", while count rises by only 1.
                            Location.Description = this.Replace(Location.Description, replaceText, regex);
                            this.SetModifiedState(Location);
                            count++;
                        }
                    }

                    // Path is tested after the description edit, so with Both a row can be edited
                    // in both columns and add 2 to count.
                    if (this.IsMatch(Location.Path, findText, matchcase))
                    {
                        if (currentOption == EditorColumns.Both || currentOption == EditorColumns.Path)
                        {
                            if (modifiedrecords.Count == 0 || !ReferenceEquals(modifiedrecords[modifiedrecords.Count - 1], e))
                            {
                                modifiedrecords.Add(e);
                            }

                            Location.Path = this.Replace(Location.Path, replaceText, regex);
                            this.SetModifiedState(Location);
                            count++;
                        }
                    }

                    return true;
                });

                CollectionLogger.Instance.Log("Replace All in locations", string.Empty);

                // Pushes nothing when no row was edited, so an empty undo
                // entry is never created.
                if (modifiedrecords.Count > 0)
                {
                    this.editpanel.SelectedItem.TabItem.UndoDone = false;
                    this.editpanel.SelectedItem.TabItem.RedoUndo.PushintoUndo(Actions.Modify, modifiedrecords);
                }

                // The summary is shown even when count is 0.
                CollectionsMessageBox.Show(string.Format("Locations has finished searching the collection. {0} items replaced.", count), "Collections");
            }
        }

        public void FindAll(string findText, bool matchcase, EditorColumns currentOption)
        {
            // These settings are stored so that a later FindNext with the same settings keeps its
            // position instead of restarting.
            this.lastHitFindAllButton = true;
            this.findText = findText;
            this.matchcase = matchcase;
            this.currentoption = currentOption;
            this.CheckSelection();
            this.ClearSelection();

            if (this.collectionView != null)
            {
                int count = 0;
                collectionView.Cast<EditableFilingLocation>().ToList().All(Location =>
                {
                    if (this.IsMatch(Location.Description, this.findText, this.matchcase))
                    {
                        if (currentoption == EditorColumns.Both || currentoption == EditorColumns.Description)
                        {
                            // Every hit stays highlighted at once; this differs from FindNext,
                            // which moves a single highlight.
                            Location.IsDescriptionMatch = true;
                            count++;
                        }
                    }

                    if (this.IsMatch(Location.Path, this.findText, this.matchcase))
                    {
                        if (currentoption == EditorColumns.Both || currentoption == EditorColumns.Path)
                        {
                            Location.IsFolderMatch = true;
                            count++;
                        }
                    }

                    return true;
                });

                // A message appears only when nothing matched; otherwise the highlights alone show
                // the result.
                if (count == 0)
                {
                    CollectionsMessageBox.Show("Locations has finished searching the collection. No items matching the criteria are found.", "Collections");
                }
            }
        }

        public void FindNext(string findText, bool matchcase, EditorColumns currentOption)
        {
            this.CheckSelection();

            if (this.collectionView != null)
            {
                // After a find-all, its highlights are cleared and the cursor goes back to the
                // first row.
                this.ClearFindAllSelection();

                // Because && binds tighter than ||, the search restarts when the old text is
                // non-empty and does not contain the new text, or when match case or the column
                // option changed. For example, going from "abc" to "ab" keeps the position, but
                // going from "ab" to "abc" restarts it.
                if (!string.IsNullOrEmpty(this.findText) && !this.IsMatch(this.findText, findText, matchcase) ||
                    !this.matchcase.Equals(matchcase) || !this.currentoption.Equals(currentOption))
                {
                    this.collectionView.MoveCurrentToFirst();

                    if (lastItem != null)
                    {
                        this.lastItem.IsDescriptionMatch = this.lastItem.IsFolderMatch = false;
                    }

                    this.lastItem = null;
                }

                // Walks the view from the cursor until a hit breaks out or the end is reached.
                do
                {
                    var current = this.collectionView.CurrentItem;
                    this.findText = findText;
                    this.matchcase = matchcase;
                    this.currentoption = currentOption;
                    if (current != null)
                    {
                        var location = current as EditableFilingLocation;

                        // An unhighlighted row is tested in Description, then Path, and the cursor
                        // stays on it after a hit. A row already highlighted in Description is
                        // next tested only in Path, so one row can give two hits in a row.
                        if (currentoption == EditorColumns.Both)
                        {
                            if (!location.IsDescriptionMatch && !location.IsFolderMatch)
                            {
                                if (this.FindInColumn(true, location) || this.FindInColumn(false, location))
                                    break;
                                
                                this.collectionView.MoveCurrentToNext();
                            }
                            else if (location.IsDescriptionMatch || location.IsFolderMatch)
                            {
                                if (location.IsDescriptionMatch && this.FindInColumn(false, location))
                                    break;

                                this.collectionView.MoveCurrentToNext();
                            }
                        }
                        else if (currentoption == EditorColumns.Description || currentoption == EditorColumns.Path)
                        {
                            // The cursor moves past the row before the break, so the next call
                            // starts on the following row.
                            var isdescription = currentoption == EditorColumns.Description;
                            var result = this.FindInColumn(isdescription, location);
                            this.collectionView.MoveCurrentToNext();

                            if (result)
                                break;
                        }

                        // At the end the finish message shows, the highlight is cleared and the
                        // cursor rewinds, so the next press wraps around.
                        if (this.collectionView.CurrentItem == null)
                        {
                            FinishMessage();
                            break;
                        }
                    }
                    else if (this.collectionView.CurrentItem == null)
                    {
                        FinishMessage();
                        break;
                    }
                }
                while (this.collectionView.CurrentItem != null);
            }
        }

        /// <summary>
        /// Tests the column against the stored search fields, which FindNext copies in just before
        /// the call. On a hit it moves the highlight from lastItem to this row and scrolls the grid
        /// to it.
        /// </summary>
        public bool FindInColumn(bool description, EditableFilingLocation item)
        {
            var isMatch = false;
            var value = description ? item.Description : item.Path;

            if (this.IsMatch(value, this.findText, this.matchcase))
            {
                if (lastItem != null)
                {
                    lastItem.IsFolderMatch = lastItem.IsDescriptionMatch = false;
                }

                if (!description)
                {
                    item.IsFolderMatch = true;
                }
                else
                {
                    item.IsDescriptionMatch = true;
                }

                this.lastItem = item;
                this.editpanel.SelectedItem.TabItem.GridView.ScrollIntoView(item);
                isMatch = true;
            }

            return isMatch;
        }

        public void Close()
        {
            this.window.Close();
        }

        /// <summary>
        /// Escapes the token so characters such as '.' match literally: "a.b" matches "xa.by" but
        /// not "axb". A null or empty token gives false.
        /// </summary>
        private bool IsMatch(string inputString, string token, bool matchCase)
        {
            var result = false;

            if (!string.IsNullOrEmpty(token))
            {
                token = Regex.Escape(token);

                result = matchCase ? Regex.IsMatch(inputString, token) : Regex.IsMatch(inputString, token, RegexOptions.IgnoreCase);
            }

            return result;
        }

        private void SelectionChanged(object sender, EventArgs eve)
        {
            this.ClearSelection();
        }

        /// <summary>
        /// Rebuilds the view only when the panel's selected editor differs from the one last used.
        /// With no selection the view is null and the searches do nothing.
        /// </summary>
        private void CheckSelection()
        {
            if (this.currentSelection != this.editpanel.SelectedItem)
            {
                this.currentSelection = this.editpanel.SelectedItem;

                if (this.currentSelection != null)
                {
                    this.collectionView = CollectionViewSource.GetDefaultView(this.currentSelection.Items);
                    this.collectionView.MoveCurrentToFirst();
                }
                else
                {
                    this.collectionView = null;
                }
            }
        }

        private void ClearFindAllSelection()
        {
            if (this.lastHitFindAllButton)
            {
                this.lastHitFindAllButton = false;
                this.ClearSelection();
            }
        }

        /// <summary>
        /// Clears every highlight and resets the cursor and lastItem; it does nothing until an
        /// editor has been selected.
        /// </summary>
        private void ClearSelection()
        {
            if (this.currentSelection != null)
            {
                this.collectionView.Cast<EditableFilingLocation>().ToList().All(
                   Location =>
                   {
                       Location.IsDescriptionMatch = Location.IsFolderMatch = false;
                       return true;
                   });

                this.collectionView.MoveCurrentToFirst();
                this.lastItem = null;
            }
        }

        /// <summary>
        /// Edits only the column holding the pending highlight, snapshotting the row first.
        /// Description is chosen if both flags are set, and every occurrence in that column is
        /// replaced.
        /// </summary>
        private void ReplaceMatch(string findText, string replaceText, bool matchcase)
        {
            Regex regex = this.ConstructReplacePattern(findText, matchcase);
            var records = new List<EditableFilingLocation>();

            if (lastItem.IsDescriptionMatch)
            {
                var clone = lastItem.Clone();
                records.Add(clone);
                lastItem.Description = this.Replace(lastItem.Description, replaceText, regex);
                this.SetModifiedState(lastItem);
            }
            else if (lastItem.IsFolderMatch)
            {
                var clone = lastItem.Clone();
                records.Add(clone);
                lastItem.Path = this.Replace(lastItem.Path, replaceText, regex);
                this.SetModifiedState(lastItem);
            }

            CollectionLogger.Instance.Log("Find and Replace in locations", string.Empty);
            this.editpanel.SelectedItem.TabItem.UndoDone = false;
            this.editpanel.SelectedItem.TabItem.RedoUndo.PushintoUndo(Actions.Modify, records);
        }

        private string Replace(string originalText, string replaceText, Regex regex)
        {
            return regex.Replace(originalText, replaceText);
        }

        /// <summary>
        /// The same escaping as IsMatch, so replace-all changes exactly the text that find reports.
        /// </summary>
        private Regex ConstructReplacePattern(string findText, bool matchcase)
        {
            RegexOptions options = matchcase ? RegexOptions.None : RegexOptions.IgnoreCase;
            return new Regex(Regex.Escape(findText), options);
        }

        /// <summary>
        /// Clears highlights so none stay in the grid after the dialog closes, and detaches from
        /// the panel's selection event.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.ClearSelection();
            this.collectionpanel.SelectionChanged -= this.SelectionChanged;
        }

        /// <summary>
        /// Only rows still Unchanged switch to Modified and notify the tab, so the tab hears about
        /// each row once; rows in any other state keep it.
        /// </summary>
        private void SetModifiedState(EditableFilingLocation item)
        {
            if (item.RowState == EditorRowState.Unchanged.ToString())
            {
                item.RowState = EditorRowState.Modified.ToString();
                currentSelection.TabItem.OnChanged();
            }
        }

        private void FinishMessage()
        {
            CollectionsMessageBox.Show("Locations has finished searching the collection.", "Collections");

            if (lastItem != null)
            {
                this.lastItem.IsDescriptionMatch = this.lastItem.IsFolderMatch = false;
            }

            // Rewinding lets the next find-next start again from the first row.
            this.collectionView.MoveCurrentToFirst();
        }
    }
}
