/*
 * Dialog for picking a filing location. The constructor builds the view model for the requested
 * mode and sets it as the DataContext before InitializeComponent, so the XAML bindings resolve
 * against it. The static OK command is enabled only while a location is selected, and running it
 * closes the dialog with a true result. The caller then reads Selected.
 */
namespace Pellenex.ValvaRo.Workflow
{
    using System.Windows;
    using Pellenex.ValvaRo.Locations;
    using System.Windows.Input;
    using Pellenex.Wpf.Themes.CustomWindow;


    public partial class FilingLocationWindow : PellenexWindow
    {
        private FilingLocationViewModel viewModel;

        public FilingLocationWindow(LocationsMode locationsMode = LocationsMode.BatchFiling)
        {
            this.viewModel = new FilingLocationViewModel(locationsMode);
            this.DataContext = this.viewModel;
            
            InitializeComponent();
        }

        // Create raq command for button click
        private static readonly RoutedCommand okCommand = new RoutedCommand();
        // Define property to be accessible for GUI button command object
        public static RoutedCommand OkCommand
        {
            get
            {
                return okCommand;
            }
        }
        public FilingLocation Selected
        {
            get
            {
                return this.viewModel.SelectedLocation;
            }
        }

        private void ExecuteOkButton(object sender, ExecutedRoutedEventArgs e)
        {
            // Assigning DialogResult is valid only when the window was opened with ShowDialog.
            DialogResult = true;
            this.Close();
        }

        private void CanExecuteOkButton(object sender, CanExecuteRoutedEventArgs e)
        {
            // Only allow to click ok if a target location is selected.
            e.CanExecute = this.Selected != null;
            // Marking the event handled stops the query from routing further once the answer is
            // set.
            e.Handled = true;
        }
    }
}
