using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Pellenex.SnapnSendLib
{
    /// <summary>
    /// A rectangle with a rectangular hole: fills ExteriorRect except InteriorRect, as a mask around a selection.
    /// </summary>
    public class PuncturedRectangle : Shape
    {
        public static readonly DependencyProperty ExteriorRectProperty = DependencyProperty.Register(
            "ExteriorRect", typeof(Rect), typeof(PuncturedRectangle),
            new FrameworkPropertyMetadata(Rect.Empty, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty InteriorRectProperty = DependencyProperty.Register(
            "InteriorRect", typeof(Rect), typeof(PuncturedRectangle),
            new FrameworkPropertyMetadata(Rect.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

        public Rect ExteriorRect
        {
            get { return (Rect)GetValue(ExteriorRectProperty); }
            set { SetValue(ExteriorRectProperty, value); }
        }

        public Rect InteriorRect
        {
            get { return (Rect)GetValue(InteriorRectProperty); }
            set { SetValue(InteriorRectProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                if (ExteriorRect.IsEmpty)
                {
                    return Geometry.Empty;
                }
                GeometryGroup group = new GeometryGroup { FillRule = FillRule.EvenOdd };
                group.Children.Add(new RectangleGeometry(ExteriorRect));
                if (!InteriorRect.IsEmpty)
                {
                    group.Children.Add(new RectangleGeometry(Rect.Intersect(ExteriorRect, InteriorRect)));
                }
                return group;
            }
        }
    }
}
