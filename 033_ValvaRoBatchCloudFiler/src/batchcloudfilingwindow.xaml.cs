/*
 * Code-behind for the batch filing window, which hands nearly every action to a
 * BatchCloudFilingViewModel that it creates and makes the DataContext. Routed commands call into
 * the view model, while their CanExecute handlers gate them on sign-in state, a running migration
 * and the selected batch. Authentication runs when the window loads and again on demand, with
 * results shown in message boxes. Row checkboxes pass their row index to the view model, and the
 * header check-all box is kept in three-state sync with the rows.
 */
using ValvaRo.Authentication;
using ValvaRo.SharePoint.REST;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Pellenex.Wpf.Themes.CustomWindow;
using System.Diagnostics;
using System.Windows.Controls;

namespace ValvaRo.BatchCloudFiler
{
    /// <summary>
    /// Interaction logic for BatchCloudFilingWindow.xaml
    /// </summary>
    public sealed partial class BatchCloudFilingWindow : PellenexWindow
    {
        /// <summary>
        /// The view model behind every handler here; it is also the DataContext, so XAML bindings
        /// and this code see the same state.
        /// </summary>
        BatchCloudFilingViewModel _viewModel;

        // Commands
        public static RoutedCommand StartStopMigrationCommand { get; } = new RoutedCommand();
        public static RoutedCommand GenerateReportCommand { get; } = new RoutedCommand();
        public static RoutedCommand AuthCommand { get; } = new RoutedCommand();
        public static RoutedCommand AddBatchCommand { get; } = new RoutedCommand();
        public static RoutedCommand ToggleDetailsCommand { get; } = new RoutedCommand();

        /// <summary>
        /// The view model is created, hooked and set as DataContext before InitializeComponent, so
        /// bindings made while the XAML loads already find their source.
        /// </summary>
        public BatchCloudFilingWindow()
        {
            // Load ViewModel
            _viewModel = new BatchCloudFilingViewModel();
            _viewModel.BackgroundWorkerCompleted += Migration_BackgroundWorkerCompleted;
            DataContext = _viewModel;

            InitializeComponent();
        }

        /// <summary>
        /// Builds the window the same way as the parameterless constructor; args is not read.
        /// </summary>
        public BatchCloudFilingWindow(string[] args)
        {
            // Load ViewModel
            _viewModel = new BatchCloudFilingViewModel();
            _viewModel.BackgroundWorkerCompleted += Migration_BackgroundWorkerCompleted;
            DataContext = _viewModel;

            InitializeComponent();
        }

        /// <summary>
        /// Accepts a redirection URL only when its scheme is https, so an http URL gives false; new
        /// Uri throws on a relative or malformed string rather than returning false.
        /// </summary>
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            bool result = false;

            Uri redirectionUri = new(redirectionUrl);
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Flips the selected batch's details between Visible and Collapsed, with any other state
        /// becoming Visible, then refreshes the grid so the row redraws; a batch must be selected.
        /// </summary>
        private void ExecuteToggleDetailsButton(object sender, ExecutedRoutedEventArgs args)
        {
            if (_viewModel.SelectedBatch.BatchDetailsVisibility == Visibility.Visible)
                _viewModel.SelectedBatch.BatchDetailsVisibility = Visibility.Collapsed;
            else
                _viewModel.SelectedBatch.BatchDetailsVisibility = Visibility.Visible;
            _viewModel.RefreshDataGrid();
        }

        private void ExecuteAuthButton(object sender, ExecutedRoutedEventArgs args)
        {
            Authenticate();
        }

        private void ExecuteAddBatchButton(object sender, ExecutedRoutedEventArgs args)
        {
            _viewModel.AddBatch();
        }

        /// <summary>
        /// An ApiBaseResult with HasError shows its message as an error; without an error, a
        /// non-blank message is still shown as a warning, and a blank one shows nothing.
        /// </summary>
        private void Authenticate()
        {
            ApiBaseResult error = _viewModel.Authenticate();

            if (error.HasError)
            {
                CustomMessageBox.Show(error.Message, true, false, true, "Authentication Issue", MessageBoxIcon.Error);
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(error.Message))
                {
                    CustomMessageBox.Show(error.Message, true, false, true, "Authentication Message", MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Unticks the header check-all box once the view model reports that its background work
        /// has finished.
        /// </summary>
        private void Migration_BackgroundWorkerCompleted(object sender, EventArgs e)
        {
            checkBoxAll.IsChecked = false;
        }

        /// <summary>
        /// The batch returned by SetBatchesForMigration becomes the grid's selected item; the
        /// discard only drops the value of the assignment expression.
        /// </summary>
        private void ExecuteStartStopMigrationButton(object sender, ExecutedRoutedEventArgs e)
        {
            _ = BatchDataGrid.SelectedItem = _viewModel.SetBatchesForMigration(); // Must be completed first else _viewModel.StartStopMigration()
                                                                                  // Will throw a null exception.
            _viewModel.StartStopMigration();
        }

        private void ExecuteGenerateReportButton(object sender, ExecutedRoutedEventArgs e)
        {
            _viewModel.GenerateReport();
        }

        /// <summary>
        /// Adding batches needs a signed-in user and no migration running; Handled stops the query
        /// from routing further.
        /// </summary>
        private void CanExecuteAddBatchButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_viewModel.MigrationInProgress && _viewModel.Authenticated;
            e.Handled = true;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the test reads Authenticated and (unfinished
        /// selected batch or any ticked batch): with nothing selected but one batch ticked, the
        /// button is enabled.
        /// </summary>
        private void CanExecuteMigrateButton(object sender, CanExecuteRoutedEventArgs e)
        {
            // Signed in, and an unfinished batch selected or a batch ticked for migration.
            e.CanExecute = _viewModel.Authenticated && (_viewModel.SelectedBatch != null && _viewModel.SelectedBatch.Status != BatchStatus.Complete ||
                _viewModel.BatchesForMigration.Count > 0);
            e.Handled = true;
        }

        /// <summary>
        /// Reports need no running migration, a selected batch, and at least one of its migrations
        /// with a status other than None.
        /// </summary>
        private void CanExecuteGenerateReportButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !_viewModel.MigrationInProgress && _viewModel.SelectedBatch != null && _viewModel.SelectedBatch.MigrationList.Count(m => m.Status != MigrationStatus.None) > 0;
            e.Handled = true;
        }

        /// <summary>
        /// Signs in as soon as the window has loaded, so any message box appears over a window that
        /// is already shown.
        /// </summary>
        private void PellenexWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Authenticate();
        }

        #region Ellipsis Button

        /// <summary>
        /// Builds a new context menu on every left-button release over the ellipsis, with each
        /// item's enabled state read from the selected batch and the migration state at that
        /// moment.
        /// </summary>
        private void Ellipsis_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MenuItem exploreDestinationButton = new()
            {
                Header = "Explore Destination...",
                IsEnabled = !string.IsNullOrEmpty(_viewModel.SelectedBatch.ImportLocation),
            };
            exploreDestinationButton.Click += ExploreDestination_Click;

            MenuItem editBatchButton = new()
            {
                Header = "Edit Batch...",
                IsEnabled = _viewModel.SelectedBatch.Status == BatchStatus.New,
            };
            editBatchButton.Click += EditBatch_Click;

            MenuItem openReportButton = new()
            {
                Header = "Open Report...",
                IsEnabled = !_viewModel.MigrationInProgress && _viewModel.SelectedBatch != null && _viewModel.SelectedBatch.Status == BatchStatus.Complete
            };
            openReportButton.Click += OpenReport_Click;

            MenuItem removeBatchButton = new()
            {
                Header = "Remove Batch",
                IsEnabled = !_viewModel.MigrationInProgress && _viewModel.SelectedBatch != null
            };
            removeBatchButton.Click += RemoveBatch_Click;

            ContextMenu contextMenu = new()
            {
            };
            contextMenu.Items.Add(exploreDestinationButton);
            contextMenu.Items.Add(editBatchButton);
            contextMenu.Items.Add(openReportButton);
            contextMenu.Items.Add(removeBatchButton);

            // Opening the menu in code shows it at once; it is not attached to any control as that
            // control's ContextMenu.
            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// Passes the batch's import location to Process.Start, skipping a null or empty one.
        /// </summary>
        private void ExploreDestination_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(_viewModel.SelectedBatch.ImportLocation))
            {
                System.Diagnostics.Process.Start(_viewModel.SelectedBatch.ImportLocation);
            }
        }

        private void EditBatch_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.EditBatch();
        }

        /// <summary>
        /// Opening a report goes through the same GenerateReport call as the report command.
        /// </summary>
        private void OpenReport_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.GenerateReport();
        }

        /// <summary>
        /// The batch and its migrations are removed, and the progress elements cleared, only when
        /// the confirmation box returns true.
        /// </summary>
        private void RemoveBatch_Click(object sender, RoutedEventArgs e)
        {
            bool removeBatch = CustomMessageBox.Show("Are you sure you want to delete this batch?\nThis action is irreversible.", MessageBoxButton.YesNo, "Delete Batch", MessageBoxIcon.Warning);

            if (removeBatch)
            {
                _viewModel.RemoveBatchAndMigrations();
                _viewModel.ClearProgressElements();
            }
        }

        #endregion

        #region Check All Checkbox

        /// <summary>
        /// Maps the header box's three states: ticked sets CheckAll; unticked clears it and resets
        /// the grid; the indeterminate state a click can reach is forced back to unticked and
        /// clears CheckAll without resetting the grid.
        /// </summary>
        private void SelectAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox currentCheckbox = (CheckBox)sender;
            if (currentCheckbox.IsChecked == true)
            {
                _viewModel.CheckAll = true;
            }
            else if (currentCheckbox.IsChecked == false)
            {
                _viewModel.CheckAll = false;
                _viewModel.ResetToDefaultDataGrid();
            }
            else
            {
                currentCheckbox.IsChecked = false;
                _viewModel.CheckAll = false;
            }
        }

        #endregion

        #region Close Button

        /// <summary>
        /// Shuts down the whole application rather than closing only this window.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        #endregion

        #region Checkbox DataGrid

        /// <summary>
        /// Finds the row holding the clicked checkbox and passes its index in the grid's Items,
        /// with the new ticked value, to the view model; the header box is recomputed whether or
        /// not a row was found.
        /// </summary>
        private void CheckBox_CheckedState(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox cb && FindParent<DataGridRow>(cb) is DataGridRow dgr)
            {
                int rowIndex = BatchDataGrid.Items.IndexOf(dgr.Item);
                _viewModel.CheckBatch(rowIndex, cb.IsChecked.Value);
            }

            UpdateCheckAllCheckboxState();
        }

        /// <summary>
        /// Walks up the visual tree starting at the child's parent, so the child itself is never
        /// returned, and gives the first ancestor of type T, or null when the root is reached
        /// without a match.
        /// </summary>
        public static T FindParent<T>(DependencyObject child)
            where T : DependencyObject
        {
            // get parent
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);
            while (parentObject != null && parentObject is not T)
                parentObject = VisualTreeHelper.GetParent(parentObject);

            return (T)parentObject;
        }

        /// <summary>
        /// Only batches with an enabled checkbox count: all unticked gives false, all ticked true,
        /// and a mix null (indeterminate). With no enabled batches both All tests are true, and
        /// allFalse is checked first, so the box ends up unticked.
        /// </summary>
        private void UpdateCheckAllCheckboxState()
        {
            List<bool> batchesCheckboxResults = new List<bool>();

            foreach (Batch batch in BatchDataGrid.Items)
            {
                if (batch.IsCheckboxEnabled)
                    batchesCheckboxResults.Add(batch.IsSelectedForMigration);
            }

            bool allFalse = batchesCheckboxResults.All(cb => cb == false);
            bool allTrue = batchesCheckboxResults.All(cb => cb == true);
            bool mixedStates = !allFalse && !allTrue;

            if (allFalse)
                checkBoxAll.IsChecked = false;
            else if (allTrue)
                checkBoxAll.IsChecked = true;
            else
                checkBoxAll.IsChecked = null;
        }

        #endregion

        #region Filter TextBox

        /// <summary>
        /// Clears the grey placeholder text on focus, matching it case-insensitively, and switches
        /// to black for typing.
        /// </summary>
        private void FilterTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;

            if (string.Equals(textBox.Text, "Filter batches", StringComparison.OrdinalIgnoreCase))
            {
                textBox.Text = string.Empty;
                textBox.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Puts the grey placeholder back when the box is left blank or holds only whitespace.
        /// </summary>
        private void FilterTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;

            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                textBox.Text = "Filter batches";
                textBox.Foreground = Brushes.Gray;
            }
        }

        #endregion

    }
}
