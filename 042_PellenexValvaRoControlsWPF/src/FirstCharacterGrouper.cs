/*
 * A value converter that maps any value to the first character of its string form, returned as a
 * boxed char. It returns null when that string is empty. ConvertBack does the same to the incoming
 * value.
 */
#pragma warning disable 1591

using System;
using System.Globalization;
using System.Windows.Data;

namespace Pellenex.ValvaRo.Controls.Wpf
{
    public class FirstCharacterGrouper : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, a value of "apple" becomes 'a'.
            string fullString = value.ToString();
            object firstCharacter = null;

            if (fullString.Length > 0)
            {
                firstCharacter = fullString[0];
            }

            return firstCharacter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string fullString = value.ToString();
            object firstCharacter = null;

            if (fullString.Length > 0)
            {
                firstCharacter = fullString[0];
            }

            return firstCharacter;
        }
    }
}
