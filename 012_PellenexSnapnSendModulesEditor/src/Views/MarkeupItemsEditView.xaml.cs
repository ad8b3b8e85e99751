using System.Windows.Controls;

using Pellenex.SnapnSend.Modules.Editor.ViewModels;

namespace Pellenex.SnapnSend.Modules.Editor.Views;

/// <summary>
/// MarkupItemsEditView.xaml 的交互逻辑
/// </summary>
public partial class MarkupItemsEditView : UserControl
{
    /// <summary>
    /// for unity
    /// </summary>
    /// <param name="viewModel"></param>
    public MarkupItemsEditView(MarkupItemsEditViewModel viewModel)
    {
        // The DataContext is set after InitializeComponent, so bindings in the markup resolve
        // against the injected view model.
        InitializeComponent();
        DataContext = viewModel;
    }
}
