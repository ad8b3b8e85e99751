/*
 * Binding converter that ignores its input and shows "0%" for any value; converting back always
 * yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ValvaRo.BatchCloudFiler
{
    public class BatchStatusToProgressConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0.ToString() + "%";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
