/*
 * Hosts the append-and-create dialog for an editor. Its view model gets this window, which its
 * close command closes, and acts as the data context for the XAML bindings.
 */
using System.Windows;

using Pellenex.Wpf.Themes.CustomWindow;
using Pellenex.ValvaRo.Workflow;
using Pellenex.ValvaRo.Collections.Workflow.ViewModel;

namespace Pellenex.ValvaRo.Collections.Workflow
{
  /// <summary>
  /// Interaction logic for AppendAndCreateWindow.xaml
  /// </summary>
  public sealed partial class AppendAndCreateWindow : PellenexWindow
  {
    private AppendAndCreateWindowViewModel viewModel;

    #region INITIALIZATION

    public AppendAndCreateWindow(Editor editor)
    {
      this.viewModel = new AppendAndCreateWindowViewModel(this, editor);
      // Assigned before InitializeComponent so bindings built from the XAML find the view model
      // already set.
      this.DataContext = viewModel;

      this.CanMaximize = false;

      InitializeComponent();
    }

    #endregion
  }
}
