/*
 * Trims a WPF Ribbon's default chrome once it has loaded and stops context menus from opening over
 * it.
 */
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using Pellenex.ValvaRo.Collections.Workflow.View;
using Pellenex.ValvaRo.Collections.Workflow.ViewModel;
using Pellenex.Wpf.Behaviours;
using Pellenex.Wpf.Themes.CustomWindow;

namespace Pellenex.ValvaRo.Collections.Workflow
{
  /// <summary>
  /// Interaction logic for CollectionsRibbonWindow.xaml
  /// </summary>
  public partial class CollectionsRibbonWindow : PellenexWindow
  {
    #region INITIALIZATION

    public CollectionsRibbonWindow()
    {
      InitializeComponent();
    }

    #endregion


    #region RIBBON EVENTS

    private void Ribbon_Loaded(object sender, RoutedEventArgs e)
    {
      // Only an exact Ribbon instance is handled: a subclass fails the type comparison and is left
      // unchanged.
      if (sender == null || sender.GetType() != typeof(System.Windows.Controls.Ribbon.Ribbon))
      {
        return;
      }

      var ribbon = (System.Windows.Controls.Ribbon.Ribbon)sender;

      // The ribbon's first visual child is expected to be a Grid. Its first two rows are collapsed
      // to zero height.
      var grid = VisualTreeHelper.GetChild(sender as DependencyObject, 0) as Grid;

      if (grid != null)
      {
        grid.RowDefinitions[0].Height = new GridLength(0);
        grid.RowDefinitions[1].Height = new GridLength(0);

        var controls = ribbon.GetDescendants<Grid>();
        var control = controls.FirstOrDefault();

        // Requires at least one Grid descendant with at least two row definitions. The second row
        // of the first one found is collapsed.
        control.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);

        var lines = ribbon.GetDescendants<Line>();

        foreach (var l in lines)
        {
          l.Visibility = Visibility.Collapsed;
        }
      }
    }

    private void Ribbon_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      // Marking the event handled keeps any context menu from opening over the ribbon.
      e.Handled = true;
    }

    #endregion
  }
}
