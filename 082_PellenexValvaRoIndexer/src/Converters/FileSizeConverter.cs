namespace Pellenex.ValvaRo.Indexer.Converters
{
	using System;
	using System.Globalization;
	using System.Windows.Data;

	/// <summary>
	/// Convert a file size in bytes into a display string of kB/MB/GB.
	/// </summary>
	public class FileSizeConverter : IValueConverter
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
			// The value must be a boxed long; a boxed int fails to unbox with
			// InvalidCastException.
			long number = (long)value;
			string pattern = "Undefined";
			double dsp = -1;

			// Units are binary multiples, so 1536 bytes gives "1.50 KB" and 5,242,880 gives "5.00
			// MB". Plain bytes also get two decimals, as in "512.00 B".
			if (number < 1024)
			{
				pattern = "B";
				dsp = number;
			}
			else if (number < 1048576)
			{
				pattern = "KB";
				dsp = number / 1024.0;
			}
			else if (number < 1073741824)
			{
				pattern = "MB";
				dsp = number / 1048576.0;
			}
			else if (number < 1099511627776)
			{
				pattern = "GB";
				dsp = number / 1073741824.0;
			}

			return string.Format(culture, "{0:N2} {1}", dsp, pattern);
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
