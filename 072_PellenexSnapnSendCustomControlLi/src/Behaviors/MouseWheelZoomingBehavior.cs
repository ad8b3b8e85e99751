using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Pellenex.SnapnSendCustomControlLib.Behaviors
{
    /// <summary>
    /// Zooms an element with Ctrl and the mouse wheel. The scale factor is inherited by the elements inside,
    /// so adorners drawn over them can keep their on-screen size.
    /// </summary>
    public static class MouseWheelZoomingBehavior
    {
        private const double ZoomStep = 1.1;

        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled", typeof(bool), typeof(MouseWheelZoomingBehavior), new PropertyMetadata(false, OnIsEnabledChanged));

        public static readonly DependencyProperty ScaleFactorProperty = DependencyProperty.RegisterAttached(
            "ScaleFactor", typeof(double), typeof(MouseWheelZoomingBehavior),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.Inherits));

        public static bool GetIsEnabled(DependencyObject element)
        {
            return (bool)element.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject element, bool value)
        {
            element.SetValue(IsEnabledProperty, value);
        }

        public static double GetScaleFactor(DependencyObject element)
        {
            return (double)element.GetValue(ScaleFactorProperty);
        }

        public static void SetScaleFactor(DependencyObject element, double value)
        {
            element.SetValue(ScaleFactorProperty, value);
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = d as FrameworkElement;
            if (element == null)
            {
                return;
            }
            if ((bool)e.NewValue)
            {
                element.PreviewMouseWheel += OnPreviewMouseWheel;
            }
            else
            {
                element.PreviewMouseWheel -= OnPreviewMouseWheel;
            }
        }

        private static void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                return;
            }
            FrameworkElement element = (FrameworkElement)sender;
            double scale = GetScaleFactor(element) * (e.Delta > 0 ? ZoomStep : 1 / ZoomStep);
            SetScaleFactor(element, scale);
            element.LayoutTransform = new ScaleTransform(scale, scale);
            e.Handled = true;
        }
    }
}
