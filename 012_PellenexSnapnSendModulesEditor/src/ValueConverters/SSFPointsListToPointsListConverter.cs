/*
 * Converts both ways between a List of model Points and a List of WPF points, copying X and Y and
 * keeping their order. Each direction builds a new list.
 */
using Pellenex.SnapnSend.Infrastructure.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace Pellenex.SnapnSend.Modules.Editor.ValueConverters
{
    [ValueConversion(typeof(List<Point>), typeof(List<System.Windows.Point>))]
    public class SSFPointsListToPointsListConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be an actual List of model Points: null or any other collection type
            // throws.
            return ((List<Point>)value).Select(pt => new System.Windows.Point(pt.X, pt.Y)).ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((List<System.Windows.Point>)value).Select(pt => new Point(pt.X, pt.Y)).ToList();
        }
    }
}
