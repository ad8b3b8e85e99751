/*
 * Provides an attached nullable bool property that, when first set to true on a FrameworkElement,
 * makes that element take keyboard focus once it has loaded. Text boxes also get all their text
 * selected. The change callback only subscribes to Loaded, and the Loaded handler removes itself
 * before focusing, so each subscription focuses the element once.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Pellenex.ValvaRo.Preferences.AttachedProperties
{
    public static class Focus
    {
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached(
                "IsFocused", typeof(bool?), typeof(Focus), new FrameworkPropertyMetadata(IsFocusedChanged));

        public static bool? GetIsFocused(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            return (bool?)element.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject element, bool? value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.SetValue(IsFocusedProperty, value);
        }

        private static void IsFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a change from null (the default) to true subscribes. Going from false to true,
            // or setting true again, adds no handler.
            if (e.OldValue == null && e.NewValue is true && d is FrameworkElement frameworkElement)
            {
                frameworkElement.Loaded += new RoutedEventHandler(FrameworkElementLoaded);
            }
        }

        private static void FrameworkElementLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement focusableElement)
            {
                // Removing with a new delegate instance works because delegates compare equal by
                // target and method. A later Loaded, such as when the element is re-added to the
                // tree, then does not steal focus again.
                focusableElement.Loaded -= new RoutedEventHandler(FrameworkElementLoaded);
                focusableElement.Focus();

                if (focusableElement is TextBoxBase textBox)
                {
                    textBox.SelectAll();
                }
            }
        }
    }
}
