/*
 * Shows or collapses an element by feature key: the bound value is ignored and the converter
 * parameter is passed to Features.IsFeatureAllowed. A non-string parameter becomes a null key.
 */
namespace Pellenex.ValvaRo.Preferences.Converters
{
    using System;
    using System.Windows.Data;

    public class FeatureAvailabilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var key = parameter as string;
            return Common.Utilities.Features.IsFeatureAllowed(key) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
