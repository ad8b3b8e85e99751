using System.Windows;

namespace Pellenex.Wpf.Themes.CustomControls.MessageBox
{
    /// <summary>
    /// The product's message box.
    /// </summary>
    public static class CustomMessageBox
    {
        /// <summary>
        /// Shows the message with OK, or OK and Cancel when <paramref name="okCancel"/> is set; true when OK is chosen.
        /// </summary>
        public static bool Show(string message, bool closeBtn, bool okCancel, bool dsblCheckBox, string title = null, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            var buttons = okCancel ? MessageBoxButton.OKCancel : MessageBoxButton.OK;
            return System.Windows.MessageBox.Show(message, title ?? string.Empty, buttons, (MessageBoxImage)icon) == MessageBoxResult.OK;
        }

        public static bool Show(string message, bool closeBtn, string title, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            return Show(message, closeBtn, false, false, title, icon);
        }

        /// <summary>
        /// Shows the message with OK; true when OK is chosen.
        /// </summary>
        public static bool Show(string message, string title, MessageBoxIcon icon = MessageBoxIcon.None)
        {
            return Show(message, MessageBoxButton.OK, title, icon);
        }

        /// <summary>
        /// Shows the message with the given buttons; true when OK or Yes is chosen.
        /// </summary>
        public static bool Show(string message, MessageBoxButton buttons, string title, MessageBoxIcon icon)
        {
            var result = System.Windows.MessageBox.Show(message, title ?? string.Empty, buttons, (MessageBoxImage)icon);
            return result == MessageBoxResult.OK || result == MessageBoxResult.Yes;
        }
    }
}
