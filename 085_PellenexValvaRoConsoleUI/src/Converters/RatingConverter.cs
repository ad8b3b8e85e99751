using System;
using System.Globalization;
using System.Windows.Data;

namespace Pellenex.ValvaRo.ConsoleUI.Converters
{
	/// <summary>
	/// Converts string to double and vice versa.
	/// </summary>
	public class RatingConverter : IValueConverter
	{
		/// <summary>
		/// Gets the numeric value (from a slider) and convert it to the corresponding string.
		/// </summary>
		/// <param name="value">Numeric value from a slider.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>String.</returns>
		public object Convert(
			 object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Throws if the bound value is null or not a boxed double, for example an int or a
			// float.
			var doubleValue = (double)value;
			const double delta = 0.000001;
			var returnValue = string.Empty;

			// The tolerance lets a slider value a little off a step still match; any value between
			// steps gives an empty label.
			if (Math.Abs(doubleValue - 0) <= delta)
			{
				returnValue = "Fastest";
			}
			else if (Math.Abs(doubleValue - 0.0625) <= delta)
			{
				returnValue = "Faster";
			}
			else if (Math.Abs(doubleValue - 0.25) <= delta)
			{
				returnValue = "Fast";
			}
			else if (Math.Abs(doubleValue - 1) <= delta)
			{
				returnValue = "Normal";
			}
			else if (Math.Abs(doubleValue - 4) <= delta)
			{
				returnValue = "Slow";
			}
			else if (Math.Abs(doubleValue - 16) <= delta)
			{
				returnValue = "Slower";
			}
			else if (Math.Abs(doubleValue - 64) <= delta)
			{
				returnValue = "Slowest";
			}

			return returnValue;
		}

		/// <summary>
		/// Gets the string and convert it to the corresponding numerical value.
		/// </summary>
		/// <param name="value">A String</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>A double.</returns>
		public object ConvertBack(
			object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Throws if the bound value is not a string.
			var stringValue = (string)value;
			double returnValue = 0.0;
			// An unknown or null label falls through to 0.0, the same value as Fastest.
			switch (stringValue)
			{
				case "Fastest":
					returnValue = 0;
					break;
				case "Faster":
					returnValue = 0.0625;
					break;
				case "Fast":
					returnValue = 0.25;
					break;
				case "Normal":
					returnValue = 1;
					break;
				case "Slow":
					returnValue = 4;
					break;
				case "Slower":
					returnValue = 16;
					break;
				case "Slowest":
					returnValue = 64;
					break;
			}

			return returnValue;
		}
	}
}
