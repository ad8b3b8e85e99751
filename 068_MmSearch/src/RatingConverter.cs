using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Globalization;
using System.Windows.Data;

namespace MmSearch
{
    /// <summary>
    /// Returns true when the bound rating equals the float given as ConverterParameter, so one star
    /// control lights per value. ConvertBack writes the checked star's parameter back; an
    /// unchecked star changes nothing.
    /// </summary>
    class RatingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed float, or the cast throws. The parameter is parsed with
            // the invariant culture, so "2.5" parses in any locale.
            var val = (float)value;
            var param = float.Parse(parameter.ToString(), CultureInfo.InvariantCulture);
            const float epsilon = 0.000001f;
            return Math.Abs(val - param) <= epsilon;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool && (bool)value))
                return Binding.DoNothing;
            return float.Parse(parameter.ToString(), CultureInfo.InvariantCulture);
        }
    }
}
