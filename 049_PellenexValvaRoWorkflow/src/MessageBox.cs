/*
 * A modal WPF message window showing a caption and text. Its constructor is private, so the static
 * ShowDialog is the only way to create one.
 */
using System.Windows;
using System.Windows.Input;

namespace Pellenex.ValvaRo.Workflow
{
  /// <summary>
  /// Interaction logic for MessageBox.xaml
  /// </summary>
  public partial class MessageBox : Window
  {
    /// <summary>
    /// Static, so every window shares one command object.
    /// </summary>
    private static readonly RoutedCommand closeCommand = new RoutedCommand();

    public static RoutedCommand CloseCommand
    {
      get { return MessageBox.closeCommand; }
    }

    private MessageBox(string caption, string messageText)
    {
      // Must run before messageBoxText is used, because it creates that element.
      this.InitializeComponent();

      this.Title = caption;
      this.messageBoxText.Text = messageText;
    }

    public static void ShowDialog(Window owner, string caption, string messageBoxText)
    {
      var messageBox = new MessageBox(caption, messageBoxText)
      {
        Owner = owner,
        ShowInTaskbar = true
      };

      // Blocks until the window closes, and the result is discarded.
      messageBox.ShowDialog();
    }

    private void ExecuteCloseButton(object sender, ExecutedRoutedEventArgs e)
    {
      this.Close();
    }

    private void CanExecuteCloseButton(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
      // Stops the query from routing further, so closing is always enabled.
      e.Handled = true;
    }
  }
}
