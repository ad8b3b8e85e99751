using System.Windows;

namespace Pellenex.SnapnSendLib.Services
{
    /// <summary>
    /// Shows the messages in a message box over the application's main window.
    /// </summary>
    public class MessageService : IMessageService
    {
        private const string Caption = "Snap'n'Send";

        public void ShowMessage(string message)
        {
            Show(message, MessageBoxImage.Information);
        }

        public void ShowWarning(string message)
        {
            Show(message, MessageBoxImage.Warning);
        }

        public void ShowError(string message)
        {
            Show(message, MessageBoxImage.Error);
        }

        private static void Show(string message, MessageBoxImage image)
        {
            Window owner = Application.Current != null ? Application.Current.MainWindow : null;
            if (owner != null && owner.IsVisible)
            {
                MessageBox.Show(owner, message, Caption, MessageBoxButton.OK, image);
            }
            else
            {
                MessageBox.Show(message, Caption, MessageBoxButton.OK, image);
            }
        }
    }
}
