using Pellenex.SnapnSendCustomControlLib.MarkupGraphicalViewEdit;

namespace Pellenex.SnapnSend.Modules.Editor.Views;

/// <summary>
/// MarkupItemGraphicalEditView.xaml 的交互逻辑
/// </summary>

using System.Windows;
using System.Windows.Controls;

public partial class MarkupItemGraphicalEditView : UserControl
{
    public MarkupItemGraphicalEditView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// A ContextMenu opens in its own popup outside the visual tree, so it does not inherit the
    /// view's DataContext.
    /// </summary>
    private void ContextMenu_Opened(object sender, RoutedEventArgs e)
    {
        ContextMenu cm = sender as ContextMenu;

        // Ignores senders that are not a ContextMenu.
        if (cm != null)
        {
            // transfer the DataContext to ContextMenu's child
            cm.DataContext = this.DataContext;
        }
    }
}
