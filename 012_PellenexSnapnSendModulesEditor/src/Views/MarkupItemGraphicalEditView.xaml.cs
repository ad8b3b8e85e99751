/*
 * Code-behind for the graphical markup editor. It hands the view's DataContext to its context
 * menu. It also maps the add-item start, update and end handlers to the view model's add, update
 * and commit annotation commands, passing the points gathered so far as model points.
 */
using Pellenex.SnapnSendCustomControlLib.MarkupGraphicalViewEdit;

namespace Pellenex.SnapnSend.Modules.Editor.Views;

/// <summary>
/// MarkupItemGraphicalEditView.xaml 的交互逻辑
/// </summary>

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Pellenex.SnapnSend.Modules.Editor.ViewModels;

public partial class MarkupItemGraphicalEditView : UserControl
{
    public MarkupItemGraphicalEditView()
    {
        InitializeComponent();
    }

    private void ContextMenu_Opened(object sender, RoutedEventArgs e)
    {
        // A context menu opens in its own popup tree and does not inherit the view's DataContext,
        // so it is copied on each opening; a sender that is not a ContextMenu is ignored.
        ContextMenu cm = sender as ContextMenu;

        if (cm != null)
        {
            // transfer the DataContext to ContextMenu's child
            cm.DataContext = this.DataContext;
        }
    }

    /// <summary>
    /// The points clicked so far on the canvas, as the model's points.
    /// </summary>
    private List<Pellenex.SnapnSend.Infrastructure.Models.Point> NewItemPositions()
    {
        // Builds a new list on each call, copying each X and Y from mgec.NewItemPositions into an
        // Infrastructure model Point.
        return mgec.NewItemPositions.Select(p => new Pellenex.SnapnSend.Infrastructure.Models.Point(p.X, p.Y)).ToList();
    }

    private void OnAddNewItemStart(object sender, RoutedEventArgs e)
    {
        MarkupItemEditViewModel viewModel = DataContext as MarkupItemEditViewModel;
        // Nothing runs unless the DataContext is a MarkupItemEditViewModel and the command accepts
        // the points; the list is built twice, once for the check and once for the call.
        if (viewModel != null && viewModel.AddNewAnnotationCommand.CanExecute(NewItemPositions()))
        {
            viewModel.AddNewAnnotationCommand.Execute(NewItemPositions());
        }
    }

    private void OnAddNewItemUpdate(object sender, RoutedEventArgs e)
    {
        MarkupItemEditViewModel viewModel = DataContext as MarkupItemEditViewModel;
        if (viewModel != null && viewModel.UpdateNewAnnotationCommand.CanExecute(NewItemPositions()))
        {
            viewModel.UpdateNewAnnotationCommand.Execute(NewItemPositions());
        }
    }

    private void OnAddNewItemEnd(object sender, RoutedEventArgs e)
    {
        MarkupItemEditViewModel viewModel = DataContext as MarkupItemEditViewModel;
        if (viewModel != null && viewModel.CommitNewAnnotationCommand.CanExecute(NewItemPositions()))
        {
            viewModel.CommitNewAnnotationCommand.Execute(NewItemPositions());
        }
    }
}
