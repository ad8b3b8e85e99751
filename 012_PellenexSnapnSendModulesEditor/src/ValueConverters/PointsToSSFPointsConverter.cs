/*
 * A one-way converter that turns a list of WPF points into a new List of model Points, one per
 * input point in the same order. ConvertBack throws, so a binding that uses it must not write
 * back.
 */
using Pellenex.SnapnSend.Infrastructure.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace Pellenex.SnapnSend.Modules.Editor.ValueConverters
{
    [ValueConversion(typeof(IList<System.Windows.Point>), typeof(IList<Point>))]
    public class PointsToSSFPointsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // An empty input yields an empty list; a null input throws.
            return ((IList<System.Windows.Point>)value).Select(point => new Point(point.X, point.Y)).ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
