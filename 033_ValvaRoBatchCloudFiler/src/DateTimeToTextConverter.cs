/*
 * Shows a DateTime as text in the current thread's default format, or "N/A" for DateTime.MinValue;
 * ConvertBack yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ValvaRo.BatchCloudFiler
{
    public class DateTimeToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // GetBatchList uses MinValue for a batch that was never completed, so unfinished
            // batches show N/A; any value that is not a DateTime makes the cast throw.
            if ((DateTime)value == DateTime.MinValue)
            {
                return "N/A";
            }

            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
