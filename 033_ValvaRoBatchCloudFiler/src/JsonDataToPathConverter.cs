/*
 * Picks the text to display from a batch's location JSON, and returns the JSON token itself rather
 * than a string.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ValvaRo.BatchCloudFiler
{
    public class JsonDataToPathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var jsonData = JObject.Parse(value.ToString());
            // The mailboxSmtp key is present only in shared-mailbox export data, so that address
            // wins when it exists and path is used otherwise.
            if (jsonData["mailboxSmtp"] == null)
            {
                return jsonData["path"];
            }
            else
            {
                return jsonData["mailboxSmtp"];
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
