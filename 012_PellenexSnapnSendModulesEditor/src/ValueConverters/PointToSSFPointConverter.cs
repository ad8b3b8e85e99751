/*
 * A two-way binding converter between a WPF point and the model's Point that copies X and Y in
 * each direction; for example, WPF point (3, 7) becomes a model Point with X 3 and Y 7.
 */
using Pellenex.SnapnSend.Infrastructure.Models;
using System;
using System.Windows.Data;

namespace Pellenex.SnapnSend.Modules.Editor.ValueConverters
{
    [ValueConversion(typeof(System.Windows.Point), typeof(Point))]
    public class PointToSSFPointConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is an unboxing cast, so a null value or one that is not a point throws.
            System.Windows.Point windowsPoint = (System.Windows.Point)value;
            return new Point(windowsPoint.X, windowsPoint.Y);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Point anchorPoint = (Point)value;
            return new System.Windows.Point(anchorPoint.X, anchorPoint.Y);
        }
    }
}
