/*
 * Code-behind for the export window. It sets an IndexExporterViewModel as its data context, trims
 * the ribbon's chrome once it loads, and blocks the ribbon's context menu. Each location checkbox
 * change becomes an update of every selected row.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using MmSearch;
using Cyredor.Search;
using Cyredor;

using System.Windows.Controls.Ribbon;
using Pellenex.Wpf.Themes.CustomControls;
using Pellenex.Wpf.Themes.CustomWindow;
using Pellenex.Wpf.Behaviours;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;
using Pellenex.Diagnostics;

namespace ValvaRo.IndexExporter
{
    public partial class IndexExporterWindow : PellenexWindow
    {
        public IndexExporterWindow()
        {
            InitializeComponent();

            this.DataContext = new IndexExporterViewModel();
        }

        /// <summary>
        /// Handles the Loaded event of the ribbon control. Removes the borders and text around the tab section.
        /// </summary> 
        private void Ribbon_Loaded(object sender, RoutedEventArgs e)
        {
            // The exact-type check skips null senders and subclasses of Ribbon.
            if ((null != sender) && (sender.GetType() == typeof(Ribbon)))
            {
                Ribbon ribbonControl = (Ribbon)sender;
                Grid mainGrid = VisualTreeHelper.GetChild(sender as DependencyObject, 0) as Grid;

                if (null != mainGrid)
                {
                    // Giving these rows, and row 1 of the first descendant grid below, zero height
                    // hides the areas around the tabs. The row indexes follow the ribbon's
                    // template layout.
                    mainGrid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Pixel);
                    mainGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);

                    Grid mainRibbonGrid = ribbonControl.GetDescendants<Grid>().FirstOrDefault();
                    mainRibbonGrid.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);

                    foreach (Line line in ribbonControl.GetDescendants<Line>())
                    {
                        line.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void Ribbon_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            UpdateSelectedLocations(true);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateSelectedLocations(false);
        }

        private void UpdateSelectedLocations(bool selected)
        {
            ListView locationsPanel = (ListView)this.FindName("locationsPanel");

            // The checkbox state is applied to all rows selected in the list, not only the one
            // clicked, so several rows can be ticked in one step. Export then uses these Selected
            // values.
            foreach (Location location in locationsPanel.SelectedItems)
            {
                location.Selected = selected;
            }

            // Setting DataContext to null and back makes the list's bindings read each Location
            // again, so the other checkboxes show the new state.
            object backupDataContext = locationsPanel.DataContext;
            locationsPanel.DataContext = null;
            locationsPanel.DataContext = backupDataContext;
        }

    }
}
