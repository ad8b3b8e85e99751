using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Pellenex.ValvaRo.FilingUI.Converters
{
    /// <summary>
    /// Converts boolean values to Visibility values
    /// </summary>
    public class BoolToColumnFilterVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Converts a boolean value into Visibility Collapsed or Visible value
        /// to set as the target Visibility.
        /// </summary>
        /// <param name="value">Boolean flag to be converted.</param>
        /// <param name="targetType">Target type of binding value.</param>
        /// <param name="parameter">No parameter passed.</param>
        /// <param name="culture">Culture info to be used for conversion.</param>
        /// <returns>A collapsed or visble value value.</returns>
        public object Convert(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Null converts to false and so collapses the column. A string value must read "True"
            // or "False", or Convert throws.
            return System.Convert.ToBoolean(value) ? Visibility.Visible :
                Visibility.Collapsed;
        }

        /// <summary>
        /// A method to convert back from Visibility to a boolean.
        /// Just returns null here.
        /// </summary>
        /// <param name="value">Visibility value.</param>
        /// <param name="targetType">Target type of binding value.</param>
        /// <param name="parameter">No parameter passed.</param>
        /// <param name="culture">Culture info to be used for conversion.</param>
        /// <returns>Returns null.</returns>
        public object ConvertBack(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Returning null leaves the source untouched only if the binding is one-way; otherwise
            // null is pushed back.
            return null;
        }
    }

    /// <summary>
    /// Converts boolean values to column width values
    /// </summary>
    public class BoolToColumnFilterWidthConverter : IValueConverter
    {
        /// <summary>
        /// Converts a boolean value into a column width of 90 or 0
        /// to set as the target width.
        /// </summary>
        /// <param name="value">Boolean flag to be converted.</param>
        /// <param name="targetType">Target type of binding value.</param>
        /// <param name="parameter">No parameter passed.</param>
        /// <param name="culture">Culture info to be used for conversion.</param>
        /// <returns>A grid length value.</returns>
        public object Convert(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Visible columns are 90 device-independent pixels wide, and hidden ones get zero
            // width.
            return System.Convert.ToBoolean(value) ? new GridLength(90) : new GridLength(0);
        }

        /// <summary>
        /// A method to convert back from a width to a boolean.
        /// Just returns null here.
        /// </summary>
        /// <param name="value">Width value.</param>
        /// <param name="targetType">Target type of binding value.</param>
        /// <param name="parameter">No parameter passed.</param>
        /// <param name="culture">Culture info to be used for conversion.</param>
        /// <returns>Returns null.</returns>
        public object ConvertBack(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // The width is never mapped back to a boolean.
            return null;
        }
    }
}
