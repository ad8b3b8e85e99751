namespace MmSearch
{
    #region Using Directives

    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;

    using d = System.Drawing;

    #endregion Using Directives

    /// <summary>
    /// Support Binding converter: System.Drawing.Color to System.Windows.Media.Color
    /// </summary>
    class DrawingToMediaColorConverter : IValueConverter
    {
        /// <summary>
        /// Convert System.Drawing.Color to System.Windows.Media.Color
        /// </summary>
        /// <param name="value">System.Drawing.Color</param>
        /// <param name="targetType">Convert target type: Color</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">Culture</param>
        /// <returns>System.Windows.Media.Color with the same ARGB</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throws InvalidCastException if the bound value is not a System.Drawing.Color,
            // including when it is null.
            d.Color color = (d.Color)value;

            // Alpha is copied as well, so transparent drawing colours stay transparent in WPF.
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Conversion back to System.Drawing.Color is not supported.
        /// </summary>
        /// <param name="value">System.Windows.Media.Color</param>
        /// <param name="targetType">Convert target type: Color</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">Culture</param>
        /// <returns>Never returns.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
