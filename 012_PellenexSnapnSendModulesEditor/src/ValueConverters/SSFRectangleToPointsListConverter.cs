/*
 * Turns a model Rectangle into its four corners as WPF points, ordered top-left, top-right,
 * bottom-right, bottom-left. ConvertBack rebuilds a Rectangle from such a list using only the
 * first and third corners.
 */
using Pellenex.SnapnSend.Infrastructure.Models;
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace Pellenex.SnapnSend.Modules.Editor.ValueConverters
{
    [ValueConversion(typeof(Rectangle), typeof(List<System.Windows.Point>))]
    public class SSFRectangleToPointsListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Rectangle anchorPoint = (Rectangle)value;
            // Position (10, 20) with width 30 and height 40 gives the corners (10,20), (40,20),
            // (40,60) and (10,60). A negative width or height makes Rect throw.
            var windowsRectangle = new System.Windows.Rect(anchorPoint.Position.X, anchorPoint.Position.Y, anchorPoint.Width, anchorPoint.Height);
            return new List<System.Windows.Point> { windowsRectangle.TopLeft, windowsRectangle.TopRight, windowsRectangle.BottomRight, windowsRectangle.BottomLeft };
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            List<System.Windows.Point> ssfPointList = (List<System.Windows.Point>)value;
            // A Rect built from two points takes their minimum and maximum, so width and height
            // stay non-negative even if the corners are swapped; entries 1 and 3 are ignored.
            var windowsRectangle = new System.Windows.Rect(ssfPointList[0], ssfPointList[2]);
            return new Rectangle(new Point(windowsRectangle.X, windowsRectangle.Y), windowsRectangle.Width, windowsRectangle.Height);
        }
    }
}
