using System;
using System.Globalization;
using System.Windows.Data;

using Pellenex.ValvaRo.CacheFiler;

namespace Pellenex.ValvaRo.FilingUI.Converters
{
    /// <summary>
    /// Binding to selected mode of file attachment options
    /// </summary>
    public class DictionaryToBoolConverter : IValueConverter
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
            // The value must be a KeyValuePair of option and label, such as an item from a
            // dictionary bound to a list. Any other value throws on the cast.
            FileAttachmentOptions source = ((System.Collections.Generic.KeyValuePair<FileAttachmentOptions, string>)value).Key;

            // True when the option is link to document
            return source == FileAttachmentOptions.LinkToDocument ? true : false;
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
            throw new NotImplementedException();
        }
    }
}
