/*
 * Code-behind that builds the list view and sets the injected view model as the data context for
 * its XAML bindings.
 */
using System.Windows.Controls;

using Pellenex.SnapnSend.Modules.MarkupsRepository.ViewModels;

namespace Pellenex.SnapnSend.Modules.MarkupsRepository.Views
{
    /// <summary>
    /// Interaction logic for MarkupItemsView.xaml
    /// </summary>
    public partial class MarkupItemsView : UserControl
    {
        public MarkupItemsView(MarkupItemsViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }
    }
}
