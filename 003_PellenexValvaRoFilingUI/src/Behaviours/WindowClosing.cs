using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Pellenex.ValvaRo.FilingUI.Behaviours
{
    /// <summary>
    /// Provides attached behaviour to simulate the Window Closing event
    /// </summary>
    public static class WindowClosing
    {
        /// <summary>
        /// The DependencyProperty for the ClosingCommand
        /// </summary>
        public static readonly DependencyProperty OnClosingCommandProperty =
            DependencyProperty.RegisterAttached(
            "OnClosing", typeof(ICommand), typeof(WindowClosing), new FrameworkPropertyMetadata(null, OnWindowClosing));

        /// <summary>
        /// Setter for attached dependency property
        /// </summary>
        /// <param name="target">Element to set property on</param>
        /// <param name="value">Value to set</param>
        public static void SetOnClosing(DependencyObject target, ICommand value)
        {
            target.SetValue(OnClosingCommandProperty, value);
        }

        /// <summary>
        /// Getter for attached dependency property
        /// </summary>
        /// <param name="target">Element to retrieve property from</param>
        /// <returns>Returns the command to execute</returns>
        public static ICommand GetOnClosing(DependencyObject target)
        {
            return (ICommand)target.GetValue(OnClosingCommandProperty);
        }

        /// <summary>
        /// Attaches or removes the event based on the flag - provides support for unit testing as well
        /// </summary>
        /// <param name="target">Target window</param>
        /// <param name="e">Event argument</param>
        private static void OnWindowClosing(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var window = target as Window;

            if (window != null)
            {
                // The handler is attached only when a command is first set and removed only when
                // it is cleared. Swapping one command for another keeps the single existing
                // subscription.
                if (e.NewValue != null && e.OldValue == null)
                {
                    window.Closing += Window_Closing;
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    window.Closing -= Window_Closing;
                }
            }
        }

        /// <summary>
        /// Actual method to execute the command
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Cancel event arg</param>
        private static void Window_Closing(object sender, CancelEventArgs e)
        {
            ((ICommand)((Window)sender).GetValue(OnClosingCommandProperty)).Execute(null);
        }
    }
}
