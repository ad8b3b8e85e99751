/*
 * Turns a Lync contact availability value into a solid brush for one-way WPF binding: free is
 * green, busy states are red, do-not-disturb is dark red, away and idle states are yellow, offline
 * is gray and None is transparent.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Pellenex.ValvaRo.Search.Graph
{
	public class ContactAvailabilityConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value must be a boxed ContactAvailability; any other input fails this unboxing
			// cast.
			var availability = (Microsoft.Lync.Model.ContactAvailability) value;

			var color = new SolidColorBrush(Colors.Transparent);

			switch (availability)
			{
				case Microsoft.Lync.Model.ContactAvailability.Free:
					color.Color = Colors.Green;
					break;
				case Microsoft.Lync.Model.ContactAvailability.DoNotDisturb:
					color.Color = Colors.DarkRed;
					break;
				case Microsoft.Lync.Model.ContactAvailability.Busy:
				case Microsoft.Lync.Model.ContactAvailability.BusyIdle:
					color.Color = Colors.Red;
					break;
				case Microsoft.Lync.Model.ContactAvailability.Offline:
					color.Color = Colors.Gray;
					break;
				case Microsoft.Lync.Model.ContactAvailability.FreeIdle:
				case Microsoft.Lync.Model.ContactAvailability.TemporarilyAway:
				case Microsoft.Lync.Model.ContactAvailability.Away:
					color.Color = Colors.Yellow;
					break;
				case Microsoft.Lync.Model.ContactAvailability.None:
					color.Color = Colors.Transparent;
					break;
				default:
					// Availability values not named above fall through here and show as black.
					color.Color = Colors.Black;
					break;
			}

			return color;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
