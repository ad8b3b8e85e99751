/*
 * Code-behind for the folder browser window. It forwards tree expansion to the view model's
 * ItemExpandedCommand and copies the tree's selected node into SelectedItem. Both handlers require
 * DataContext to be an OutlookBrowserViewModel.
 */
using Pellenex.Wpf.Themes.CustomWindow;
using System.Windows;

namespace ValvaRo.LocationsStatus.Utilities
{

    public partial class OutlookBrowser : PellenexWindow
    {
        public OutlookBrowser()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A folder's subfolders are loaded when it is expanded.
        /// </summary>
        private void OnItemExpanded(object sender, RoutedEventArgs e)
        {
            ((OutlookBrowserViewModel)this.DataContext).ItemExpandedCommand.Execute(e);
        }

        /// <summary>
        /// A selection that is not an OutlookTreeNode sets SelectedItem to null.
        /// </summary>
        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((OutlookBrowserViewModel)this.DataContext).SelectedItem = e.NewValue as OutlookTreeNode;
        }
    }
}
