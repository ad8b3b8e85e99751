/*
 * Code-behind for the status window: it sets the window language from the current culture and
 * scrolls the log list to each entry as it is added. It also records whether the range slider is
 * being dragged.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Pellenex.ValvaRo.Filer.Status
{
	public partial class FilerStatusView : Window
	{
		private bool _dragStarted = false;

		public FilerStatusView()
		{
			// WPF formats bound dates and numbers with the element's Language, which defaults to
			// en-US rather than the user's culture.
			Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);
			InitializeComponent();

			((INotifyCollectionChanged) loglist.Items).CollectionChanged += Loglist_CollectionChanged;
		}

		private void Loglist_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// Scroll newest item into view.
					loglist.ScrollIntoView(e.NewItems[0]);
					break;
			}
		}

		private void ActivityDisplayRangeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
		}

		private void ActivityDisplayRangeSlider_DragStarted(object sender, DragStartedEventArgs e)
		{
			// Stays true from the start to the end of a thumb drag.
			_dragStarted = true;
		}

		private void ActivityDisplayRangeSlider_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			_dragStarted = false;
		}
	}
}
