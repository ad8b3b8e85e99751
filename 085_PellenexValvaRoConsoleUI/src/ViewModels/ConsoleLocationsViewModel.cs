/*
 * Backs a location-picker dialog. The constructor copies the location manager's locations,
 * narrowed by refile mode, into a ListCollectionView that the grid binds to. Each change to
 * FilterText splits the text into tokens and replaces the view's filter, so the grid narrows as
 * the user types. A change in window width resizes the last column. On OK in Move mode, the grid's
 * selection is checked against the list passed to SetAlreadyFiledLocations before the window is
 * closed with a true dialog result.
 */
using ValvaRo.Search;
using Pellenex.ValvaRo.ConsoleUI.Model;
using Pellenex.Wpf.Themes.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Pellenex.ValvaRo.ConsoleUI.ViewModels
{
    public class ConsoleLocationsViewModel : NotifyChange
    {
        #region Fields

        private string filterText;
        private double windowActualWidth;
        private DataGridLength lastColumnWidth;
        private ListCollectionView view;
        private IList selectedItems;
        private DataGridSelectionMode selectionMode;

        /// <summary>
        /// Paths the item is already filed to. OnOkCommand compares them, ignoring case, against
        /// the selected paths, and only in Move mode.
        /// </summary>
        private List<string> alreadyFiledLocations;
        #endregion

        #region Constructor

        public ConsoleLocationsViewModel(RefileMode refileMode, DataGridSelectionMode selectionMode)
        {
            List<ConsoleDialogLocation> locations = null;
            this.RefileMode = refileMode;
            this.SelectionMode = selectionMode;

            // Copy mode offers every location. Any other mode keeps only locations whose Protocol
            // is one of the four names below, compared ignoring case, so "FILE" and "file" both
            // pass.
            if (this.RefileMode == RefileMode.Copy)
            {
                locations = this.LocationsCollection.ToList();
            }
            else
            {
                locations = this.LocationsCollection.Where(item =>
                 item.Protocol.Equals("File", StringComparison.OrdinalIgnoreCase) ||
                 item.Protocol.Equals("Sharepoint", StringComparison.OrdinalIgnoreCase) ||
                 item.Protocol.Equals("Json", StringComparison.OrdinalIgnoreCase) ||
                 item.Protocol.Equals("Pw",
                 StringComparison.OrdinalIgnoreCase)).ToList();
            }
            
            // The view wraps the list built once here, so later changes in the manager are not
            // seen by this view model.
            this.view = new ListCollectionView(locations);
        }
        #endregion

        #region Properties
        public ListCollectionView View
        {
            get
            {
                return this.view;
            }
        }

        public string FilterText
        {
            get
            {
                return this.filterText;
            }

            set
            {
                // Filtering reruns only when the text actually changes, so assigning the same
                // string does not rebuild the filter.
                if (this.filterText != value)
                {
                    this.filterText = value;
                    this.FilterLocations();
                    this.RaisePropertyChanged("FilterText");
                }
            }
        }

        public double WindowActualWidth
        {
            get
            {
                return this.windowActualWidth;
            }

            set
            {
                if (this.windowActualWidth != value)
                {
                    this.windowActualWidth = value;
                    // The last column gets 90% of the window width as a pixel length; for example,
                    // a width of 800 gives 720.
                    this.LastColumnWidth = new DataGridLength(0.9 * value);
                    this.RaisePropertyChanged("WindowActualWidth");
                }
            }
        }

        public DataGridLength LastColumnWidth
        {
            get
            {
                return this.lastColumnWidth;
            }
            set
            {
                if (this.lastColumnWidth != value)
                {
                    this.lastColumnWidth = value;
                    this.RaisePropertyChanged("LastColumnWidth");
                }
            }
        }

        /// <summary>
        /// Set from the grid's selection. OnOkCommand casts every entry to ConsoleDialogLocation,
        /// so an entry of any other type throws there.
        /// </summary>
        public IList SelectedItems
        {
            get { return this.selectedItems; }
            set
            {
                this.selectedItems = value;
                this.RaisePropertyChanged("SelectedItems");
            }
        }

        public RefileMode RefileMode
        {
            get;
            private set;
        }
        public DataGridSelectionMode SelectionMode
        {
            get { return this.selectionMode; }
            private set
            {
                this.selectionMode = value;
                this.RaisePropertyChanged("SelectionMode");
            }
        }
        #endregion

        #region Command

        /// <summary>
        /// A new RelayCommand is built on every read. It receives the event args so the handler can
        /// mark them handled.
        /// </summary>
        public ICommand RequestBringIntoViewCommand
        {
            get
            {
                return new RelayCommand<RequestBringIntoViewEventArgs>(this.StopAutoScrollOfDataGridColumns);
            }
        }

        public ICommand OKCommand
        {
            get
            {
                return new RelayCommand<object>(this.OnOkCommand);
            }
        }
        #endregion

        #region Private Properties

        /// <summary>
        /// Refreshes the shared manager before returning its list, so every read reloads the
        /// locations.
        /// </summary>
        private ReadOnlyCollection<ConsoleDialogLocation> LocationsCollection
        {
            get
            {
                ConsoleLocationManager.Instance.Refresh();
                return ConsoleLocationManager.Instance.AllLocations;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the already file locations.
        /// </summary>
        /// <param name="alreadyFiledLocations">The already filed locations.</param>
        public void SetAlreadyFiledLocations(List<string> alreadyFiledLocations)
        {
            this.alreadyFiledLocations = alreadyFiledLocations;
        }
        #endregion

        #region Private Methods

        private void FilterLocations()
        {
            // A null separator array splits on whitespace and drops empty entries, so "  tax
            // report " gives two tokens and blank text gives none.
            string[] tokens = this.FilterText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Replacing Filter makes the view re-evaluate every item. The lambda captures the
            // tokens from this call.
            View.Filter = item => this.CheckForMatchInLocation(item, tokens);
        }

        /// <summary>
        /// Every token, upper-cased with the invariant culture, must appear in at least one of
        /// Path, Description or Collection. For example, "tax report" keeps an item whose Path
        /// holds TAX and whose Description holds REPORT, but drops one that lacks REPORT in all
        /// three fields. With no tokens, every item is kept.
        /// </summary>
        private bool CheckForMatchInLocation(object item, string[] tokens)
        {
            if (tokens.Count() >= 1)
            {
                ConsoleDialogLocation location = item as ConsoleDialogLocation;
                bool isMatch = false;
                foreach (string token in tokens)
                {
                    string upperToken = token.ToUpperInvariant();
                    isMatch = location.Path.ToUpper(System.Globalization.CultureInfo.InvariantCulture)
                        .Contains(upperToken) ||
                        location.Description.ToUpper(System.Globalization.CultureInfo.InvariantCulture)
                        .Contains(upperToken) ||
                        location.Collection.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Contains(upperToken);

                    // A token that matches no field is enough to reject the item, so the loop
                    // stops at the first miss.
                    if (!isMatch)
                    {
                        break;
                    }
                }
                return isMatch;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Marking a bring-into-view request as handled when it comes from a cell stops the
        /// DataGrid from scrolling sideways to show a clicked cell. Requests from other sources
        /// pass through.
        /// </summary>
        private void StopAutoScrollOfDataGridColumns(object parameter)
        {
            RequestBringIntoViewEventArgs eventArgs = parameter as RequestBringIntoViewEventArgs;
            if (eventArgs != null)
            {
                DataGridCell dataGridCell = eventArgs.OriginalSource as DataGridCell;

                if (dataGridCell != null)
                {
                    eventArgs.Handled = true;
                }
            }
        }

        private void OnOkCommand(object parameter)
        {
            // In Move mode, both SetAlreadyFiledLocations and SelectedItems must have been set
            // before OK, because both are enumerated here.
            if (this.RefileMode == RefileMode.Move)
            {
                List<ConsoleDialogLocation> selectedLocations = ((IEnumerable)this.SelectedItems).Cast<ConsoleDialogLocation>().ToList();
                List<string> restrictedLocations = this.alreadyFiledLocations.Where(restrictLocation =>
                selectedLocations.Any(selectedLocation => selectedLocation.Path.Equals(restrictLocation, StringComparison.OrdinalIgnoreCase))).ToList();
                // Only the first clashing path is shown. Returning here leaves the dialog open so
                // the user can pick another location.
                if (restrictedLocations.Count > 0)
                {
                    Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show(
                        "Trying to move to the below already filed location. Please select a different location.\n" + restrictedLocations[0],
                        "ValvaRo", Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Error);
                    return;
                }
            }
            Window window = parameter as Window;
            if (window != null)
            {
                // Setting DialogResult on a window shown as a dialog closes it and makes
                // ShowDialog return true. A parameter that is not a Window does nothing.
                window.DialogResult = true;
            }
        }
        #endregion
    }
}
