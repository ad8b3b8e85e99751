using System.Windows.Controls;

namespace MmSearch
{
  /// <summary>
  /// Interaction logic for optionsusercontrol.xaml
  /// </summary>
  public partial class OptionsUserControl : UserControl
  {
    /// <summary>
    /// The control has an empty grid; there is nothing to set up beyond the XAML.
    /// </summary>
    public OptionsUserControl()
    {
      InitializeComponent();
    }
  }
}
