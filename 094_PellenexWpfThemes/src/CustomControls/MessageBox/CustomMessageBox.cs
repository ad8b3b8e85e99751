using System.Windows;
using System.Windows.Controls;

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
    
        /// <summary>
        /// Shows the message with the given buttons and, when <paramref name="checkBoxVisibility"/> is Visible, a
        /// "Don't ask again" check box whose state is written back to <paramref name="dontAskAgain"/>; true when OK
        /// or Yes is chosen.
        /// </summary>
        public static bool Show(string message, ref bool dontAskAgain, MessageBoxButton buttons, string title, Visibility checkBoxVisibility, MessageBoxIcon icon)
        {
            var window = new Window { Title = title ?? string.Empty, SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            var panel = new StackPanel { Margin = new Thickness(12) };
            var checkBox = new CheckBox { Content = "Don't ask again", IsChecked = dontAskAgain, Visibility = checkBoxVisibility, Margin = new Thickness(0, 12, 0, 0) };
            var buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            bool yesNo = buttons == MessageBoxButton.YesNo || buttons == MessageBoxButton.YesNoCancel;
            var accept = new Button { Content = yesNo ? "Yes" : "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(0, 0, 6, 0) };
            accept.Click += (sender, e) => window.DialogResult = true;
            buttonPanel.Children.Add(accept);
            if (buttons != MessageBoxButton.OK)
            {
                buttonPanel.Children.Add(new Button { Content = yesNo ? "No" : "Cancel", IsCancel = true, MinWidth = 75 });
            }

            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 });
            panel.Children.Add(checkBox);
            panel.Children.Add(buttonPanel);
            window.Content = panel;
            bool result = window.ShowDialog() == true;
            dontAskAgain = checkBox.IsChecked == true;
            return result;
        }
    }
}
