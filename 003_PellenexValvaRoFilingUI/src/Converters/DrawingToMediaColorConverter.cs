using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Pellenex.ValvaRo.FilingUI.Converters
{
    /// <summary>
    /// Converts a Drawing.Color to a Media.Color
    /// </summary>
    public class DrawingToMediaColorConverter : IValueConverter
    {
        /// <summary>
        /// Converts a Drawing.Color to a Media colour
        /// </summary>
        /// <param name="value">Value from view model</param>
        /// <param name="targetType">Type</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">CultureInfo</param>
        /// <returns>Returns color</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws on null or on any other type.
            var drawingColor = (System.Drawing.Color)value;
            // Channels are copied one to one, so alpha is preserved. For example, ARGB(128, 255,
            // 0, 0) stays half-transparent red.
            return Color.FromArgb(drawingColor.A, drawingColor.R, drawingColor.G, drawingColor.B);
        }

        /// <summary>
        /// ConvertBack
        /// </summary>
        /// <param name="value">Value from view model</param>
        /// <param name="targetType">Type</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">CultureInfo</param>
        /// <returns>Returns visibility</returns>
        /// <exception cref="NotImplementedException">NotImplementedException</exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
