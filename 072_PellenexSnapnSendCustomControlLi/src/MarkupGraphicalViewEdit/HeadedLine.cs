/*
 * Draws a straight WPF shape between (X1, Y1) and (X2, Y2) with an optional filled head at each
 * end. DefiningGeometry rebuilds one reused GeometryGroup on every call. It first writes the
 * endpoints into the shared LineGeometry, then adds a head for the start and one for the end, and
 * each head method reads those endpoints back. All eight dependency properties affect measure, so
 * changing any of them invalidates measure, after which WPF asks for the geometry again. Head size
 * for all four head shapes comes from GetHeadVector.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Pellenex.SnapnSendLib;

namespace Pellenex.SnapnSendCustomControlLib.MarkupGraphicalViewEdit
{
    public class HeadedLine : Shape
    {
        /// <summary>
        /// Full opening angle of an arrow head in degrees; each barb is rotated half of it off the
        /// line, so the default 55 gives 27.5 on each side.
        /// </summary>
        public static readonly DependencyProperty LineHeadAngleProperty = DependencyProperty.Register("LineHeadAngle", typeof(double), typeof(HeadedLine), new FrameworkPropertyMetadata(55.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty LineHeadAtEndProperty = DependencyProperty.Register("LineHeadAtEnd", typeof(LineHeadType), typeof(HeadedLine), new FrameworkPropertyMetadata(LineHeadType.None, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty LineHeadAtStartProperty = DependencyProperty.Register("LineHeadAtStart", typeof(LineHeadType), typeof(HeadedLine), new FrameworkPropertyMetadata(LineHeadType.None, FrameworkPropertyMetadataOptions.AffectsMeasure));
        /// <summary>
        /// Base head size in device-independent units, before GetHeadVector scales it by stroke
        /// thickness.
        /// </summary>
        public static readonly DependencyProperty LineHeadLengthProperty = DependencyProperty.Register("LineHeadLength", typeof(double), typeof(HeadedLine), new FrameworkPropertyMetadata(12.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty X1Property = DependencyProperty.Register("X1", typeof(double), typeof(HeadedLine), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty X2Property = DependencyProperty.Register("X2", typeof(double), typeof(HeadedLine), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty Y1Property = DependencyProperty.Register("Y1", typeof(double), typeof(HeadedLine), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty Y2Property = DependencyProperty.Register("Y2", typeof(double), typeof(HeadedLine), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
        /// <summary>
        /// Reused on every geometry request rather than allocated anew; its children are cleared
        /// and refilled each time.
        /// </summary>
        private readonly GeometryGroup _geometryGroup = new GeometryGroup();
        /// <summary>
        /// Holds the current endpoints. The head calculations read them and an arrow head moves one
        /// of them, so this must be filled before any head is built.
        /// </summary>
        private readonly LineGeometry _lineGeometry = new LineGeometry();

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
        public double X1
        {
            get { return (double)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }
        public double X2
        {
            get { return (double)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }
        public double Y1
        {
            get { return (double)GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }
        public double Y2
        {
            get { return (double)GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // Clearing first keeps earlier heads from piling up, since the same group instance
                // is returned every time.
                _geometryGroup.Children.Clear();

                // Must come first, because the head methods take their anchor points from
                // _lineGeometry, which this call sets from X1, Y1, X2 and Y2.
                _geometryGroup.Children.Add(CalculateLineGeometry());
                // A LineHeadType value not matched by a case throws here, so a new enum member
                // needs a case in both switches.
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
                // A start arrow moves only StartPoint, so building the start head first leaves the
                // end anchor unchanged.
                switch (LineHeadAtEnd)
                {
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
                    case LineHeadType.None:
                        break;
                    default:
                        throw new InvalidOperationException();
                }

                return _geometryGroup;
            }
        }

        /// <summary>
        /// Builds a filled triangle whose tip sits on the original endpoint and whose two barbs
        /// sweep back along the line.
        /// </summary>
        private System.Windows.Media.Geometry CalculateArrowHead(bool isAtLineStart)
        {
            // The tip is captured before the line is shortened below, so the arrow stays at the
            // true endpoint.
            Point point = isAtLineStart ? _lineGeometry.StartPoint : _lineGeometry.EndPoint;
            Vector direction = GetHeadVector(isAtLineStart);

            // Pulls the line end back by half the head length so the stroked line stops inside the
            // arrow instead of running to its tip; with a 24-unit head the line ends 12 units
            // short.
            if (isAtLineStart)
            {
                _lineGeometry.StartPoint -= direction / 2;
            }
            else
            {
                _lineGeometry.EndPoint -= direction / 2;
            }

            Matrix matrix;
            matrix = new Matrix();
            // Rotating the reversed head vector by minus and plus half the angle gives the two
            // barbs, each as long as the head vector.
            matrix.Rotate(-LineHeadAngle / 2);
            Vector translation1 = -direction * matrix;
            matrix = new Matrix();
            matrix.Rotate(LineHeadAngle / 2);
            Vector translation2 = -direction * matrix;

            Point p1 = point;
            Point p2 = p1 + translation1;
            Point p3 = p1 + translation2;

            // The segments are unstroked (second argument false), so a head shows only through the
            // shape's Fill brush; IsFilled closes the triangle implicitly for filling.
            PathFigure figure = new PathFigure();
            figure.StartPoint = p2;
            figure.Segments.Add(new LineSegment(p1, false));
            figure.Segments.Add(new LineSegment(p3, false));
            figure.IsFilled = true;

            return new PathGeometry() { Figures = { figure } };
        }

        /// <summary>
        /// Builds a filled circle centred on the endpoint whose diameter equals the head vector
        /// length, drawn as two half arcs between opposite points on the line's axis.
        /// </summary>
        private System.Windows.Media.Geometry CalculateCircleHead(bool isAtLineStart)
        {
            Point point = isAtLineStart ? _lineGeometry.StartPoint : _lineGeometry.EndPoint;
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
        /// Builds a filled diamond centred on the endpoint that is as long along the line as it is
        /// across it; p1 and p3 lie on the line axis, and p2 and p4 lie half the head length to
        /// each side.
        /// </summary>
        private System.Windows.Media.Geometry CalculateDiamondHead(bool isAtLineStart)
        {
            Point point = isAtLineStart ? _lineGeometry.StartPoint : _lineGeometry.EndPoint;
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
        /// Copies the dependency property values into the reused LineGeometry and returns that same
        /// instance.
        /// </summary>
        private Geometry CalculateLineGeometry()
        {
            _lineGeometry.StartPoint = new Point(X1, Y1);
            _lineGeometry.EndPoint = new Point(X2, Y2);
            return _lineGeometry;
        }

        /// <summary>
        /// Builds a filled square whose side equals the head length, centred on the endpoint and
        /// aligned with the line; p1 is one corner and each later point walks one side.
        /// </summary>
        private System.Windows.Media.Geometry CalculateSquareHead(bool isAtLineStart)
        {
            Point point = isAtLineStart ? _lineGeometry.StartPoint : _lineGeometry.EndPoint;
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
        /// Returns a vector pointing outward from the chosen end, scaled so heads grow with the
        /// stroke; with LineHeadLength 12 and StrokeThickness 5 the length is 12 * (1 + 1) = 24.
        /// </summary>
        private Vector GetHeadVector(bool isAtLineStart)
        {

            // Runs from the far point toward the chosen end, so the vector points away from the
            // line; coincident endpoints give a zero vector, which Normalize cannot turn into a
            // direction.
            Vector fromTo = isAtLineStart ? new Vector(X1 - X2, Y1 - Y2) : new Vector(X2 - X1, Y2 - Y1);
            fromTo.Normalize();

            fromTo *= LineHeadLength * (1 + StrokeThickness / 5);

            return fromTo;
        }
    }
}
