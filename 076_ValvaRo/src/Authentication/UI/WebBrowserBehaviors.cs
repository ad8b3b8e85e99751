namespace ValvaRo.Authentication.UI
{
	using System.Windows;
	using System.Windows.Controls;
	using System;

	public static class WebBrowserBehaviors
	{
		public static readonly DependencyProperty BindableSourceProperty =
			DependencyProperty.RegisterAttached("BindableSource",
												typeof(object),
												typeof(WebBrowserBehaviors),
												new UIPropertyMetadata(null, BindableSourcePropertyChanged));


		/// <summary>
		/// Return the object for the Binding between WebBrowser and the ViewModel
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static object GetBindableSource(DependencyObject obj)
		{
			return obj.GetValue(BindableSourceProperty);
		} 

		/// <summary>
		/// Set the object for the Binding between WebBrowser and the ViewModel
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="value"></param>
		public static void SetBindableSource(DependencyObject obj, object value)
		{
			obj.SetValue(BindableSourceProperty, value);
		}

		/// <summary>
		/// This method (BindableSourcePropertyChanged) will be called when some object was loaded into the WebBrowser control, after that this method transform it to a valid URI
		/// </summary>
		/// <param name="o"></param>
		/// <param name="e"></param>
		public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			// Only WebBrowser targets are handled; the property on any other element is ignored.
			WebBrowser browser = o as WebBrowser;
			if (browser==null)
        {
				return;
			}
			Uri source = null;
			if (e.NewValue is string)
			{
				string html = e.NewValue as string;
				// A blank string clears the page by setting Source to null; a string that is not
				// an absolute URI throws UriFormatException.
				source = string.IsNullOrWhiteSpace(html) ? null : new Uri(html);
			}
			else if (e.NewValue is Uri)
			{
				// Values that are neither string nor Uri fall through with source null, which also
				// clears the page.
				source = e.NewValue as Uri;
			}
			browser.Source = source;
		}
	}
}
