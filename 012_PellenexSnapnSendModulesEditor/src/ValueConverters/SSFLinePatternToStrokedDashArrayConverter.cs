/*
 * A one-way converter from the model's LinePattern to a WPF stroke dash array. WPF measures these
 * numbers in multiples of the stroke thickness, so the patterns scale with line width. ConvertBack
 * throws.
 */
using Pellenex.SnapnSend.Infrastructure.Models;
using Pellenex.SnapnSendCustomControlLib.MarkupGraphicalViewEdit;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Pellenex.SnapnSend.Modules.Editor.ValueConverters
{
    [ValueConversion(typeof(DoubleCollection), typeof(LineEnding))]
    public class SSFLinePatternToStrokedDashArrayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A fresh collection is made on each call. Input that is not a LinePattern, such as
            // null, returns it empty, which WPF draws as a solid line.
            DoubleCollection strokeDashArray = new DoubleCollection();

            if (value is LinePattern)
            {
                LinePattern ssfLinePattern = (LinePattern)value;
                switch (ssfLinePattern)
                {
                    // Dash 4, gap 2: with a 2-pixel stroke, that draws 8 pixels and skips 4.
                    case LinePattern.LINE_PATTERN_DASHED:
                        strokeDashArray.Add(4);
                        strokeDashArray.Add(2);
                        break;
                    case LinePattern.LINE_PATTERN_DOTTED:
                        // A zero-length dash shows as a dot only when the stroke has a round or
                        // square dash cap.
                        strokeDashArray.Add(0);
                        strokeDashArray.Add(2);
                        break;
                    default:
                        // Dash 1 with gap 0 draws a continuous line, so solid and every unlisted
                        // pattern look solid.
                        strokeDashArray.Add(1);
                        strokeDashArray.Add(0);
                        break;
                }
            }
            return strokeDashArray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
