/*
 * Adds a corner-thumb resize adorner for an element shown in an MGVListBox, plus routed-event
 * arguments that carry the start and end points of a rubber band. The adorner owns four Thumbs in
 * a VisualCollection and places them on the adorned element's corners in ArrangeOverride. It
 * scales them by the inverse of e raised to the list box's zoom scale factor. The drag start and
 * end of any thumb set and clear the list box's IsItemChanging flag. Each corner's DragDelta
 * handler resizes the adorned element; all but the bottom-right one also call Move on every item
 * container in the list box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Pellenex.SnapnSendCustomControlLib.Behaviors;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace Pellenex.SnapnSendCustomControlLib.MarkupGraphicalViewEdit
{
    // ==================================================================== //
    #region class declaration

    public class ResizingAdorner : Adorner
    {
        #region Member vars

        private readonly Thumb                 _bottomLeft;
        private readonly Thumb                 _bottomRight;
        /// <summary>
        /// List box that supplies the zoom scale factor, the IsItemChanging flag and the item
        /// containers moved by the corner handlers.
        /// </summary>
        private readonly MGVListBox _parentMGVListBoxEx;
        private readonly Thumb                 _topLeft;
        private readonly Thumb                 _topRight;
        /// <summary>
        /// Holds the four thumbs as this adorner's visual children; VisualChildrenCount and
        /// GetVisualChild read from it so WPF renders and hit-tests them.
        /// </summary>
        private readonly VisualCollection _visualChildren;

        #endregion //Member vars

        #region protected properties

        protected override int VisualChildrenCount
        {
            get { return _visualChildren.Count; }
        }

        #endregion //protected properties

        #region ctor

        public ResizingAdorner(UIElement adornedElement,
                               MGVListBox zoomParent)
            : base(adornedElement)
        {
            _parentMGVListBoxEx = zoomParent;
            _visualChildren = new VisualCollection(this);

            // The fields are passed by ref because a readonly field may only be assigned through a
            // ref argument inside a constructor.
            BuildAdornerCorner(ref _topLeft,
                               Cursors.SizeNWSE,
                               ThumbPosition.TopLeft);
            BuildAdornerCorner(ref _topRight,
                               Cursors.SizeNESW,
                               ThumbPosition.TopRight);
            BuildAdornerCorner(ref _bottomLeft,
                               Cursors.SizeNESW,
                               ThumbPosition.BotLeft);
            BuildAdornerCorner(ref _bottomRight,
                               Cursors.SizeNWSE,
                               ThumbPosition.BotRight);

            // Every thumb shares the same start and end handlers, so IsItemChanging is true for
            // the length of any corner drag.
            _bottomLeft.DragStarted   += DragStarted; //Bottom Left
            _bottomLeft.DragCompleted += DragCompleted;
            _bottomRight.DragStarted  += DragStarted; //Bottom Right
            _bottomRight.DragCompleted += DragCompleted;
            _topLeft.DragStarted       += DragStarted; //Top Left
            _topLeft.DragCompleted     += DragCompleted;
            _topRight.DragStarted      += DragStarted; //Top Right
            _topRight.DragCompleted    += DragCompleted;

            _bottomLeft.DragDelta  += HandleBottomLeft;
            _bottomRight.DragDelta += HandleBottomRight;
            _topLeft.DragDelta     += HandleTopLeft;
            _topRight.DragDelta    += HandleTopRight;
        }

        #endregion // end ctor

        #region protected methods

        /// <summary>
        /// Each transform query resets all four thumbs to a 1/e^scale scale around their centres.
        /// Example: a factor of 0 gives e^0 = 1 and full-size thumbs, while a factor of about 0.693
        /// gives 2 and half-size thumbs. The adorner's own transform is passed on unchanged.
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            double scale = MouseWheelZoomingBehavior.GetScaleFactor(_parentMGVListBoxEx);
            double scaleFactor = Math.Pow(Math.E, scale);
            _topLeft.RenderTransform        = new ScaleTransform(1.0/scaleFactor,
                                                                 1.0/scaleFactor);
            _topLeft.RenderTransformOrigin  = new Point(0.5, 0.5);
            _topRight.RenderTransform       = new ScaleTransform(1.0/scaleFactor,
                                                                 1.0/scaleFactor);
            _topRight.RenderTransformOrigin = new Point(0.5, 0.5);
            _bottomLeft.RenderTransform       = new ScaleTransform(1.0/scaleFactor,
                                                                   1.0/scaleFactor);
            _bottomLeft.RenderTransformOrigin = new Point(0.5, 0.5);
            _bottomRight.RenderTransform        = new ScaleTransform(1.0/scaleFactor,
                                                                     1.0/scaleFactor);
            _bottomRight.RenderTransformOrigin  = new Point(0.5,
                                                            0.5);

            return base.GetDesiredTransform(transform);
        }

        /// <summary>
        /// Centres a rect the size of the adorner's desired size on each corner of the adorned
        /// element's desired size. Example: with an adorned size of 100×60 and an adorner size of
        /// 10×10, top-right is (95, −5, 10, 10) and bottom-left is (−5, 55, 10, 10).
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // desired size of the adorned control
            double desiredWidth     = AdornedElement.DesiredSize.Width;
            double desiredHeight    = AdornedElement.DesiredSize.Height;
            // size of the adorner
            double adornersWidth  = DesiredSize.Width;
            double adornersHeight = DesiredSize.Height;

            _topLeft.Arrange(new
            Rect(-adornersWidth/2,
                 -adornersHeight/2,
                 adornersWidth,
                 adornersHeight));

            _topRight.Arrange(new
            Rect(desiredWidth - adornersWidth/ 2,
                 -adornersHeight                / 2, adornersWidth,
                 adornersHeight));

            _bottomLeft.Arrange(new
            Rect(-adornersWidth/2,
                 desiredHeight - adornersHeight/ 2, adornersWidth,
                 adornersHeight));

            _bottomRight.Arrange(new
            Rect(desiredWidth - adornersWidth/ 2,
                 desiredHeight - adornersHeight/ 2, adornersWidth,
                 adornersHeight));

            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            return _visualChildren[index];
        }

        #endregion // end protected methods

        #region private methods

        /// <summary>
        /// Creates a 7×7 half-opaque thumb with the given cursor; a field that is already set is
        /// left alone. The −25 margin on the two outer sides lets the thumb reach outward past its
        /// corner slot.
        /// </summary>
        private void BuildAdornerCorner(ref Thumb   cornerThumb,
                                        Cursor      customizedCursor,
                                        ThumbPosition position)
        {
            if (cornerThumb != null) return;

            cornerThumb        = new Thumb {Cursor      = customizedCursor};
            cornerThumb.Height = cornerThumb.Width = 7;
            cornerThumb.Opacity = 0.5;
            Thickness margin = new Thickness();
            switch (position)
            {
                case ThumbPosition.TopLeft:
                    margin = new Thickness(-25, -25, 0, 0);
                    break;
                case ThumbPosition.TopRight:
                    margin = new Thickness(0, -25, -25, 0);
                    break;
                case ThumbPosition.BotLeft:
                    margin = new Thickness(-25, 0, 0, -25);
                    break;
                case ThumbPosition.BotRight:
                    margin = new Thickness(0, 0, -25, -25);
                    break;
                default:
                    // Cannot be hit with the four named positions.
                    throw new InvalidOperationException();
            }
            cornerThumb.Margin = margin;
            _visualChildren.Add(cornerThumb);
        }

        private void DragCompleted(object            sender,
                                   DragCompletedEventArgs e)
        {
            _parentMGVListBoxEx.IsItemChanging = false;
        }

        private void DragStarted(object          sender,
                                 DragStartedEventArgs e)
        {
            _parentMGVListBoxEx.IsItemChanging = true;
        }

        /// <summary>
        /// Replaces an auto (NaN) width or height with the current desired size, because the
        /// handlers add deltas to Width and Height and NaN would absorb them. Double.Equals treats
        /// NaN as equal to NaN, unlike ==.
        /// </summary>
        private static void EnforceSize(FrameworkElement adornedElement)
        {
            if (adornedElement.Width.Equals(Double.NaN))
                adornedElement.Width = adornedElement.DesiredSize.Width;
            if (adornedElement.Height.Equals(Double.NaN))
                adornedElement.Height = adornedElement.DesiredSize.Height;
        }

        /// <summary>
        /// A drag to the left grows the width and a drag down grows the height. Each new size is
        /// clamped to the thumb's desired size, rounded up, and applied as a delta. Example: width
        /// 100 and HorizontalChange −12.3 give max(112.3, thumb width) = 112.3, ceil 113, so
        /// widthDelta is 13.
        /// </summary>
        private void HandleBottomLeft(object            sender,
                                      DragDeltaEventArgs args)
        {
            FrameworkElement adornedElement = AdornedElement as
                                              FrameworkElement;
            Thumb hitThumb = sender as Thumb;

            if (adornedElement == null || hitThumb == null)
                return;

            EnforceSize(adornedElement);

            double widthDelta            = Math.Ceiling(Math.Max(adornedElement.Width - args.HorizontalChange, hitThumb.DesiredSize.Width)) - adornedElement.Width;
            double newHeight             = args.VerticalChange + adornedElement.Height;

            double heightDelta           = Math.Ceiling(Math.Max(newHeight, hitThumb.DesiredSize.Height)) - adornedElement.Height;

            adornedElement.Width  += widthDelta;
            adornedElement.Height += heightDelta;

            // Maps each list item to its generated container so it can be shifted by the width
            // change alone.
            IEnumerable<MGVListBoxItem> items = _parentMGVListBoxEx.Items.Cast<object>().Select(item => _parentMGVListBoxEx.ItemContainerGenerator.ContainerFromItem(item) as MGVListBoxItem);
            foreach (MGVListBoxItem listBoxItem in items)
            {
                listBoxItem.Move(widthDelta, 0);
            }
        }

        /// <summary>
        /// A drag right and down grows both sides, using the same clamp-and-ceiling rule; unlike
        /// the other corners, no item container is moved.
        /// </summary>
        private void HandleBottomRight(object            sender,
                                       DragDeltaEventArgs args)
        {
            FrameworkElement adornedElement = AdornedElement as
                                              FrameworkElement;
            Thumb hitThumb = sender as Thumb;

            if (adornedElement == null || hitThumb == null)
                return;

            EnforceSize(adornedElement);

            double widthDelta            = Math.Ceiling(Math.Max(adornedElement.Width + args.HorizontalChange, hitThumb.DesiredSize.Width)) - adornedElement.Width;
            double newHeight             = args.VerticalChange + adornedElement.Height;

            double heightDelta           = Math.Ceiling(Math.Max(newHeight, hitThumb.DesiredSize.Height)) - adornedElement.Height;

            adornedElement.Width  += widthDelta;
            adornedElement.Height += heightDelta;
        }

        /// <summary>
        /// A drag left or up grows the element. Example: height 50 and VerticalChange 4.2 give
        /// max(45.8, thumb height), ceil 46, so heightDelta is −4.
        /// </summary>
        private void HandleTopLeft(object            sender,
                                   DragDeltaEventArgs args)
        {
            FrameworkElement adornedElement = AdornedElement as
                                              FrameworkElement;
            Thumb hitThumb = sender as Thumb;

            if (adornedElement == null || hitThumb == null)
                return;

            EnforceSize(adornedElement);

            double widthDelta             = Math.Ceiling(Math.Max(adornedElement.Width - args.HorizontalChange, hitThumb.DesiredSize.Width)) - adornedElement.Width;
            double heightDelta            = Math.Ceiling(Math.Max(adornedElement.Height - args.VerticalChange, hitThumb.DesiredSize.Height)) - adornedElement.Height;
            
            adornedElement.Width  += widthDelta;
            adornedElement.Height += heightDelta;

            // Every item container is shifted by both deltas.
            IEnumerable<MGVListBoxItem> items          = _parentMGVListBoxEx.Items.Cast<object>().Select(item => _parentMGVListBoxEx.ItemContainerGenerator.ContainerFromItem(item) as MGVListBoxItem);

            foreach (MGVListBoxItem listBoxItem in items)
            {
                listBoxItem.Move(widthDelta, heightDelta);
            }
        }

        /// <summary>
        /// A drag right grows the width and a drag up grows the height; item containers are then
        /// shifted by the height change only.
        /// </summary>
        private void HandleTopRight(object            sender,
                                    DragDeltaEventArgs args)
        {
            FrameworkElement adornedElement = AdornedElement as
                                              FrameworkElement;
            Thumb hitThumb = sender as Thumb;

            if (adornedElement == null || hitThumb == null)
                return;

            EnforceSize(adornedElement);

            double widthDelta          = Math.Ceiling(Math.Max(adornedElement.Width + args.HorizontalChange, hitThumb.DesiredSize.Width)) - adornedElement.Width;
            double heightDelta         = Math.Ceiling(Math.Max(adornedElement.Height - args.VerticalChange, hitThumb.DesiredSize.Height)) - adornedElement.Height;
            
            adornedElement.Width  += widthDelta;
            adornedElement.Height += heightDelta;

            IEnumerable<MGVListBoxItem> items = _parentMGVListBoxEx.Items.Cast<object>().Select(item => _parentMGVListBoxEx.ItemContainerGenerator.ContainerFromItem(item) as MGVListBoxItem);
            foreach (MGVListBoxItem listBoxItem in items)
            {
                listBoxItem.Move(0, heightDelta);
            }
        }

        #endregion // end private methods

        #region private enums

        /// <summary>
        /// Chooses which outward margin BuildAdornerCorner gives a thumb.
        /// </summary>
        private enum ThumbPosition
        {
            TopLeft,
            TopRight,
            BotLeft,
            BotRight
        }

        #endregion
    }

    #endregion end class declaration

    /// <summary>
    /// Routed-event arguments carrying the start and end points of a rubber-band gesture, set once
    /// at construction. The three constructors mirror RoutedEventArgs: no event, an event, or an
    /// event plus its source.
    /// </summary>
    internal class RubberBandEventArgs :
        RoutedEventArgs
    {
        // ==================================================================== //
        #region class properties

        public Point EndPosition
        {
            get;
            private set;
        }

        public Point StartPosition
        {
            get;
            private set;
        }

        #endregion // class properties

        #region class ctors

        public RubberBandEventArgs(Point startPosition,
                                   Point endPosition)
        {
            StartPosition = startPosition;
            EndPosition   = endPosition;
        }

        public RubberBandEventArgs(RoutedEvent routedEvent,
                                   Point       startPosition,
                                   Point       endPosition)
            : base(routedEvent)
        {
            StartPosition = startPosition;
            EndPosition   = endPosition;
        }

        public RubberBandEventArgs(RoutedEvent routedEvent,
                                   object      source,
                                   Point       startPosition,
                                   Point       endPosition)
            : base(routedEvent, source)
        {
            StartPosition = startPosition;
            EndPosition   = endPosition;
        }

        #endregion // end class ctors
    }
}
