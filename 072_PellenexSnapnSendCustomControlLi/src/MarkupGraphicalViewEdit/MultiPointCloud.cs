using Pellenex.SnapnSendCustomControlLib.TypeConverters;
using Pellenex.SnapnSendLib;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Pellenex.SnapnSendCustomControlLib.MarkupGraphicalViewEdit
{
	/// <summary>
	/// The MultiPointCloud is a class of a WPF <seealso cref="System.Windows.Shapes.Shape"/> whose outline
	/// consists of a series of circular arcs.
	/// </summary>
	public class MultiPointCloud : Shape
	{
		/// <summary>
		/// Identifies the <seealso cref="ArcRadiusProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ArcRadiusProperty = DependencyProperty.Register(
			"ArcRadius", typeof(double), typeof(MultiPointCloud),
			new FrameworkPropertyMetadata(20.0,
				FrameworkPropertyMetadataOptions.AffectsMeasure |
				FrameworkPropertyMetadataOptions.AffectsArrange |
				FrameworkPropertyMetadataOptions.AffectsRender));
		/// <summary>
		/// Identifies the <seealso cref="BoundingRectangleProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty BoundingRectangleProperty = DependencyProperty.Register(
			"BoundingRectangle", typeof(Rect), typeof(MultiPointCloud), new FrameworkPropertyMetadata(Rect.Empty));

		/// <summary>
		/// Identifies the <seealso cref="PointsProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(
			"Points", typeof(List<Point>), typeof(MultiPointCloud),
			new FrameworkPropertyMetadata(new List<Point>(), OnPointsChanged));

		private readonly PathGeometry _cloudGeometry = new PathGeometry();

		/// <summary>
		/// Instantiate a MultiPointCloud control.
		/// </summary>
		public MultiPointCloud()
			: base()
		{
			SetCurrentValue(PointsProperty, new List<Point>());
		}

		/// <summary>
		/// Gets/Sets the radius of the circular arc.
		/// </summary>
		public double ArcRadius
		{
			get { return (double)GetValue(ArcRadiusProperty); }
			set { SetValue(ArcRadiusProperty, value); }
		}

		/// <summary>
		/// Gets/Sets the bounding rectangle of the <seealso cref="MultiPointCloud"/> shape.
		/// </summary>
		public Rect BoundingRectangle
		{
			get { return (Rect)GetValue(BoundingRectangleProperty); }
			set { SetValue(BoundingRectangleProperty, value); }
		}

		/// <summary>
		/// Gets/Sets the list of points defining the <seealso cref="MultiPointCloud"/> shape.
		/// </summary>
		[TypeConverter(typeof(PointsListTypeConverter))]
		public List<Point> Points
		{
			get { return (List<Point>)GetValue(PointsProperty); }
			set { SetValue(PointsProperty, value); }
		}

		/// <summary>
		/// Gets the area in 2-D space that is filled by the geometry to be rendered.
		/// </summary>
		protected override Geometry DefiningGeometry
		{
			get { return GetCloudGeometry(); }
		}

		/// <summary>
		/// Override this to perform some action when the Points property has changed.
		/// </summary>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		protected virtual void OnPointsChanged(ICollection<Point> oldValue, ICollection<Point> newValue)
		{
			// Measure is invalidated because the geometry is built from Points, and the metadata
			// does not mark Points as affecting measure.
			InvalidateMeasure();

			// An empty or null list leaves BoundingRectangle at its previous value.
			if (newValue != null && newValue.Count > 0)
				BoundingRectangle = Utils.GetBoundingRect(newValue);
		}

		private static void OnPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((MultiPointCloud)d).OnPointsChanged((ICollection<Point>)e.OldValue, (ICollection<Point>)e.NewValue);
		}

		private void AddCloudSegments(Point firstPoint, Point secondPoint, PathSegmentCollection myPathSegmentCollection)
		{
			var distanceBtwPoints = Utils.GetDistance(firstPoint, secondPoint);
			// Radius is capped at the segment length, so a short segment still gets one arc. For
			// example, with ArcRadius 20, points 50 apart give 2 arcs of radius 10 each, spaced 20
			// apart. Any leftover length, 10 here, gets no arc.
			var radius = System.Math.Min(ArcRadius, distanceBtwPoints);
			var semiArcRadius = radius / 2;
			// If the two points are the same, the distance is zero, so radius is zero and this
			// division gives NaN.
			var arcCount = (int)(distanceBtwPoints / radius);
			var deltaVector = secondPoint - firstPoint;
			deltaVector.Normalize();
			deltaVector *= radius;
			var currentPoint = firstPoint;

			for (var j = 0; j < arcCount; j++)
			{
				// Each arc ends radius further along the line. The arc size is half of that, so
				// each arc is a half-circle bulging to one side.
				currentPoint += deltaVector;

				var arcSegment = new ArcSegment(currentPoint, new Size(semiArcRadius, semiArcRadius),
					0.0, false, SweepDirection.Clockwise, true);

				myPathSegmentCollection.Add(arcSegment);
			}
		}

		private Geometry GetCloudGeometry()
		{
			// With fewer than two points, the geometry from the previous call is returned
			// unchanged.
			if (Points.Count > 1)
			{
				var myPathFigure = new PathFigure { StartPoint = Points[0] };
				var myPathSegmentCollection = new PathSegmentCollection();
				// The same PathGeometry instance is reused and refilled, so DefiningGeometry
				// always returns one object.
				_cloudGeometry.Figures.Clear();

				for (var i = 0; i < Points.Count - 1; i++)
				{
					var firstPoint = Points[i];
					var secondPoint = (i == Points.Count - 1) ? Points[0] : Points[i + 1];
					AddCloudSegments(firstPoint, secondPoint, myPathSegmentCollection);
				}

				// Only three or more points form a closed outline: the last-to-first edge gets
				// arcs as well, and the figure is marked closed. Two points give an open line of
				// arcs.
				if (Points.Count > 2)
				{
					var firstPoint = Points[Points.Count - 1];
					var secondPoint = Points[0];
					AddCloudSegments(firstPoint, secondPoint, myPathSegmentCollection);
					myPathFigure.IsClosed = true;
				}

				myPathFigure.Segments = myPathSegmentCollection;
				var pathFigureCollection = new PathFigureCollection() { myPathFigure };
				_cloudGeometry.Figures = pathFigureCollection;
			}
			return _cloudGeometry;
		}
	}
}
