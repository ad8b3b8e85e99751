/*
 * Turns a string of points into a List<Point> by parsing it with PointCollection.Parse and copying
 * the result into a new list. For example, "1,2 3,4" gives two points. Null input throws a
 * conversion exception, and other non-string values fall to the base converter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Pellenex.SnapnSendCustomControlLib.TypeConverters
{
    public sealed class PointsListTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof (string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Always returns false, so the converter only reads text and never converts a list back to
        /// another type.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return false;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value == null)
            {
                throw GetConvertFromException(value);
            }

            var stringValue = value as string;
            if (stringValue != null)
            {
                return
                    new List<Point>(PointCollection.Parse(stringValue).ToList());
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
