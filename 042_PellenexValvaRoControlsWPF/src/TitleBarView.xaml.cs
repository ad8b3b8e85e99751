/*
 * Code-behind for a custom title bar that drives its hosting window. Four static routed commands
 * have execute handlers that minimize, maximize or close the window or raise ShowHelp. Their
 * can-execute handlers always allow them, and every handler marks its event handled. Boolean and
 * string properties show, hide or fill the logo, title, minimize and help elements. The host
 * window is looked up on first use and cached, and a left mouse press on the bar drags it.
 */
#pragma warning disable 1591

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Pellenex.ValvaRo.Controls.Wpf
{
    public partial class TitleBarView : UserControl
    {
        private Window window;
        /// <summary>
        /// Being static, one command object per action serves every TitleBarView, so bindings in
        /// different title bars share the same command.
        /// </summary>
        private static readonly RoutedCommand minimizeCommand = new RoutedCommand();
        private static readonly RoutedCommand maximizeCommand = new RoutedCommand();
        private static readonly RoutedCommand exitCommand = new RoutedCommand();
        private static readonly RoutedCommand helpCommand = new RoutedCommand();
        public TitleBarView()
        {
            InitializeComponent();
        }

        public event EventHandler ShowHelp;

        public static RoutedCommand MinimizeCommand
        {
            get
            {
                return minimizeCommand;
            }
        }

        public static RoutedCommand MaximizeCommand
        {
            get
            {
                return maximizeCommand;
            }
        }

        public static RoutedCommand ExitCommand
        {
            get
            {
                return exitCommand;
            }
        }

        public static RoutedCommand HelpCommand
        {
            get
            {
                return helpCommand;
            }
        }

        /// <summary>
        /// False collapses the logo so it takes no layout space. MinimizeBox and HelpBox use Hidden
        /// instead, which keeps their space.
        /// </summary>
        public bool TitleLogo
        {
            get
            {
                return this.titleLogo.Visibility == Visibility.Visible;
            }
            set
            {
                this.titleLogo.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string Title
        {
            get
            {
                // Assumes the label's Content is a string or null; any other content fails the
                // cast.
                return (string)this.TitleText.Content;
            }
            set
            {
                this.TitleText.Content = value;
            }
        }

        public string HelpToolTip
        {
            get
            {
                return (string)this.helpButton.ToolTip;
            }
            set
            {
                this.helpButton.ToolTip = value;
            }
        }

        public bool MinimizeBox
        {
            get
            {
                return this.minimizeBox.Visibility == Visibility.Visible;
            }
            set
            {
                this.minimizeBox.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public bool HelpBox
        {
            get
            {
                return this.helpButton.Visibility == Visibility.Visible;
            }
            set
            {
                this.helpButton.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                // The separator copies the button's visibility, so the two appear and disappear
                // together.
                this.helpSeparator.Visibility = this.helpButton.Visibility;
            }
        }

        /// <summary>
        /// Resolved from Parent on first access and kept afterwards, so a title bar moved to
        /// another window would still act on the first one.
        /// </summary>
        private Window Window
        {
            get
            {
                if (this.window == null)
                {
                    this.window = Window.GetWindow(this.Parent);
                }
                return this.window;
            }
        }

        private void ExecuteMinimizeButton(object sender, ExecutedRoutedEventArgs e)
        {
            this.Window.WindowState = WindowState.Minimized;
            e.Handled = true;
        }

        private void CanExecuteMinimizeButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void ExecuteMaximizeButton(object sender, ExecutedRoutedEventArgs e)
        {
            // Sets Maximized whatever the current state is; it does not restore a window that is
            // already maximized.
            this.Window.WindowState = WindowState.Maximized;
            e.Handled = true;
        }

        private void CanExecuteMaximizeButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void ExecuteExitButton(object sender, ExecutedRoutedEventArgs e)
        {
            this.Window.Close();
            e.Handled = true;
        }

        private void CanExecuteExitButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void ExecuteHelpButton(object sender, ExecutedRoutedEventArgs e)
        {
            // Copying the delegate to a local before the null check means a handler removed in
            // between cannot leave a null to call. The command's sender and arguments are passed
            // on as the event's.
            EventHandler handler = this.ShowHelp;
            if (handler != null)
            {
                handler(sender, e);
            }
            e.Handled = true;
        }

        private void CanExecuteHelpButton(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void TitleBarView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which this left-button-down handler
            // provides; the window follows the mouse until the button is released.
            this.Window.DragMove();
        }
    }
}
