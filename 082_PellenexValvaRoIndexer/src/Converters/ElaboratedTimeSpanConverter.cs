namespace Pellenex.ValvaRo.Indexer.Converters
{
	using System;
	using System.Globalization;
	using System.Windows.Data;

	/// <summary>
	///  Provides a converter from a <see cref="TimeSpan"/> to a display string.
	/// </summary>
	public class ElaboratedTimeSpanConverter : IValueConverter
	{
		/// <summary>
		/// Converts a value. 
		/// </summary>
		/// <param name="value">
		/// The value produced by the binding source.
		/// </param>
		/// <param name="targetType">
		/// The type of the binding target property.
		/// </param>
		/// <param name="parameter">
		/// The converter parameter to use.
		/// </param>
		/// <param name="culture">
		/// The culture to use in the converter.
		/// </param>
		/// <returns>
		/// A converted value.
		/// </returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			object result = string.Empty;
			if (value != null)
			{
				// The value must be a boxed TimeSpan. Null gives an empty string, and so does a
				// zero or negative span.
				var timeSpan = (TimeSpan)value;
				if (timeSpan.Ticks > 0)
				{
					// Each unit starts with a space, so every result except the sub-second one
					// begins with a space.
					string timeUnitFormat = " {0:N0} {1}";

					// TotalDays is truncated, so long spans still show in days; for example, 40
					// days 5 hours gives " 40 days 5 hours".
					int days = (int)timeSpan.TotalDays;
					int hours = timeSpan.Hours;
					int minutes = timeSpan.Minutes;
					int seconds = timeSpan.Seconds;

					// Only the two largest units are shown, and the smaller one is dropped when it
					// is zero: 1 h 0 m 30 s gives " 1 hour".
					if (days >= 1)
					{
						result = string.Format(culture, timeUnitFormat, days, days == 1 ? "day" : "days") + (hours < 1 ? string.Empty : string.Format(culture, timeUnitFormat, hours, hours == 1 ? "hour" : "hours"));
					}
					else if (hours >= 1)
					{
						result = string.Format(culture, timeUnitFormat, hours, hours == 1 ? "hour" : "hours") + (minutes < 1 ? string.Empty : string.Format(culture, timeUnitFormat, minutes, minutes == 1 ? "minute" : "minutes"));
					}
					else if (minutes >= 1)
					{
						result = string.Format(culture, timeUnitFormat, minutes, minutes == 1 ? "minute" : "minutes") + (seconds < 1 ? string.Empty : string.Format(culture, timeUnitFormat, seconds, seconds == 1 ? "second" : "seconds"));
					}
					else if (seconds >= 1)
					{
						result = string.Format(culture, timeUnitFormat, seconds, seconds == 1 ? "second" : "seconds");
					}
					else
					{
						// Anything under one second shows two decimals; for example, 250 ms gives
						// "0.25 seconds".
						result = string.Format(culture, "{0:N2} {1}", timeSpan.TotalSeconds, "seconds");
					}
				}
			}

			return result;
		}

		/// <summary>
		/// ConvertBack is not allowed by this converter.
		/// </summary>
		/// <param name="value">
		/// The value that is produced by the binding target.
		/// </param>
		/// <param name="targetType">
		/// The type to convert to.
		/// </param>
		/// <param name="parameter">
		/// The converter parameter to use.
		/// </param>
		/// <param name="culture">
		/// The culture to use in the converter.
		/// </param>
		/// <returns>
		/// No value returned because no conversion is allowed.
		/// </returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
