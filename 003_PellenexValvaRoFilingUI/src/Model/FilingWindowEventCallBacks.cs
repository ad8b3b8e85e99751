namespace Pellenex.ValvaRo.FilingUI.Model
{
  using System.Windows.Controls;
  using System.Windows.Input;

  /// <summary>
  ///   The general evnt callbacks for handling events in the filing dialog.
  /// </summary>
  public class FilingWindowEventCallBacks
  {
    /// <summary>
    /// MouseDoubleClick event callback
    /// </summary>
    /// <param name="parameter">EventArgument</param>
    public static void MouseDoubleClick(MouseButtonEventArgs parameter)
    {
      if (parameter != null)
      {
        var image = parameter.OriginalSource as Image;

        // Only a double-click on the element named "PART_Icon" is marked handled, so double-clicks
        // anywhere else keep their default behaviour.
        if (image != null && image.Name == "PART_Icon")
        {
          parameter.Handled = true;
        }
      }
    }
  }
}
