/*
 * Turns a callout's position, end position, width and height into a two-point line running from
 * the rectangle's center to the end point, expressed in WPF points.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using Point = Pellenex.SnapnSend.Infrastructure.Models.Point;

namespace Pellenex.SnapnSend.Modules.Editor.ValueConverters
{
    public class CalloutArrowConverter : IMultiValueConverter
    {
        #region Public Methods

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var position = (Point)values[0];
            var endPosition = (Point)values[1];
            // Indexes 2 and 3 must be boxed doubles; unboxing a boxed int throws. Unlike the crop
            // and polyline converters, nothing here catches exceptions, so they reach the binding.
            var width = (double)values[2];
            var height = (double)values[3];
            //Figure out the center of the rectangle so that we can create a calloutline
            var originalCenter = new Point(position.X + (width / 2.0), position.Y + (height / 2.0));

            // For position (10,20), width 100 and height 40, the first point is the center (60,40)
            // and the second is the end position unchanged.
            return new List<System.Windows.Point>
                       {
                           new System.Windows.Point(originalCenter.X, originalCenter.Y),
                           new System.Windows.Point(endPosition.X, endPosition.Y)
                       };
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
