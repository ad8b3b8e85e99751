/*
 * Translates the toolbar's drawing mode into the view's editing mode. Shapes are grouped by how
 * many input points they need: one, two, or many.
 */
using System;
using System.Windows.Data;
using Pellenex.SnapnSend.Modules.Editor.ViewModels;
using Pellenex.SnapnSendCustomControlLib.MarkupGraphicalViewEdit;

namespace Pellenex.SnapnSend.Modules.Editor.ValueConverters
{
    /// <summary>
    /// This converter is used to convert the toolbar drawing mode to an editmode for the view
    /// </summary>
    [ValueConversion(typeof(DrawingMode), typeof(EditingMode))]
    internal class DrawingModeToEditingModeConverter : IValueConverter
    {
        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value makes the unboxing throw. Only the listed modes are supported.
            switch ((DrawingMode)value)
            {
                case DrawingMode.Selection:
                    return EditingMode.Selection;
                case DrawingMode.Saving:
                    return EditingMode.Saving;
                // Both text modes are placed from a single click point.
                case DrawingMode.RectangularText:
                case DrawingMode.EllepticalText:
                    return EditingMode.Drawing_OnePoint;
                // Lines, rectangles, ellipses, rectangular callouts and highlights are defined by
                // two points, such as start and end or opposite corners.
                case DrawingMode.Line:
                case DrawingMode.BlockLine:
                case DrawingMode.Rectangle:
                case DrawingMode.Ellipse:
                case DrawingMode.RectangularCalloutText:
                case DrawingMode.Highlight:
                    return EditingMode.Drawing_TwoPoint;
                // Polylines and clouds take an open-ended sequence of points.
                case DrawingMode.PolyLine:
                case DrawingMode.BlockPolyLine:
                    return EditingMode.Drawing_MultiPoint;
                case DrawingMode.Cloud:
                    return EditingMode.Drawing_MultiPoint;
                // Any DrawingMode not listed above, including a value added later, makes the
                // conversion throw.
                default:
                    throw new NotImplementedException();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
