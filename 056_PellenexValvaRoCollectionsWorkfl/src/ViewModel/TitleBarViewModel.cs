/*
 * Backs a custom window title bar: it exposes window-state, drag, help and exit commands, the
 * visibility flags for the caption buttons, and the title and icon text. The commands change the
 * wrapped Window through the WindowState property. That property writes to the window, raises a
 * notification and recomputes the maximize and restore flags with UpdateControlBox. Closing goes
 * through Close, which first raises WindowClosing so a subscriber can cancel, and only then sets
 * the window's DialogResult. The controlBox flag given at construction decides whether minimize,
 * maximize and restore are offered at all.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Pellenex.ValvaRo.Collections.Utilities;

namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    public class TitleBarViewModel : BindableObject
    {
        /// <summary>
        /// Only the constructors that take a Window set this field; the commands, WindowState and
        /// Close all act on it.
        /// </summary>
        private readonly Window window;

        private string titleText;

        private bool maximizeBox;

        private bool minimizeBox;

        private bool restoreBox;

        private bool helpBox;

        private bool closeBox;

        /// <summary>
        /// When false, UpdateControlBox hides the minimize, maximize and restore buttons.
        /// </summary>
        private bool controlBox;

        /// <summary>
        /// Sets the flags that do not depend on window state: minimize follows controlBox, while
        /// help and close are always shown.
        /// </summary>
        public TitleBarViewModel(string title, bool controlBox)
        {
            this.controlBox = controlBox;

            this.ApplicationName = title;

            this.MinimizeBox = controlBox;

            this.HelpBox = true;

            this.CloseBox = true;
        }

        /// <summary>
        /// Chains to the title-only constructor, copies the title onto the window, then derives
        /// maximize and restore from the window's current state. For example, a window created
        /// Maximized starts with RestoreBox true and MaximizeBox false.
        /// </summary>
        public TitleBarViewModel(Window window, string title, bool controlBox)
            : this(title, controlBox)
        {
            this.window = window;
            this.window.Title = title;

            this.UpdateControlBox(window.WindowState);
        }

        /// <summary>
        /// Adds the icon source on top of the window constructor's setup.
        /// </summary>
        public TitleBarViewModel(Window window, string iconSource, string title, bool controlBox)
            : this(window, title, controlBox)
        {
            this.IconSource = iconSource;
        }

        /// <summary>
        /// Raised by Close before the result is set; a handler that sets Cancel to true keeps the
        /// window open.
        /// </summary>
        public event CancelEventHandler WindowClosing;

        public ICommand DoubleClickCommand
        {
            get
            {
                return new RelayCommand<object>(
                    parameter =>
                        {
                            // Toggles between Maximized and Normal; a Minimized window is left as
                            // it is. The log entry is written in every case.
                            if (this.WindowState == WindowState.Maximized)
                            {
                                this.WindowState = WindowState.Normal;
                            }
                            else
                            {
                                if (this.WindowState == WindowState.Normal)
                                {
                                    this.WindowState = WindowState.Maximized;
                                }
                            }

                            Utilities.CollectionLogger.Instance.Log("Setting Window State", string.Empty, Diagnostics.ReportLevelType.Detail);
                        });
            }
        }

        public ICommand DragCommand
        {
            get
            {
                return new RelayCommand<object>(
                    parameter =>
                    {
                        // Window.DragMove throws if the left mouse button is not pressed when this
                        // command runs.
                        this.window.DragMove();
                    });
            }
        }

        public ICommand MinimizeCommand
        {
            get
            {
                return new RelayCommand<object>(
                    parameter => { this.WindowState = WindowState.Minimized; });
            }
        }

        public ICommand MaximizeCommand
        {
            get
            {
                return new RelayCommand<object>(parameter => { this.WindowState = WindowState.Maximized; });
            }
        }

        public ICommand RestoreCommand
        {
            get
            {
                return new RelayCommand<object>(parameter => { this.WindowState = WindowState.Normal; });
            }
        }

        public ICommand ExitCommand
        {
            get
            {
                // The log entry is written each time the property is read, not when the command
                // executes.
                Utilities.CollectionLogger.Instance.Log("Exiting collections", string.Empty, Diagnostics.ReportLevelType.Detail);

                // Passes false as the result, so a dialog closed this way reports false unless a
                // WindowClosing handler cancels.
                return new RelayCommand<object>(parameter => { this.Close(false); });
            }
        }

        public ICommand HelpCommand
        {
            get
            {
                return new RelayCommand<object>(
                    parameter =>
                        {
                            // Opens a fixed help topic through the shared menu helper.
                            Common.Menu.Invoke.OpenHelpTopicLink("h_locations");
                        });
            }
        }

        public string IconSource { get; private set; }

        public string ApplicationName { get; private set; }

        public string TitleText
        {
            get
            {
                return this.titleText;
            }

            set
            {
                this.titleText = value;
                this.RaisePropertyChanged("TitleText");
            }
        }

        public WindowState WindowState
        {
            get
            {
                return this.window.WindowState;
            }

            // The window is changed before the notification, and the buttons are recomputed last,
            // so bindings see the new state together with matching flags.
            set
            {
                this.window.WindowState = value;
                this.RaisePropertyChanged("WindowState");

                this.UpdateControlBox(value);
            }
        }

        public bool MaximizeBox
        {
            get
            {
                return this.maximizeBox;
            }

            set
            {
                this.maximizeBox = value;
                this.RaisePropertyChanged("MaximizeBox");
            }
        }

        public bool MinimizeBox
        {
            get
            {
                return this.minimizeBox;
            }

            set
            {
                this.minimizeBox = value;
                this.RaisePropertyChanged("MinimizeBox");
            }
        }

        public bool RestoreBox
        {
            get
            {
                return this.restoreBox;
            }

            set
            {
                this.restoreBox = value;
                this.RaisePropertyChanged("RestoreBox");
            }
        }

        public bool HelpBox
        {
            get
            {
                return this.helpBox;
            }

            set
            {
                this.helpBox = value;
                this.RaisePropertyChanged("HelpBox");
            }
        }

        public bool CloseBox
        {
            get
            {
                return this.closeBox;
            }

            set
            {
                this.closeBox = value;
                this.RaisePropertyChanged("CloseBox");
            }
        }

        /// <summary>
        /// Closes the window with the given result unless a handler of <see cref="WindowClosing"/> cancels it.
        /// </summary>
        /// <param name="dialogResult">The dialog result to set on the window.</param>
        public void Close(bool? dialogResult)
        {
            // Setting DialogResult closes a window opened with ShowDialog; WPF throws if the
            // window was not shown that way.
            if (!this.OnClosing())
            {
                this.window.DialogResult = dialogResult;
            }
        }

        private void UpdateControlBox(WindowState windowState)
        {
            if (this.controlBox)
            {
                // Normal and Minimized offer maximize, and Maximized offers restore; exactly one
                // of the two is shown. For example, after MaximizeCommand, MaximizeBox is false
                // and RestoreBox is true.
                this.MaximizeBox = windowState == WindowState.Normal || windowState == WindowState.Minimized;
                this.RestoreBox = !this.MaximizeBox;
            }
            else
            {
                // Without a control box, all three state buttons are hidden, including minimize
                // set by the constructor.
                this.MaximizeBox = false;
                this.RestoreBox = false;
                this.MinimizeBox = false;
            }
        }

        private bool OnClosing()
        {
            // Copying the handler to a local means the null check and the call use the same
            // delegate.
            CancelEventHandler handler = this.WindowClosing;

            var args = new CancelEventArgs();

            if (handler != null)
            {
                handler(this, args);
            }

            // Cancel stays false when nobody subscribes, so Close goes ahead.
            return args.Cancel;
        }
    }
}
