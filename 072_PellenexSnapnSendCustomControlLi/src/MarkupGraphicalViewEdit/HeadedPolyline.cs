/*
 * Draws an open polyline through a list of points with an optional filled head at the first and
 * last point. DefiningGeometry rebuilds one reused GeometryGroup on each request. When there are
 * at least two points it adds the start and end heads, and it always adds the polyline path built
 * from the same list. Head direction comes from the outermost segment at each end, and head size
 * comes from LineHeadLength scaled by stroke thickness. Replacing Points invalidates measure and
 * recomputes BoundingRectangle, and a LineHeadAtStart change is routed to an overridable hook.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Pellenex.SnapnSendCustomControlLib.TypeConverters;
using Pellenex.SnapnSendLib;

namespace Pellenex.SnapnSendCustomControlLib.MarkupGraphicalViewEdit
{
    public class HeadedPolyline : Shape
    {
        /// <summary>
        /// Not marked as affecting layout; it is written only from OnPointsChanged and keeps its
        /// old value when the new list is empty or null.
        /// </summary>
        public static readonly DependencyProperty BoundingRectangleProperty = DependencyProperty.Register("BoundingRectangle", typeof(Rect), typeof(HeadedPolyline), new FrameworkPropertyMetadata(Rect.Empty));
        /// <summary>
        /// Full arrow opening angle in degrees; each barb is turned half of it off the end segment.
        /// </summary>
        public static readonly DependencyProperty LineHeadAngleProperty = DependencyProperty.Register("LineHeadAngle", typeof(double), typeof(HeadedPolyline), new FrameworkPropertyMetadata(55.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty LineHeadAtEndProperty = DependencyProperty.Register("LineHeadAtEnd", typeof(LineHeadType), typeof(HeadedPolyline), new FrameworkPropertyMetadata(LineHeadType.None, FrameworkPropertyMetadataOptions.AffectsMeasure));
        /// <summary>
        /// Besides forcing re-measure, a change is forwarded to the virtual
        /// OnLineHeadAtStartChanged hook.
        /// </summary>
        public static readonly DependencyProperty LineHeadAtStartProperty = DependencyProperty.Register("LineHeadAtStart", typeof(LineHeadType), typeof(HeadedPolyline), new FrameworkPropertyMetadata(LineHeadType.None, FrameworkPropertyMetadataOptions.AffectsMeasure, new PropertyChangedCallback(OnLineHeadAtStartChanged)));
        public static readonly DependencyProperty LineHeadLengthProperty = DependencyProperty.Register("LineHeadLength", typeof(double), typeof(HeadedPolyline), new FrameworkPropertyMetadata(12.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        /// <summary>
        /// Each HeadedPolyline starts with a list of its own. In-place edits raise no change
        /// callback, so BoundingRectangle and layout go stale. Assign a new list instead.
        /// </summary>
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(List<Point>), typeof(HeadedPolyline), new FrameworkPropertyMetadata(new List<Point>(), new PropertyChangedCallback(OnPointsChanged)));
        /// <summary>
        /// Reused across geometry requests; the polyline fields below are likewise refilled rather
        /// than recreated.
        /// </summary>
        private readonly GeometryGroup _geometryGroup = new GeometryGroup();
        private readonly PathFigure _polyLinePathFigure = new PathFigure();
        private readonly PathGeometry _polyLinePathGeometry = new PathGeometry();
        private readonly PolyLineSegment _polyLineSegment = new PolyLineSegment();

        public HeadedPolyline()
        {
            SetCurrentValue(PointsProperty, new List<Point>());
        }

        public Rect BoundingRectangle
        {
            get { return (Rect)GetValue(BoundingRectangleProperty); }
            set { SetValue(BoundingRectangleProperty, value); }
        }
        public double LineHeadAngle
        {
            get { return (double)GetValue(LineHeadAngleProperty); }
            set { SetValue(LineHeadAngleProperty, value); }
        }
        public LineHeadType LineHeadAtEnd
        {
            get { return (LineHeadType)GetValue(LineHeadAtEndProperty); }
            set { SetValue(LineHeadAtEndProperty, value); }
        }
        public LineHeadType LineHeadAtStart
        {
            get { return (LineHeadType)GetValue(LineHeadAtStartProperty); }
            set { SetValue(LineHeadAtStartProperty, value); }
        }
        public double LineHeadLength
        {
            get { return (double)GetValue(LineHeadLengthProperty); }
            set { SetValue(LineHeadLengthProperty, value); }
        }
        /// <summary>
        /// Lets the property be set from markup text through PointsListTypeConverter.
        /// </summary>
        [TypeConverter(typeof(Pellenex.SnapnSendCustomControlLib.TypeConverters.PointsListTypeConverter))]
        public List<Point> Points
        {
            get { return (List<Point>)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                _geometryGroup.Children.Clear();

                // Heads need two points to find a direction, so with zero or one point only the
                // polyline is added.
                if (Points.Count > 1)
                {
                    switch (LineHeadAtStart)
                    {
                        case LineHeadType.FilledArrow:
                            _geometryGroup.Children.Add(CalculateArrowHead(true));
                            break;
                        case LineHeadType.FilledCircle:
                            _geometryGroup.Children.Add(CalculateCircleHead(true));
                            break;
                        case LineHeadType.FilledDiamond:
                            _geometryGroup.Children.Add(CalculateDiamondHead(true));
                            break;
                        case LineHeadType.FilledSquare:
                            _geometryGroup.Children.Add(CalculateSquareHead(true));
                            break;
                        case LineHeadType.None:
                            break;
                        default:
                            throw new InvalidOperationException();
                    }
                    // A LineHeadType value not matched in either switch throws
                    // InvalidOperationException while the geometry is being built.
                    switch (LineHeadAtEnd)
                    {
                        case LineHeadType.None:
                            break;
                        case LineHeadType.FilledArrow:
                            _geometryGroup.Children.Add(CalculateArrowHead(false));
                            break;
                        case LineHeadType.FilledCircle:
                            _geometryGroup.Children.Add(CalculateCircleHead(false));
                            break;
                        case LineHeadType.FilledDiamond:
                            _geometryGroup.Children.Add(CalculateDiamondHead(false));
                            break;
                        case LineHeadType.FilledSquare:
                            _geometryGroup.Children.Add(CalculateSquareHead(false));
                            break;
                        default:
                            throw new InvalidOperationException();
                    }
                }

                // Added after the heads, and added even when there are fewer than two points.
                _geometryGroup.Children.Add(CalculatePolylineGeometry());

                return _geometryGroup;
            }
        }

        /// <summary>
        /// Does nothing here; subclasses override it to react when the start head type changes.
        /// </summary>
        protected virtual void OnLineHeadAtStartChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Points carries no AffectsMeasure flag, so re-measure is requested here explicitly.
        /// </summary>
        protected virtual void OnPointsChanged(List<Point> oldValue, List<Point> newValue)
        {
            InvalidateMeasure();
            // An empty list leaves BoundingRectangle at its previous value instead of resetting
            // it.
            if (newValue != null && newValue.Count > 0)
            {
                BoundingRectangle = Utils.GetBoundingRect(newValue);
            }
        }

        /// <summary>
        /// Static callback registered on the property; it casts the owner and forwards the change
        /// to the instance hook.
        /// </summary>
        private static void OnLineHeadAtStartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HeadedPolyline)d).OnLineHeadAtStartChanged(e);
        }

        /// <summary>
        /// Forwards the old and new lists, as typed values, to the virtual instance handler.
        /// </summary>
        private static void OnPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((HeadedPolyline)d).OnPointsChanged((List<Point>)e.OldValue, (List<Point>)e.NewValue);
        }

        /// <summary>
        /// Builds a filled triangle at the chosen end without moving any polyline point; the arrow
        /// is shifted outward instead.
        /// </summary>
        private System.Windows.Media.Geometry CalculateArrowHead(bool isAtLineStart)
        {
            Point startPoint = GetHeadPosition(isAtLineStart);
            Vector headVector = GetHeadVector(isAtLineStart);

            // Both branches push the tip half the head vector beyond the end point, so the last
            // point sits inside the arrow; with a 12-unit head the tip lies 6 units past it.
            if (isAtLineStart)
            {
                startPoint += headVector / 2;
            }
            else
            {
                startPoint += headVector / 2;
            }

            Matrix matrix;
            matrix = new Matrix();
            // Rotating the reversed head vector by minus and plus half the angle gives the two
            // barb ends, each one head length from the tip.
            matrix.Rotate(-LineHeadAngle / 2);
            Vector translation1 = -headVector * matrix;
            matrix = new Matrix();
            matrix.Rotate(LineHeadAngle / 2);
            Vector translation2 = -headVector * matrix;

            Point p1 = startPoint;
            Point p2 = p1 + translation1;
            Point p3 = p1 + translation2;

            // The segments are unstroked, so the head is painted only by Fill; IsFilled closes the
            // triangle for filling.
            PathFigure figure = new PathFigure() { StartPoint = p2 };
            figure.Segments.Add(new LineSegment(p1, false));
            figure.Segments.Add(new LineSegment(p3, false));
            figure.IsFilled = true;

            return new PathGeometry() { Figures = { figure } };
        }

        /// <summary>
        /// Filled circle centred on the end point, with diameter equal to the head vector length,
        /// drawn as two half arcs.
        /// </summary>
        private System.Windows.Media.Geometry CalculateCircleHead(bool isAtLineStart)
        {
            Point point = GetHeadPosition(isAtLineStart);
            Vector direction = GetHeadVector(isAtLineStart);

            Point p1 = point - direction / 2;
            Point p2 = point + direction / 2;

            PathFigure figure = new PathFigure() { StartPoint = p1 };
            figure.Segments.Add(new ArcSegment(p2, new Size(direction.Length / 2, direction.Length / 2), 180, false, SweepDirection.Counterclockwise, false));
            figure.Segments.Add(new ArcSegment(p1, new Size(direction.Length / 2, direction.Length / 2), 180, false, SweepDirection.Counterclockwise, false));
            figure.IsFilled = true;

            return new PathGeometry() { Figures = { figure } };
        }

        /// <summary>
        /// Filled diamond centred on the end point, as long along the end segment as it is across
        /// it.
        /// </summary>
        private System.Windows.Media.Geometry CalculateDiamondHead(bool isAtLineStart)
        {
            Point point = GetHeadPosition(isAtLineStart);
            Vector direction = GetHeadVector(isAtLineStart);

            Vector perpendicular = new Vector(-direction.Y, direction.X);
            perpendicular.Normalize();
            perpendicular *= direction.Length;

            Point p1 = point - direction / 2;
            Point p2 = p1 + perpendicular / 2 + direction / 2;
            Point p3 = p1 + direction;
            Point p4 = p1 - perpendicular / 2 + direction / 2;

            PathFigure figure = new PathFigure() { IsFilled = true, StartPoint = p1 };
            figure.Segments.Add(new LineSegment(p2, false));
            figure.Segments.Add(new LineSegment(p3, false));
            figure.Segments.Add(new LineSegment(p4, false));

            return new PathGeometry() { Figures = { figure } };
        }

        /// <summary>
        /// Refreshes the reused segment, figure and path from Points and returns the same
        /// PathGeometry each time.
        /// </summary>
        private Geometry CalculatePolylineGeometry()
        {
            // The segment copies every point including the first, so it begins with a zero-length
            // step from StartPoint to Points[0].
            _polyLineSegment.Points = new PointCollection(Points);
            // With an empty list, StartPoint keeps whatever value it had from an earlier call.
            if (Points.Count > 0)
            {
                _polyLinePathFigure.StartPoint = Points[0];
            }
            // Clearing before adding keeps the figure at one segment and the path at one figure
            // across repeated calls.
            _polyLinePathFigure.Segments.Clear();
            _polyLinePathFigure.IsClosed = false;
            // The polyline itself is never filled, so Fill paints only the heads.
            _polyLinePathFigure.IsFilled = false;
            _polyLinePathFigure.Segments.Add(_polyLineSegment);
            _polyLinePathGeometry.Figures.Clear();
            _polyLinePathGeometry.Figures.Add(_polyLinePathFigure);
            return _polyLinePathGeometry;
        }

        /// <summary>
        /// Filled square whose side equals the head length, centred on the end point and aligned
        /// with the end segment; each later point walks one side from corner p1.
        /// </summary>
        private System.Windows.Media.Geometry CalculateSquareHead(bool isAtLineStart)
        {
            Point point = GetHeadPosition(isAtLineStart);
            Vector direction = GetHeadVector(isAtLineStart);

            Vector perpendicular = new Vector(-direction.Y, direction.X);
            perpendicular.Normalize();
            perpendicular *= direction.Length;

            Point p1 = point + perpendicular / 2 - direction / 2;
            Point p2 = p1 + direction;
            Point p3 = p2 - perpendicular;
            Point p4 = p3 - direction;

            PathFigure figure = new PathFigure() { StartPoint = p1 };
            figure.Segments.Add(new LineSegment(p2, false));
            figure.Segments.Add(new LineSegment(p3, false));
            figure.Segments.Add(new LineSegment(p4, false));
            figure.IsFilled = true;

            return new PathGeometry() { Figures = { figure } };
        }

        /// <summary>
        /// Anchor for a head: the first point for the start and the last point for the end; it
        /// needs a non-empty list.
        /// </summary>
        private Point GetHeadPosition(bool isAtLineStart)
        {
            if (!isAtLineStart)
            {
                return Points[Points.Count - 1];
            }
            return Points[0];
        }

        /// <summary>
        /// Returns an outward vector along the end segment, scaled by LineHeadLength * (1 +
        /// StrokeThickness / 5); length 12 with thickness 10 gives 12 * 3 = 36. It reads Points[1]
        /// and Points[Count - 2], so it needs at least two points, which DefiningGeometry checks.
        /// </summary>
        private Vector GetHeadVector(bool isAtLineStart)
        {

            // Two equal neighbouring points at an end give a zero vector, which Normalize cannot
            // turn into a direction.
            Vector fromTo = isAtLineStart ?
                new Vector(Points[0].X - Points[1].X, Points[0].Y - Points[1].Y) :
                new Vector(Points[Points.Count - 1].X - Points[Points.Count - 2].X, Points[Points.Count - 1].Y - Points[Points.Count - 2].Y);
            fromTo.Normalize();

            fromTo *= LineHeadLength * (1 + StrokeThickness / 5);

            return fromTo;
        }
    }
}
