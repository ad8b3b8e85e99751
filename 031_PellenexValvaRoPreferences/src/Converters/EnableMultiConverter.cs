/*
 * Decides whether a dependent control is enabled from a main key's checked, visible and enabled
 * states, which arrive at indices 0, 1 and 2.
 */
namespace Pellenex.ValvaRo.Preferences.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class EnableMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// An enabled main key passes its checked state through, and a disabled but visible one
        /// forces false. A disabled, hidden one still passes its checked state, so checked, hidden
        /// and disabled gives true. Cast failures return false.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool enableValue = false;
            try
            {
                bool isMainKeyEnabled = (bool)values[2];
                bool isMainKeyChecked = (bool)values[0];
                bool isMainKeyVisible = (bool)values[1];

                if (isMainKeyEnabled)
                {
                    enableValue = isMainKeyChecked;
                }
                else
                {
                    if (isMainKeyVisible)
                    {
                        enableValue = false;
                    }
                    else
                    {
                        enableValue = isMainKeyChecked;
                    }
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }

            return enableValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
