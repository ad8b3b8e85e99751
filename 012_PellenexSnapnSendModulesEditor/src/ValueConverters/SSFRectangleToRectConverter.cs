/*
 * Converts both ways between the model Rectangle, given as a position plus width and height, and a
 * WPF Rect with the same X, Y, Width and Height.
 */
using Pellenex.SnapnSend.Infrastructure.Models;
using System;
using System.Windows.Data;

namespace Pellenex.SnapnSend.Modules.Editor.ValueConverters
{
    [ValueConversion(typeof(Rectangle), typeof(System.Windows.Rect))]
    public class SSFRectangleToRectConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Rectangle rectangle = (Rectangle)value;
            // WPF Rect rejects a negative width or height with ArgumentException, so a model
            // rectangle with either value below zero throws here.
            return new System.Windows.Rect(rectangle.Position.X, rectangle.Position.Y, rectangle.Width, rectangle.Height);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Windows.Rect rectangle = (System.Windows.Rect)value;
            return new Rectangle(new Point(rectangle.X, rectangle.Y), rectangle.Width, rectangle.Height);
        }
    }
}
