using System.Windows.Controls;
using System.Windows.Input;

namespace MmSearch
{
  /// <summary>
  /// Interaction logic for optionsusercontrol.xaml
  /// </summary>
  public partial class OptionsUserControl : UserControl
  {
    public OptionsUserControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Hands a double-click to the view model's command, which collapses the panel when the
    /// click lands on a border.
    /// </summary>
    private void OptionsUserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      ((OptionsUserControlViewModel)DataContext).DoubleClickCommand.Execute(e);
    }
  }
}
