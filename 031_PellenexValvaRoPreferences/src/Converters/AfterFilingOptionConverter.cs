/*
 * Two-way converter that links a boolean check state to one option value: Convert gives true when
 * the bound value equals the parameter, and null stays null. ConvertBack hands back the parameter
 * string only when the state is true.
 */
namespace Pellenex.ValvaRo.Preferences.Converters
{
    using System;
    using System.Globalization;

    using System.Windows.Data;

    public class AfterFilingOptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : new bool?(value.Equals(parameter));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return null;
            }

            bool checkedValue = (bool)value;
            string parameterValue = parameter as string;

            if (checkedValue)
            {
                return parameterValue;
            }

            return null;
        }
    }
}
