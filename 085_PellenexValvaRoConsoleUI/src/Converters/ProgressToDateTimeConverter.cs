using System;
using System.Globalization;
using System.Windows.Data;
using Pellenex.ValvaRo.CacheFiler;

namespace Pellenex.ValvaRo.ConsoleUI.Converters
{
	/// <summary>
	/// Converts activity progress and its updated time to 
	/// user friendly text.
	/// </summary>
	public class ProgressToDateTimeConverter : IValueConverter
	{
		/// <summary>
		/// Converts activity status and updated time to user friendly text.
		/// With header text, a filed activity gives "Filed: " and the updated
		/// time, any other activity gives "Last updated: " and the updated time.
		/// Without header text, a filed activity gives only the updated time and
		/// any other activity gives an empty string.
		/// </summary>
		/// <param name="value">The filing item.</param>
		/// <param name="targetType">The type of the target property.</param>
		/// <param name="parameter">Whether to show the header text.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A string containing the time text for the filing item.</returns>
		public object Convert(
			object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Convert.ToBoolean gives false for a null parameter, so without a converter parameter
			// no header is shown; a string parameter must parse as "True" or "False" or this
			// throws.
			bool isShowWithHeaderText = System.Convert.ToBoolean(parameter);
			string text = string.Empty;
			FilingItem filingItem = value as FilingItem;
			// A value that is not a FilingItem, including null, gives an empty string.
			if (filingItem != null)
			{
				if (isShowWithHeaderText)
				{
					// These three texts match the descriptions of Filed, AssistedFiling and
					// MobileFiling in ShowListCriteria; a new filed status must be added here and
					// below or it shows as "Last updated".
					if (filingItem.Progress.Equals("Filed", StringComparison.OrdinalIgnoreCase) || filingItem.Progress.Equals("Filed (assisted)", StringComparison.OrdinalIgnoreCase) || filingItem.Progress.Equals("Filed (mobile)", StringComparison.OrdinalIgnoreCase))
					{
						// ToString with no format uses the current thread culture, not the culture
						// argument, so the text follows the machine's regional settings.
						text = "Filed: " + filingItem.UpdateTime.ToLocalTime().ToString();
					}
					else
					{
						text = "Last updated: " + filingItem.UpdateTime.ToLocalTime().ToString();
					}
				}
				else
				{
					if (filingItem.Progress.Equals("Filed", StringComparison.OrdinalIgnoreCase) || filingItem.Progress.Equals("Filed (assisted)", StringComparison.OrdinalIgnoreCase) || filingItem.Progress.Equals("Filed (mobile)", StringComparison.OrdinalIgnoreCase))
					{
						text = filingItem.UpdateTime.ToLocalTime().ToString();
					}
					else
					{
						text = string.Empty;
					}
				}
			}

			return text;
		}

		/// <summary>
		/// Converts the back.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>not implemented</returns>
		/// <exception cref="NotImplementedException">not implemented</exception>
		public object ConvertBack(
			object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
