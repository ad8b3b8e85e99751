/*
 * Code-behind for the text markup edit view, which only loads its XAML layout when constructed.
 */
using System.Windows.Controls;

using Pellenex.SnapnSendCustomControlLib.MarkupTextViewEdit;

namespace Pellenex.SnapnSend.Modules.Editor.Views;

/// <summary>
/// MarkupItemTextEditView.xaml 的交互逻辑
/// </summary>
public partial class MarkupItemTextEditView : UserControl
{
    public MarkupItemTextEditView()
    {
        InitializeComponent();
    }
}
