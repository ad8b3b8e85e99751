/*
 * Shows a dialog of SharePoint import locations, loaded through a view model built from the given
 * API base once the window has loaded. The OK command is enabled only while a location is
 * selected, and it closes the dialog with a true result. Callers then read SelectedImportLocation,
 * or CloudFilingLocations for the whole list.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Pellenex.Wpf.Themes.CustomWindow;
using WpfThemes = Pellenex.Wpf.Themes.CustomWindow;

namespace ValvaRo.BatchCloudFiler
{
    public partial class ImportLocationsWindow : WpfThemes.PellenexWindow
    {
        public static RoutedCommand OkCommand { get; } = new RoutedCommand();

        private readonly ImportLocationsLocationsViewModel _viewModel;

        public ImportLocationsWindow(string apiBase)
        {
            _viewModel = new ImportLocationsLocationsViewModel(apiBase, ImportProtocol.SharePoint);
            DataContext = _viewModel;
            InitializeComponent();
        }

        public ImportLocation SelectedImportLocation => _viewModel.SelectedLocation;
        public ObservableCollection<ImportLocation> CloudFilingLocations => _viewModel.Items;

        public void GetImportLocations()
        {
            _viewModel.GetImportLocations(ImportProtocol.SharePoint);
        }

        private void CanExecuteOkButton(object sender, CanExecuteRoutedEventArgs e)
        {
            // WPF re-checks this as command state changes, so OK stays disabled until the view
            // model reports a selection.
            e.CanExecute = SelectedImportLocation != null;
            e.Handled = true;
        }

        private void ExecuteOkButton(object sender, ExecutedRoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GetImportLocations();
        }
    }
}
