/*
 * Turns an enum value into the text of its Description attribute, falling back to the member name;
 * any other value gives its ToString, and null gives null.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace ValvaRo.BatchCloudFiler
{
    public class EnumDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            var myEnum = value as Enum;
            if (myEnum != null)
            {
                // Reads the attributes of the field named after the member, so
                // BatchStatus.InProgress yields "In Progress".
                var myEnumDescriptions = myEnum.GetType().GetField(myEnum.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];
                if (myEnumDescriptions == null || myEnumDescriptions.Length == 0)
                {
                    return myEnum.ToString();
                }
                return myEnumDescriptions[0].Description;
            }
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
