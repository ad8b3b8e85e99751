/*
 * Code-behind for a ribbon-based edit view. Once the ribbon loads, it collapses the top two rows
 * of the ribbon's root template grid, and it stops the ribbon's context menu from opening.
 */
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;


using System.Windows.Controls.Ribbon;

namespace Pellenex.SnapnSend.Modules.Editor.Views;

/// <summary>
    /// MarkupItemEditView.xaml 的交互逻辑
    /// </summary>
    /// 

    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

public partial class MarkupItemEditView : UserControl
        {
        public MarkupItemEditView()
        {
        InitializeComponent();
        }
        private void Ribbon_Loaded(object sender, RoutedEventArgs e)
        {
            // The ribbon's first visual child is expected to be a Grid; if it is not, the cast
            // yields null and the ribbon is left unchanged.
            Grid ribbonGrid = VisualTreeHelper.GetChild(sender as Ribbon, 0) as Grid;

            if (ribbonGrid != null)
            {
                // A height of zero hides the row, and this needs the grid to define at least two
                // rows or the indexer throws.
                ribbonGrid.RowDefinitions[0].Height = new GridLength(0);

                // disable popup grid
                ribbonGrid.RowDefinitions[1].Height = new GridLength(0);

            }

        }
        private void Ribbon_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Disable the context menu
            e.Handled = true;

        }

    }
