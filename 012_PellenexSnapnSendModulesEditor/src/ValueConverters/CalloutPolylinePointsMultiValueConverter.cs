/*
 * Builds the outline of a rectangular callout with a triangular pointer. It starts from the
 * rectangle's corners, traced in screen order TL, TR, BR, BL and back to TL. It picks the quadrant
 * of the end point relative to the rectangle's center, then picks the edge facing it. Three
 * points, two base points on that edge with the tip between them, are spliced into the outline so
 * that the polygon stays in tracing order. Any failure returns null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Point = Pellenex.SnapnSend.Infrastructure.Models.Point;

namespace Pellenex.SnapnSend.Modules.Editor.ValueConverters
{
    /// <summary>
    /// This converter is used to transpose the position and height/width of the callout area
    /// to points that represent the callout area
    /// </summary>
    public class CalloutPolylinePointsMultiValueConverter : IMultiValueConverter
    {
        #region Public Methods

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            PointCollection returnPoints = null;
            try
            {
                var position = (Point)values[0];
                var endPosition = (Point)values[1];
                var width = (double)values[2];
                var height = (double)values[3];

                // Rect rejects a negative width or height by throwing, which the catch turns into
                // a null result.
                var rectangle = new Rect(position.X, position.Y, width, height);
                // The first corner is repeated at index 4, so the indexes used by insertPos mean:
                // 1 is the top edge, 2 the right, 3 the bottom and 4 the left, with each inserting
                // just before that corner.
                var listOfPoints = new List<System.Windows.Point> { rectangle.TopLeft, rectangle.TopRight, rectangle.BottomRight, rectangle.BottomLeft, rectangle.TopLeft };

                //Add the middle of the generated arrow point to the list
                var lengthXOrg = Math.Min(30, width / 3.0);
                // The pointer's base spans from one to two of these lengths away from a corner.
                // Capping at a third of the side keeps the base on the edge: width 60 gives 20,
                // while width 150 gives 30.
                var lengthYOrg = Math.Min(30, height / 3.0);

                // This is the pointer's tip, placed exactly at the end position.
                var middlePoint = new System.Windows.Point(endPosition.X, endPosition.Y);
                //determine position to insert midpoint
                //if in top-left quadrant
                var newPoints = new List<System.Windows.Point>();
                //First create a list of arrow points around the midpoint
                int insertPos;

                // An end point exactly on a center line counts as left and top, so one at the
                // exact center takes the top-left branch.
                var isLeftOfCenter = endPosition.X <= position.X + (width / 2.0);
                var isTopOfCenter = endPosition.Y <= position.Y + (height / 2.0);

                if (isTopOfCenter && isLeftOfCenter)
                {
                    // The left edge wins when the end lies farther left of the box than it lies
                    // above it. For position (0,0), size 90x60 and end (-50,10), the values are 50
                    // > -10, giving 4, so the left edge is used.
                    insertPos = (rectangle.TopLeft.X - endPosition.X) > (rectangle.TopLeft.Y - endPosition.Y) ? 4 : 1;
                    if (insertPos == 1)
                    {
                        //form a horizontal arrow

                        var point1 = rectangle.TopLeft;
                        // System.Windows.Point is a struct, so Add stores a copy and the second
                        // Offset moves on from the first spot, giving base points at TL+l and
                        // TL+2l.
                        point1.Offset(lengthXOrg, 0);
                        newPoints.Add(point1);
                        newPoints.Add(middlePoint);
                        point1.Offset(lengthXOrg, 0);
                        newPoints.Add(point1);
                    }
                    else
                    {
                        //form a vertical arrow
                        var point1 = rectangle.TopLeft;
                        // Tracing up the left edge runs from BL to TL, so the lower base point
                        // (2l) comes before the tip and the upper (l) after. In the example, l is
                        // 20 and the points are (0,40), (-50,10) and (0,20).
                        point1.Offset(0, 2 * lengthYOrg);
                        newPoints.Add(point1);
                        newPoints.Add(middlePoint);
                        point1.Offset(0, -1 * lengthYOrg);
                        newPoints.Add(point1);
                    }
                }
                //if in top right quadrant
                else if (isTopOfCenter)
                {
                    // The right edge wins when the end lies farther right of TR than above it;
                    // otherwise the top edge is used.
                    insertPos = (endPosition.X - rectangle.TopRight.X) > (rectangle.TopRight.Y - endPosition.Y)
                                    ? 2
                                    : 1;

                    if (insertPos == 1)
                    {
                        //form a horizontal arrow
                        var point1 = rectangle.TopRight;
                        // On the top edge, going from TL to TR, the base points are TR-2l and then
                        // TR-l.
                        point1.Offset(-2 * lengthXOrg, 0);
                        newPoints.Add(point1);
                        newPoints.Add(middlePoint);
                        point1.Offset(lengthXOrg, 0);
                        newPoints.Add(point1);
                    }
                    else
                    {
                        //form a vertical arrow
                        var point1 = rectangle.TopRight;
                        // On the right edge, going from TR down to BR, the base points are TR+l
                        // and then TR+2l below it.
                        point1.Offset(0, lengthYOrg);
                        newPoints.Add(point1);
                        newPoints.Add(middlePoint);
                        point1.Offset(0, lengthYOrg);
                        newPoints.Add(point1);
                    }
                }
                else if (!isLeftOfCenter)
                {
                    // In the bottom-right quadrant the right edge wins when the end is farther
                    // right of BR than below it; otherwise the bottom edge is used.
                    insertPos = (endPosition.X - rectangle.BottomRight.X) > (endPosition.Y - rectangle.BottomRight.Y)
                                    ? 2
                                    : 3;

                    if (insertPos == 3)
                    {
                        //form a horizontal arrow

                        var point1 = rectangle.BottomRight;
                        // Tracing from BR toward BL, the base points are BR-l and then BR-2l.
                        point1.Offset((-1 * lengthXOrg), 0);
                        newPoints.Add(point1);
                        newPoints.Add(middlePoint);
                        point1.Offset((-1 * lengthXOrg), 0);
                        newPoints.Add(point1);
                    }
                    else
                    {
                        //form a vertical arrow
                        var point1 = rectangle.BottomRight;
                        // Inserted before BR, the points run down the right edge from BR-2l to
                        // BR-l.
                        point1.Offset(0, -2 * lengthYOrg);
                        newPoints.Add(point1);
                        newPoints.Add(middlePoint);
                        point1.Offset(0, (lengthYOrg));
                        newPoints.Add(point1);
                    }
                }
                else
                {
                    // In the bottom-left quadrant the left edge wins when the end is farther left
                    // of BL than below it; otherwise the bottom edge is used.
                    insertPos = (rectangle.BottomLeft.X - endPosition.X) > (endPosition.Y - rectangle.BottomLeft.Y)
                                    ? 4
                                    : 3;

                    if (insertPos == 3)
                    {
                        //form a horizontal arrow
                        var point1 = rectangle.BottomLeft;
                        // Inserted before BL, tracing leftward, the base points are BL+2l and then
                        // BL+l.
                        point1.Offset(2 * lengthXOrg, 0);
                        newPoints.Add(point1);
                        newPoints.Add(middlePoint);
                        point1.Offset(-1 * lengthXOrg, 0);
                        newPoints.Add(point1);
                    }
                    else
                    {
                        //form a vertical arrow
                        var point1 = rectangle.BottomLeft;
                        // Inserted before the closing TL, tracing upward, the base points are BL-l
                        // and then BL-2l.
                        point1.Offset(0, -1 * lengthYOrg);
                        newPoints.Add(point1);
                        newPoints.Add(middlePoint);
                        point1.Offset(0, -1 * lengthYOrg);
                        newPoints.Add(point1);
                    }
                }
                // The three points go between the corner before insertPos and the corner at it. In
                // the example the result is
                // (0,0),(90,0),(90,60),(0,60),(0,40),(-50,10),(0,20),(0,0).
                listOfPoints.InsertRange(insertPos, newPoints);
                returnPoints = new PointCollection(listOfPoints);
            }
            catch (Exception)
            {
            }
            // The result is null whenever any step threw, for example from a wrong binding type at
            // indexes 0 to 3.
            return returnPoints;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
