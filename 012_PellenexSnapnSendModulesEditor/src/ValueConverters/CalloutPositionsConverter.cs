/*
 * Maps a callout's position and end position to a two-item list of WPF points and back.
 * ConvertBack rebuilds the two model points in the same order, so the pair round-trips.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using Point = Pellenex.SnapnSend.Infrastructure.Models.Point;
using Point1 = Pellenex.SnapnSend.Infrastructure.Models.Point;

namespace Pellenex.SnapnSend.Modules.Editor.ValueConverters
{
    /// <summary>
    /// This converter is used to change the position and endposition to a list of points
    /// </summary>
    public class CalloutPositionsConverter : IMultiValueConverter
    {
        #region Public Methods

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var position = (Point)values[0];
            var endPosition = (Point)values[1];
            // Index 0 is always the start and index 1 the end, an order that ConvertBack relies
            // on.
            return new List<System.Windows.Point>
                       {
                           new System.Windows.Point(position.X, position.Y),
                           new System.Windows.Point(endPosition.X, endPosition.Y)
                       };
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The incoming value must be a List of System.Windows.Point with at least two items;
            // any other type makes the cast throw, and a shorter list makes the indexing throw.
            var values = (List<System.Windows.Point>)value;
            var position = new Point1(values[0].X, values[0].Y);
            var endPosition = new Point1(values[1].X, values[1].Y);
            return new object[] { position, endPosition };
        }
        #endregion
    }
}
