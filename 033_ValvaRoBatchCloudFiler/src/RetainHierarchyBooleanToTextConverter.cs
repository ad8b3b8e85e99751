using System;
using System.Globalization;
using System.Windows.Data;

namespace ValvaRo.BatchCloudFiler
{
    /// <summary>
    /// Shows a batch's RetainHierarchy flag as "Replicated" when true and "Flat" when false; the
    /// cast throws on a value that is not a bool, and ConvertBack yields null.
    /// </summary>
    public class RetainHierarchyBooleanToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(bool)value)
            {
                return "Flat";
            }

            return "Replicated";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
