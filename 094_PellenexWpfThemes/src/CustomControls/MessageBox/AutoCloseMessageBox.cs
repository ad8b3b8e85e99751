using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Pellenex.Wpf.Themes.CustomControls.MessageBox
{
    /// <summary>
    /// A message box with OK that closes itself after the given time.
    /// </summary>
    public static class AutoCloseMessageBox
    {
        public static void Show(string text, string caption, int milliseconds)
        {
            var window = new Window { Title = caption ?? string.Empty, SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            var panel = new StackPanel { Margin = new Thickness(12) };
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            ok.Click += (sender, e) => window.Close();
            panel.Children.Add(new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 });
            panel.Children.Add(ok);
            window.Content = panel;
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            timer.Tick += (sender, e) => { timer.Stop(); window.Close(); };
            timer.Start();
            window.ShowDialog();
            timer.Stop();
        }
    }
}
