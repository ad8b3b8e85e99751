using System.Windows;

namespace Pellenex.ValvaRo.Collections
{
  /// <summary>
  /// Interaction logic for CollectionsWindow.xaml
  /// </summary>
  public sealed partial class CollectionsWindow : Window
  {
    /// <summary>
    /// Plain window whose content is defined entirely in its XAML.
    /// </summary>
    public CollectionsWindow()
    {
      InitializeComponent();
    }
  }
}
