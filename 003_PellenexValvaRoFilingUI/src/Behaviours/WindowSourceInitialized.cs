using System;
using System.Windows;
using System.Windows.Input;

namespace Pellenex.ValvaRo.FilingUI.Behaviours
{
    /// <summary>
    /// Provides attached behaviour to simulate the Window Source Initialized event
    /// </summary>
    public static class WindowSourceInitialized
    {
        /// <summary>
        /// The DependencyProperty for the SourceInitializedCommand
        /// </summary>
        public static readonly DependencyProperty SourceInitializedCommandProperty =
            DependencyProperty.RegisterAttached(
            "SourceInitialized", typeof(ICommand), typeof(WindowSourceInitialized), new FrameworkPropertyMetadata(null, OnSourceInitialized));

        /// <summary>
        /// Setter for attached dependency property
        /// </summary>
        /// <param name="target">Element to set property on</param>
        /// <param name="value">Value to set</param>
        public static void SetSourceInitialized(DependencyObject target, ICommand value)
        {
            target.SetValue(SourceInitializedCommandProperty, value);
        }

        /// <summary>
        /// Getter for attached dependency property
        /// </summary>
        /// <param name="target">Element to retrieve property from</param>
        /// <returns>Returns the command to execute</returns>
        public static ICommand GetSourceInitialized(DependencyObject target)
        {
            return (ICommand)target.GetValue(SourceInitializedCommandProperty);
        }

        /// <summary>
        /// Attaches or removes the event based on the flag - provides support for unit testing as well
        /// </summary>
        /// <param name="target">Target window</param>
        /// <param name="e">Event argument</param>
        private static void OnSourceInitialized(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var window = target as Window;

            if (window != null)
            {
                // The handler is subscribed once per window, whatever number of times the command
                // is replaced.
                if (e.NewValue != null && e.OldValue == null)
                {
                    window.SourceInitialized += Window_SourceInitialized;
                }
                else if (e.NewValue == null && e.OldValue != null)
                {
                    window.SourceInitialized -= Window_SourceInitialized;
                }
            }
        }

        /// <summary>
        /// Actual method to execute the command
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event arg</param>
        private static void Window_SourceInitialized(object sender, EventArgs e)
        {
            ((ICommand)((Window)sender).GetValue(SourceInitializedCommandProperty)).Execute(null);
        }
    }
}
