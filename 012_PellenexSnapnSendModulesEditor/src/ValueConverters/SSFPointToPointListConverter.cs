/*
 * Wraps a single model Point in a one-element list of WPF points, so one anchor can be bound where
 * a point list is expected. ConvertBack reads that point back out of the list.
 */
using Pellenex.SnapnSend.Infrastructure.Models;
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace Pellenex.SnapnSend.Modules.Editor.ValueConverters
{
    [ValueConversion(typeof(Point), typeof(List<System.Windows.Point>))]
    public class SSFPointToPointListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Point anchorPoint = (Point)value;
            return new List<System.Windows.Point> { new System.Windows.Point(anchorPoint.X, anchorPoint.Y) };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the first element is used: any extra points are ignored, and an empty list
            // throws ArgumentOutOfRangeException.
            List<System.Windows.Point> ssfPointList = (List<System.Windows.Point>)value;
            return new Point(ssfPointList[0].X, ssfPointList[0].Y);
        }
    }
}
