/*
 * Converts setting text "1" or "0" to a bool for binding, and converts back to an int. The result
 * is inverted when the parameter is "FileMsg" or "AllLocations". Exceptions are caught, and the
 * value held so far is returned.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Pellenex.ValvaRo.Preferences.Converters
{
    public class StringToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool status = false;

            try
            {
                if (value != null)
                {
                    string booleanText = value.ToString();

                    // Any text other than "1" leaves status false, so "true" or "2" both give
                    // false.
                    if (booleanText.Equals("1"))
                    {
                        status = true;
                    }
                    else if (booleanText.Equals("0"))
                    {
                        status = false;
                    }
                }

                if (parameter != null)
                {
                    string pageName = parameter.ToString();
                    // For example, value "1" with parameter "FileMsg" gives true, which is then
                    // inverted to false.
                    if (pageName.Equals("FileMsg") || pageName.Equals("AllLocations"))
                    {
                        status = !status;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            return status;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int Int32Value = 0;

            try
            {
                if (value != null)
                {
                    // A bool converts to 1 for true and 0 for false. A value that cannot convert
                    // throws, which leaves 0 and skips the inversion.
                    Int32Value = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
                }

                if (parameter != null)
                {
                    string pageName = parameter.ToString();
                    if (pageName.Equals("FileMsg") || pageName.Equals("AllLocations"))
                    {
                        // Only 0 and 1 are swapped, and any other number passes through unchanged;
                        // for example, 5 stays 5.
                        if (Int32Value == 0)
                        {
                            Int32Value = 1;
                        }
                        else if (Int32Value == 1)
                        {
                            Int32Value = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            return Int32Value;
        }
    }
}
