/*
 * Turns a WPF content control into a gadget that docks its host window to a screen edge. Once
 * loaded, it restyles the window as borderless, topmost, transparent and sized to content, picks
 * the nearest work-area edge, snaps the window there and collapses the content border. The
 * template's drag thumb moves the window and re-picks the edge on each delta, then snaps when
 * released. The mouse entering or leaving animates the content border open to ContentWidth or
 * ContentHeight, or shut to zero. The cached template parts and host window are fields shared by
 * all these handlers.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Thumb = System.Windows.Controls.Primitives.Thumb;

#endregion

namespace Pellenex.SnapnSendCustomControlLib.Gadget
{
    [TemplatePart(Name = PART_DragThumb,
        Type = typeof (Thumb))]
    [TemplatePart(Name = PART_DragThumb,
        Type = typeof (Border))]
    public class GadgetControl :
        ContentControl
        
    {
        #region Constants

        private const string PART_ContentGrid = "PART_ContentGrid";
        private const string PART_DragThumb = "PART_DragThumb";

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Height the content border animates to when opening against the top or bottom edge; with
        /// the default 0 it opens to nothing.
        /// </summary>
        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.Register("ContentHeight",
                typeof (Double),
                typeof (GadgetControl),
                new FrameworkPropertyMetadata((Double) 0));

        /// <summary>
        /// Width the content border animates to when opening against the left or right edge; with
        /// the default 0 it opens to nothing.
        /// </summary>
        public static readonly DependencyProperty ContentWidthProperty =
            DependencyProperty.Register("ContentWidth",
                typeof (Double),
                typeof (GadgetControl),
                new FrameworkPropertyMetadata((Double) 0));

        /// <summary>
        /// Window Left applied when the control loads, and overwritten with the window's Left after
        /// every snap to an edge.
        /// </summary>
        public static readonly DependencyProperty PositionXProperty =
            DependencyProperty.Register("PositionX",
                typeof (Double),
                typeof (GadgetControl),
                new FrameworkPropertyMetadata((Double) 0));

        /// <summary>
        /// Window Top applied when the control loads, and overwritten with the window's Top after
        /// every snap to an edge.
        /// </summary>
        public static readonly DependencyProperty PositionYProperty =
            DependencyProperty.Register("PositionY",
                typeof (Double),
                typeof (GadgetControl),
                new FrameworkPropertyMetadata((Double) 0));

        /// <summary>
        /// Default is Top. The change callback only runs when the value actually changes, so if the
        /// edge computed at load is Top the content border keeps the alignment its template gave
        /// it.
        /// </summary>
        public static readonly DependencyProperty StickyEdgeProperty =
            DependencyProperty.Register("StickyEdge",
                typeof (ScreenEdge),
                typeof (GadgetControl),
                new FrameworkPropertyMetadata(ScreenEdge.Top,
                    OnStickyEdgeChanged));

        #endregion

        #region Constructors

        static GadgetControl()
        {
            // Points the default style key at this type so the control gets its own theme style
            // instead of ContentControl's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof (GadgetControl),
                new FrameworkPropertyMetadata(typeof (GadgetControl)));
        }

        #endregion

        #region Properies

        public Double ContentHeight
        {
            get { return (Double) GetValue(ContentHeightProperty); }
            set { SetValue(ContentHeightProperty, value); }
        }

        public Double ContentWidth
        {
            get { return (Double) GetValue(ContentWidthProperty); }
            set { SetValue(ContentWidthProperty, value); }
        }

        public Double PositionX
        {
            get { return (Double) GetValue(PositionXProperty); }
            set { SetValue(PositionXProperty, value); }
        }

        public Double PositionY
        {
            get { return (Double) GetValue(PositionYProperty); }
            set { SetValue(PositionYProperty, value); }
        }

        public ScreenEdge StickyEdge
        {
            get { return (ScreenEdge) GetValue(StickyEdgeProperty); }
            set { SetValue(StickyEdgeProperty, value); }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Unhooks the handlers from the previous thumb before looking up the new parts, so a
        /// template swap leaves no old thumb still driving this window.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (_dragThumb != null)
            {
                _dragThumb.DragDelta -= _dragThumb_DragDelta;
                _dragThumb.DragCompleted -= _dragThumb_DragCompleted;
            }

            _dragThumb =
                GetTemplateChild(PART_DragThumb) as Thumb;

            // The content part must be a Border; a part of any other type leaves the field null.
            _contentGrid = GetTemplateChild(PART_ContentGrid) as Border;

            if (_dragThumb != null)
            {
                _dragThumb.DragDelta += _dragThumb_DragDelta;
                _dragThumb.DragCompleted += _dragThumb_DragCompleted;
            }

            // Detached first, so re-applying the template does not add duplicate handlers.
            Loaded -= OnLoaded;
            MouseEnter -= OnMouseEnter;
            MouseLeave -= OnMouseLeave;
            Loaded += OnLoaded;
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Pins the content border against the chosen edge and centres it along that edge, so the
        /// width or height animation shrinks it toward the edge. Before the template is applied
        /// this does nothing.
        /// </summary>
        protected virtual void OnStickyEdgeChanged(ScreenEdge oldValue,
            ScreenEdge newValue)
        {
            if (_contentGrid != null)
            {
                switch (newValue)
                {
                    case ScreenEdge.Left:
                        _contentGrid.HorizontalAlignment = HorizontalAlignment.Left;
                        _contentGrid.VerticalAlignment = VerticalAlignment.Center;
                        break;
                    case ScreenEdge.Right:
                        _contentGrid.HorizontalAlignment = HorizontalAlignment.Right;
                        _contentGrid.VerticalAlignment = VerticalAlignment.Center;
                        break;
                    case ScreenEdge.Top:
                        _contentGrid.HorizontalAlignment = HorizontalAlignment.Center;
                        _contentGrid.VerticalAlignment = VerticalAlignment.Top;
                        break;
                    case ScreenEdge.Bottom:
                        _contentGrid.HorizontalAlignment = HorizontalAlignment.Center;
                        _contentGrid.VerticalAlignment = VerticalAlignment.Bottom;
                        break;
                    default:
                        // Reached only for a value outside the four named edges, for example one
                        // cast from an integer.
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Static property callback that forwards old and new values to the virtual instance
        /// method, which subclasses can override.
        /// </summary>
        private static void OnStickyEdgeChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            GadgetControl control = (GadgetControl) d;
            control.OnStickyEdgeChanged((ScreenEdge) e.OldValue,
                (ScreenEdge) e.NewValue);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Waits 300 ms, then shrinks the border to zero over 450 ms on the axis across the edge:
        /// height for top and bottom, width for left and right. HoldEnd keeps it collapsed
        /// afterwards.
        /// </summary>
        private void AnimateClose()
        {
            DoubleAnimation animation = new DoubleAnimation
            {
                Duration = new Duration(TimeSpan.FromMilliseconds(
                    450)),
                BeginTime = TimeSpan.FromMilliseconds(300),
                AccelerationRatio = 0.5,
                FillBehavior = FillBehavior.HoldEnd
            };

            if (StickyEdge == ScreenEdge.Top
                || StickyEdge == ScreenEdge.Bottom)
            {
                animation.To = 0;
                _contentGrid.BeginAnimation(HeightProperty, animation);
            }

            else
            {
                animation.To = 0;
                _contentGrid.BeginAnimation(WidthProperty, animation);
            }
        }

        /// <summary>
        /// Opens faster than it closes: a 150 ms delay and a 300 ms run. A new BeginAnimation on
        /// the same property replaces the running one and starts from the current animated value,
        /// so quick mouse moves reverse it mid-way.
        /// </summary>
        private void AnimateOpen()
        {
            DoubleAnimation animation = new DoubleAnimation
            {
                Duration = new Duration(TimeSpan.FromMilliseconds(
                    300)),
                BeginTime = TimeSpan.FromMilliseconds(150),
                AccelerationRatio = 0.5,
                FillBehavior = FillBehavior.HoldEnd
            };

            if (StickyEdge == ScreenEdge.Top
                || StickyEdge == ScreenEdge.Bottom)
            {
                animation.To = ContentHeight;
                _contentGrid.BeginAnimation(HeightProperty, animation);
            }

            else
            {
                animation.To = ContentWidth;
                _contentGrid.BeginAnimation(WidthProperty, animation);
            }
        }

        /// <summary>
        /// Scores each edge by how close the control's centre is to it, using a 0..1 fraction of
        /// the work area. Example: a 1920×1080 area and centre (200, 540) give top 0.5, bottom 0.5,
        /// left ≈0.90 and right ≈0.10; neither vertical test wins, so the result is Left. A full
        /// tie, with the centre exactly mid-area, falls through to Right.
        /// </summary>
        private ScreenEdge CalculateStickyEdge()
        {
            Rect workArea = SystemParameters.WorkArea;
            Point controlCenter = new Point(_parentWindow.Left + ActualWidth/2,
                _parentWindow.Top + ActualHeight / 2);

            double toTop = (1 - (controlCenter.Y/workArea.Height));
            double toBottom = 1 - toTop;

            double toLeft = (1 - (controlCenter.X/workArea.Width));
            double toRight = 1 - toLeft;

            bool closerToTop = toTop > toBottom;
            bool closerToLeft = toLeft > toRight;

            if (closerToTop && (toTop > toLeft && toTop > toRight))
                return ScreenEdge.Top;
            if (!closerToTop && (toBottom > toLeft && toBottom > toRight))
                return ScreenEdge.Bottom;
            if (closerToLeft && (toLeft > toTop && toLeft > toBottom))
                return ScreenEdge.Left;
            return ScreenEdge.Right;
        }

        /// <summary>
        /// Moves the window on one axis only, keeping the other coordinate. Example: Right with
        /// work area right 1920 and control width 200 sets Left to 1720.
        /// </summary>
        private void MoveToStickyEdge()
        {
            switch (StickyEdge)
            {
                case ScreenEdge.Top:
                    _parentWindow.Top = SystemParameters.WorkArea.Top;
                    break;
                case ScreenEdge.Left:
                    _parentWindow.Left = SystemParameters.WorkArea.Left;
                    break;
                case ScreenEdge.Right:
                    _parentWindow.Left = SystemParameters.WorkArea.Right
                                         - ActualWidth;
                    break;
                case ScreenEdge.Bottom:
                    _parentWindow.Top = SystemParameters.WorkArea.Bottom
                                        - ActualHeight;
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Records the snapped position so a later load reuses it through
            // SetParentWindowProperties.
            PositionX = _parentWindow.Left;
            PositionY = _parentWindow.Top;
        }

        /// <summary>
        /// Order matters: the window is styled and placed at PositionX/PositionY first, so the edge
        /// is computed from that position before snapping and collapsing. Nothing happens when the
        /// control is not hosted in a window.
        /// </summary>
        private void OnLoaded(object sender,
            RoutedEventArgs e)
        {
            _parentWindow = Window.GetWindow(this);

            if (_parentWindow != null)
            {
                SetParentWindowProperties();
                StickyEdge = CalculateStickyEdge();
                MoveToStickyEdge();
                AnimateClose();
            }
        }

        private void OnMouseEnter(object sender,
            MouseEventArgs e)
        {
            AnimateOpen();
        }

        private void OnMouseLeave(object sender,
            MouseEventArgs e)
        {
            AnimateClose();
        }

        /// <summary>
        /// SizeToContent lets the window follow the content border's animated size, and the
        /// transparent background makes the area outside the content see-through.
        /// </summary>
        private void SetParentWindowProperties()
        {
            _parentWindow.ShowInTaskbar = false;
            _parentWindow.WindowStyle = WindowStyle.None;
            _parentWindow.Topmost = true;
            _parentWindow.ResizeMode = ResizeMode.NoResize;
            _parentWindow.SizeToContent = SizeToContent.WidthAndHeight;
            _parentWindow.Background = Brushes.Transparent;

            _parentWindow.Left = PositionX;
            _parentWindow.Top = PositionY;
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// Border template part that is aligned and animated; it stays null if the template has no
        /// such part.
        /// </summary>
        private Border _contentGrid;
        private Thumb _dragThumb;
        /// <summary>
        /// Host window found in OnLoaded; the drag and snap code moves this window.
        /// </summary>
        private Window _parentWindow;

        #endregion

        #region Nested type: ScreenEdge

        public enum ScreenEdge
        {
            Left,
            Right,
            Top,
            Bottom
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// On release, snaps to whichever edge the last drag delta selected.
        /// </summary>
        private void _dragThumb_DragCompleted(object sender,
            DragCompletedEventArgs e)
        {
            MoveToStickyEdge();
        }

        /// <summary>
        /// Moves the window by the drag offset and re-picks the edge at every step, so the border's
        /// alignment follows the pointer live.
        /// </summary>
        private void _dragThumb_DragDelta(object sender,
            DragDeltaEventArgs e)
        {
            _parentWindow.Left += e.HorizontalChange;
            _parentWindow.Top += e.VerticalChange;
            StickyEdge = CalculateStickyEdge();
        }

        #endregion
    }
}
