using System;
using System.Globalization;
using System.Windows.Data;

using Pellenex.ValvaRo.CacheFiler;

namespace Pellenex.ValvaRo.FilingUI.Converters
{
    /// <summary>
    /// After filing options to boolean converter
    /// </summary>
    public class AfterFilingOptionsConverter : IValueConverter
    {
        /// <summary>
        /// Convert method to convert from value to boolean
        /// </summary>
        /// <param name="value">Value from view model</param>
        /// <param name="targetType">Type</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">CultureInfo</param>
        /// <returns>Returns boolean</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // After filing option
            AfterFilingOptions afterFilingOption = (AfterFilingOptions)value;
            // Every option except None maps to true.
            return afterFilingOption != AfterFilingOptions.None ? true : false;
        }

        /// <summary>
        /// Convert back method
        /// </summary>
        /// <param name="value">Value from view model</param>
        /// <param name="targetType">Type</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">CultureInfo</param>
        /// <returns>Returns visibility</returns>
        /// <exception cref="NotImplementedException">NotImplementedException</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This converter is one-way only; a two-way binding would throw here.
            throw new NotImplementedException();
        }
    }
}
