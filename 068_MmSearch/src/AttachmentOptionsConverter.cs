using System;
using System.Windows.Data;

namespace MmSearch
{
    /// <summary>
    /// Converts the search options attachments bool value to a string to display in the filters panel.
    /// </summary>
    internal class AttachmentOptionsConverter : IValueConverter
    {
        /// <summary>
        /// Converts the search options attachments bool value to a string
        /// </summary>
        /// <param name="value">The boolean to convert</param>
        /// <param name="targetType">Target data type</param>
        /// <param name="parameter">An optional parameter to be used in the converter logic.</param>
        /// <param name="culture">Culture information for the converter.</param>
        /// <returns>A string to display</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be null or a boxed bool, since any other type throws
            // InvalidCastException. Null maps to an empty string, true to "Yes" and false to "No".
            bool? attachments = (bool?)value;

            string text = string.Empty;

            if (!attachments.HasValue)
            {
                text = string.Empty;
            }
            else
            {
                if (attachments == true)
                {
                    text = "Yes";
                }
                else if (attachments == false)
                {
                    text = "No";
                }
            }

            return text;
        }

        /// <summary>
        /// Converts the search options attachments string value to a bool?.
        /// </summary>
        /// <param name="value">The string to convert.</param>
        /// <param name="targetType">Target data type.</param>
        /// <param name="parameter">An optional parameter to be used in the converter logic.</param>
        /// <param name="culture">Culture information for the converter.</param>
        /// <returns>A bool/null</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string text = (string)value;

            bool? attachments = null;

            // Matching is case-sensitive. Any text other than "Yes" or "No" gives null, like the
            // empty string, so the round trip with Convert holds only for its three outputs.
            if (text.Length == 0)
            {
                attachments = null;
            }
            else if (text.Equals("Yes"))
            {
                attachments = true;
            }
            else if (text.Equals("No"))
            {
                attachments = false;
            }

            return attachments;
        }
    }
}
