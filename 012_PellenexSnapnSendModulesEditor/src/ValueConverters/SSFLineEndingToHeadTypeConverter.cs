/*
 * A one-way converter from the model's LineEnding enum to the control library's LineHeadType.
 * ConvertBack throws NotSupportedException, so bindings that use it must not write back.
 */
using Pellenex.SnapnSend.Infrastructure.Models;
using Pellenex.SnapnSendCustomControlLib.MarkupGraphicalViewEdit;
using System;
using System.Windows.Data;

namespace Pellenex.SnapnSend.Modules.Editor.ValueConverters
{
    /// <summary>
    /// Maps each model line ending onto the drawing library's head shape of the same name.
    /// </summary>
    [ValueConversion(typeof(LineEnding), typeof(LineHeadType))]
    class SSFLineEndingToHeadTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is the default result: a value that is not a LineEnding at all, such as null,
            // yields None instead of throwing.
            LineHeadType lineHeadType = LineHeadType.None;

            if (value is LineEnding)
            {
                LineEnding ssfLineEnding = (LineEnding)value;
                switch (ssfLineEnding)
                {
                    case LineEnding.LINE_ENDING_FILLEDARROW:
                        lineHeadType = LineHeadType.FilledArrow;
                        break;
                    case LineEnding.LINE_ENDING_FILLEDDIAMOND:
                        lineHeadType = LineHeadType.FilledDiamond;
                        break;
                    case LineEnding.LINE_ENDING_FILLEDCIRCLE:
                        lineHeadType = LineHeadType.FilledCircle;
                        break;
                    // Listing None explicitly keeps LINE_ENDING_NONE out of the throwing default
                    // branch.
                    case LineEnding.LINE_ENDING_NONE:
                        lineHeadType = LineHeadType.None;
                        break;
                    case LineEnding.LINE_ENDING_FILLEDSQUARE:
                        lineHeadType = LineHeadType.FilledSquare;
                        break;
                    // Any LineEnding value not listed above, such as an integer cast to the enum
                    // outside its named members, throws InvalidOperationException. Input that is
                    // not a LineEnding gets None instead.
                    default:
                        throw new InvalidOperationException();
                }
            }
            return lineHeadType;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
