/*
 * Mirrors an element's ActualHeight and ActualWidth into two attached properties so that they can
 * be bound in XAML. Setting the Observe attached property to true hooks the element's SizeChanged
 * event and copies the current size at once. Setting it back to false unhooks the handler. While
 * hooked, every size change refreshes both copies.
 */
using System.Windows;

namespace Pellenex.ValvaRo.ConsoleUI
{
	public static class ActualSize
	{
		/// <summary>
		/// The change callback registered here does the hooking. It runs only when the value
		/// actually changes, so setting true twice does not subscribe twice.
		/// </summary>
		public static readonly DependencyProperty ObserveProperty = DependencyProperty.RegisterAttached(
			"Observe", typeof(bool), typeof(ActualSize), new FrameworkPropertyMetadata(IsActualHeightChanged));
		
		public static readonly DependencyProperty ActualHeightProperty = DependencyProperty.RegisterAttached(
			"ActualHeight", typeof(double), typeof(ActualSize));
		
		public static readonly DependencyProperty ActualWidthProperty = DependencyProperty.RegisterAttached(
			"ActualWidth", typeof(double), typeof(ActualSize));

		public static bool GetObserve(DependencyObject frameworkElement)
		{
			return (bool)frameworkElement.GetValue(ObserveProperty);
		}
		
		public static void SetObserve(DependencyObject frameworkElement, bool observe)
		{
			frameworkElement.SetValue(ObserveProperty, observe);
		}
		public static void SetActualHeight(DependencyObject frameworkElement, double value)
		{
			frameworkElement.SetValue(ActualHeightProperty, value);
		}
		public static double GetActualHeight(DependencyObject frameworkElement)
		{
			return (double)frameworkElement.GetValue(ActualHeightProperty);
		}
		
		public static void SetActualWidth(DependencyObject frameworkElement, double value)
		{
			frameworkElement.SetValue(ActualWidthProperty, value);
		}
		public static double GetActualWidth(DependencyObject frameworkElement)
		{
			return (double)frameworkElement.GetValue(ActualWidthProperty);
		}
		
		private static void IsActualHeightChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
		{
			// Observe must only be set on a FrameworkElement, because this cast throws for any
			// other DependencyObject.
			FrameworkElement frameworkElement = (FrameworkElement) dependencyObject;
			if ((bool)e.NewValue)
			{
				frameworkElement.SizeChanged += OnFrameworkElementSizeChanged;
				UpdateObservedSizesForFrameworkElement(frameworkElement);
			}
			else
			{
				frameworkElement.SizeChanged -= OnFrameworkElementSizeChanged;
			}
		}
		private static void OnFrameworkElementSizeChanged(object sender, SizeChangedEventArgs e)
		{
			UpdateObservedSizesForFrameworkElement((FrameworkElement)sender);
		}

		private static void UpdateObservedSizesForFrameworkElement(FrameworkElement frameworkElement)
		{
			// SetCurrentValue changes the value without replacing its source, so a binding set on
			// these properties stays in place.
			frameworkElement.SetCurrentValue(ActualHeightProperty, frameworkElement.ActualHeight);
			frameworkElement.SetCurrentValue(ActualWidthProperty, frameworkElement.ActualWidth);
		}
	}
}
