/*
 * Lets the user pick a region of a frozen desktop snapshot and copies the chosen pixels to the
 * clipboard. On initialization the control grabs the whole desktop image and a list of visible
 * top-level windows. Once loaded, it turns its host window into a borderless, topmost overlay at
 * the top-left of the combined screen bounds. Mouse input drives SelectionMode: hovering
 * auto-selects the window under the cursor, a left press starts a drag rectangle, and release
 * freezes it. SelectionRect is the shared state, kept in step with the cropping mask and the
 * selection content control in both directions. Three routed commands finish, restart or abandon
 * the selection and raise matching bubbling events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Pellenex.SnapnSendLib;
using Pellenex.SnapnSendLib.Win32;

/**
	 <summary>
	 The main screen capture control. This control tracks and highlights the currect window
	 that is hovered over. contains all the logic for capturing the current selection
	 as a user draws a rectangle on the screen with a mouse.
	 </summary>
 */

namespace Pellenex.SnapnSendCustomControlLib.ScreenCapture
{
    /// <summary>
    /// The template must provide the canvas and the selection content control, because
    /// OnApplyTemplate uses them at once. It must also provide the mask, the image and both guide
    /// lines, which the Loaded handler and drag geometry use.
    /// </summary>
    [TemplatePart(Name = PART_HorizontalSelectionGuide, Type = typeof(Line))]
    [TemplatePart(Name = PART_VerticalSelectionGuide, Type = typeof(Line))]
    [TemplatePart(Name = PART_SelectionCanvas, Type = typeof(Canvas))]
    [TemplatePart(Name = PART_CroppingMask, Type = typeof(PuncturedRectangle))]
    [TemplatePart(Name = PART_SelectionAreaContentControl, Type = typeof(ContentControl))]
    [TemplatePart(Name = PART_DesktopImage, Type = typeof (Image))]
    [TemplatePart(Name = PART_SelectionInfoContentPopup, Type = typeof (Popup))]
    public class ScreenCaptureControl : Control
    {
        //----------------------------------------------------------------------------------------
        // Publics

        public enum ScreenCaptureSelectionMode
        {
            /// <summary>
            /// The modes run AutoSelecting, then DragSelecting on a left press, then
            /// SelectionResizing on release. Capture or cancel moves to SelectionComplete, and redo
            /// returns to AutoSelecting. Only AutoSelecting and DragSelecting let mouse moves
            /// recompute SelectionRect.
            /// </summary>
            AutoSelecting,
            DragSelecting,
            SelectionResizing,
            SelectionComplete
        }

        /// <summary>
        /// Gives the direction of the current drag relative to the mouse-down point. Unknown means
        /// the pointer shares an X or Y coordinate with that point, and in that case no stroke
        /// offset is applied to the corners.
        /// </summary>
        public enum ScreenCaptureSelectionQuadrant
        {
            TopLeft,
            TopRight,
            BottomRight,
            BottomLeft,
            Unknown
        }

        /// <summary>
        /// Receives the cropped selection when the capture command runs; the same bitmap is placed
        /// on the clipboard.
        /// </summary>
        public static readonly DependencyProperty CaptureBitmapSourceProperty = DependencyProperty.Register("CaptureBitmapSource",
                                                                                                            typeof (BitmapSource), typeof (ScreenCaptureControl));

        // the entire desktop
        public static readonly DependencyProperty DesktopBitmapSourceProperty = DependencyProperty.Register("DesktopBitmapSource",
                                                                                                            typeof (BitmapSource), typeof (ScreenCaptureControl));

        public static readonly DependencyProperty GuideStrokeProperty = DependencyProperty.Register("GuideStroke", typeof (Brush),
                                                                                                     typeof (ScreenCaptureControl),
                                                                                                     new FrameworkPropertyMetadata(Brushes.Black,
                                                                                                                                   FrameworkPropertyMetadataOptions.
                                                                                                                                       AffectsRender));

        /// <summary>
        /// The thickness is coerced to an even whole number, so half of it is also a whole number:
        /// 5.7 becomes 4 and 3 becomes 2.
        /// </summary>
        public static readonly DependencyProperty GuideStrokeThicknessProperty = DependencyProperty.Register("GuideStrokeThickness", typeof (double),
                                                                                                             typeof (ScreenCaptureControl),
                                                                                                             new FrameworkPropertyMetadata(0d,
                                                                                                                                           FrameworkPropertyMetadataOptions.
                                                                                                                                               AffectsRender,
                                                                                                                                           null,
                                                                                                                                           CoerceGuideStrokeThickness));

        /// <summary>
        /// Sets how deep below a top-level window the hover search may descend when picking a child
        /// window. It defaults to 2, is coerced into 0 to 10, and is nudged by the mouse wheel.
        /// </summary>
        public static readonly DependencyProperty MaxChildWindowSelectionDepthProperty = DependencyProperty.Register("MaxChildWindowSelectionDepth",
                                                                                                                     typeof (int),
                                                                                                                     typeof (ScreenCaptureControl),
                                                                                                                     new FrameworkPropertyMetadata(2,
                                                                                                                                                   OnMaxChildWindowSelectionDepthChanged,
                                                                                                                                                   CoerceMaxChildWindowSelectionDepthValue));

        /// <summary>
        /// Updated with the pointer position in control coordinates on every mouse move, whatever
        /// the mode.
        /// </summary>
        public static readonly DependencyProperty MousePosXProperty = DependencyProperty.Register("MousePosX", typeof (double),
                                                                                                  typeof (ScreenCaptureControl));

        public static readonly DependencyProperty MousePosYProperty = DependencyProperty.Register("MousePosY", typeof (double),
                                                                                                  typeof (ScreenCaptureControl));

        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode",
                                                                                                      typeof (ScreenCaptureSelectionMode),
                                                                                                      typeof (ScreenCaptureControl),
                                                                                                      new FrameworkPropertyMetadata(
                                                                                                                                    ScreenCaptureSelectionMode.
                                                                                                                                        AutoSelecting));

        /// <summary>
        /// The event is registered lazily on first access. The null check ensures the name is
        /// registered with EventManager only once, since registering the same event name for the
        /// same owner twice throws.
        /// </summary>
        public static RoutedEvent CancelCaptureEvent
        {
            get
            {
                if (_cancelCaptureEvent == null)
                {
                    _cancelCaptureEvent = EventManager.RegisterRoutedEvent("CancelCapture", RoutingStrategy.Bubble,
                                                                           typeof (RoutedEventHandler), typeof (ScreenCaptureControl));
                }

                return _cancelCaptureEvent;
            }
        }

        /// <summary>
        /// Lazily registered like CancelCaptureEvent; it bubbles from the control after a capture
        /// attempt, just before the host window closes.
        /// </summary>
        public static RoutedEvent CaptureSelectionEvent
        {
            get
            {
                if (_captureSelectionEvent == null)
                {
                    _captureSelectionEvent = EventManager.RegisterRoutedEvent("CaptureSelection", RoutingStrategy.Bubble,
                                                                              typeof (RoutedEventHandler),
                                                                              typeof (ScreenCaptureControl));
                }

                return _captureSelectionEvent;
            }
        }

        /// <summary>
        /// Lazily registered; it is raised after the selection is reset to AutoSelecting, and the
        /// window stays open.
        /// </summary>
        public static RoutedEvent RedoSelectionEvent
        {
            get
            {
                if (_redoSelectionEvent == null)
                {
                    _redoSelectionEvent = EventManager.RegisterRoutedEvent("RedoSelection", RoutingStrategy.Bubble,
                                                                           typeof (RoutedEventHandler), typeof (ScreenCaptureControl));
                }

                return _redoSelectionEvent;
            }
        }

        /// <summary>
        /// The selection in this control's coordinates. Setting it moves the cropping mask's hole
        /// and the selection content control through OnSelectionRectChanged.
        /// </summary>
        public static readonly DependencyProperty SelectionRectProperty = DependencyProperty.Register("SelectionRect", typeof (Rect),
                                                                                                      typeof (ScreenCaptureControl),
                                                                                                      new FrameworkPropertyMetadata(new Rect(0, 0, 0, 0),
                                                                                                                                    OnSelectionRectChanged));

        /// <summary>
        /// Points the default style lookup at this type, so the theme template for
        /// ScreenCaptureControl is applied.
        /// </summary>
        static ScreenCaptureControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (ScreenCaptureControl), new FrameworkPropertyMetadata(typeof (ScreenCaptureControl)));
        }

        /// <summary>
        /// The CLR event wrappers route handlers through AddHandler and RemoveHandler on the routed
        /// event, so listeners on ancestors also see the bubbling event.
        /// </summary>
        public event RoutedEventHandler CancelCapture
        {
            add
            {
                AddHandler(CancelCaptureEvent, value);
            }

            remove
            {
                RemoveHandler(CancelCaptureEvent, value);
            }
        }

        public event RoutedEventHandler CaptureSelection
        {
            add
            {
                AddHandler(CaptureSelectionEvent, value);
            }

            remove
            {
                RemoveHandler(CaptureSelectionEvent, value);
            }
        }

        public event RoutedEventHandler RedoSelection
        {
            add
            {
                AddHandler(RedoSelectionEvent, value);
            }

            remove
            {
                RemoveHandler(RedoSelectionEvent, value);
            }
        }

        /// <summary>
        /// The class command binding that routes to CancelCapture_Executed is registered only when
        /// this getter first runs. Until something reads this property, the command has no handler
        /// on the control.
        /// </summary>
        public static RoutedCommand CancelCaptureCommand
        {
            get
            {
                if (_cancelCaptureCommand == null)
                {
                    _cancelCaptureCommand = new RoutedCommand("Cancel Capture", typeof (ScreenCaptureControl));

                    CommandManager.RegisterClassCommandBinding(typeof(ScreenCaptureControl), new CommandBinding(_cancelCaptureCommand, CancelCapture_Executed,
                                                                                                                CancelCapture_CanExecute));
                }

                return _cancelCaptureCommand;
            }
        }

        /// <summary>
        /// Uses the same lazy registration as CancelCaptureCommand; CanExecute allows it only while
        /// dragging or resizing.
        /// </summary>
        public static RoutedCommand CaptureSelectionCommand
        {
            get
            {
                if (_captureSelectionCommand == null)
                {
                    _captureSelectionCommand = new RoutedCommand("Capture Selection", typeof (ScreenCaptureControl));

                    CommandManager.RegisterClassCommandBinding(typeof(ScreenCaptureControl), new CommandBinding(_captureSelectionCommand, CaptureSelection_Executed,
                                                                                                                CaptureSelection_CanExecute));
                }

                return _captureSelectionCommand;
            }
        }

        /// <summary>
        /// Uses the same lazy registration; CanExecute allows it only while dragging or resizing,
        /// and executing it restarts hover selection.
        /// </summary>
        public static RoutedCommand RedoSelectionCommand
        {
            get
            {
                if (_redoSelectionCommand == null)
                {
                    _redoSelectionCommand = new RoutedCommand("Redo Selection", typeof (ScreenCaptureControl));

                    CommandManager.RegisterClassCommandBinding(typeof(ScreenCaptureControl), new CommandBinding(_redoSelectionCommand, RedoSelection_Executed,
                                                                                                                RedoSelection_CanExecute));
                }

                return _redoSelectionCommand;
            }
        }

        public BitmapSource CaptureBitmapSource
        {
            get
            { 
                return (BitmapSource) GetValue(CaptureBitmapSourceProperty);
            }

            set
            {
                SetValue(CaptureBitmapSourceProperty, value);
            }
        }

        public BitmapSource DesktopBitmapSource
        {
            get
            {
                return (BitmapSource) GetValue(DesktopBitmapSourceProperty);
            }

            set
            {
                SetValue(DesktopBitmapSourceProperty, value);
            }
        }

        public Brush GuideStroke
        {
            get
            {
                return (Brush) GetValue(GuideStrokeProperty);
            }

            set
            {
                SetValue(GuideStrokeProperty, value);
            }
        }

        public double GuideStrokeThickness
        {
            get
            {
                return (double) GetValue(GuideStrokeThicknessProperty);
            }

            set
            {
                SetValue(GuideStrokeThicknessProperty, value);
            }
        }

        public int MaxChildWindowSelectionDepth
        {
            get
            {
                return (int) GetValue(MaxChildWindowSelectionDepthProperty);
            }

            set
            {
                SetValue(MaxChildWindowSelectionDepthProperty, value);
            }
        }

        public double MousePosX
        {
            get
            {
                return (double) GetValue(MousePosXProperty);
            }

            set
            {
                SetValue(MousePosXProperty, value);
            }
        }

        public double MousePosY
        {
            get
            {
                return (double) GetValue(MousePosYProperty);
            }

            set
            {
                SetValue(MousePosYProperty, value);
            }
        }

        public ScreenCaptureSelectionMode SelectionMode
        {
            get
            {
                return (ScreenCaptureSelectionMode) GetValue(SelectionModeProperty);
            }

            set
            {
                SetValue(SelectionModeProperty, value);
            }
        }

        public Rect SelectionRect
        {
            get
            {
                return (Rect) GetValue(SelectionRectProperty);
            }

            set
            {
                SetValue(SelectionRectProperty, value);
            }
        }

        /// <summary>
        /// Template parts are looked up with as-casts, so a missing or mistyped part becomes null.
        /// The canvas is sized immediately, and the Loaded and LayoutUpdated handlers are attached
        /// here because they work on these parts.
        /// </summary>
        public override void OnApplyTemplate()
        {
            _selectionCanvas = GetTemplateChild(PART_SelectionCanvas) as Canvas;

            // selection guide rectangle
            _horizontalSelectionGuide = GetTemplateChild(PART_HorizontalSelectionGuide) as Line;
            _verticalSelectionGuide = GetTemplateChild(PART_VerticalSelectionGuide) as Line;

            _croppingMask = GetTemplateChild(PART_CroppingMask) as PuncturedRectangle;

            // transparent selection rectangle
            _selectionAreaContentControl = GetTemplateChild(PART_SelectionAreaContentControl) as ContentControl;

            _desktopImage = GetTemplateChild(PART_DesktopImage) as Image;

            SetSelectionCanvasSize();
            Loaded += OnScreenCaptureControlLoaded;
            _selectionAreaContentControl.LayoutUpdated += OnSelectionAreaContentControlLayoutUpdated;

            base.OnApplyTemplate();
        }

        /// <summary>
        /// Captures the desktop and the visible window list when the control is initialized. The
        /// overlay therefore shows and hit-tests the screen as it was at that moment, not live.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            SetScreenCaptureBitmapSources();
            SetDesktopWindowList();

            base.OnInitialized(e);
        }

        /// <summary>
        /// Hook for derived classes, called with the coerced old and new depth; it does nothing
        /// here.
        /// </summary>
        protected virtual void OnMaxChildWindowSelectionDepthChanged(int oldValue, int newValue){}

        /// <summary>
        /// Only a press in AutoSelecting starts a drag and records its anchor. Presses in later
        /// modes leave the selection alone.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (SelectionMode == ScreenCaptureSelectionMode.AutoSelecting)
            {
                _mouseDownPoint = e.GetPosition(this);
                SelectionMode = ScreenCaptureSelectionMode.DragSelecting;
            }

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            var point = e.GetPosition(this);

            // Release freezes the rectangle, because SelectionResizing is not one of the modes in
            // which moves recompute it. A click without movement keeps the auto-selected window
            // rectangle, since a drag recomputes only once the pointer leaves the mouse-down
            // point.
            if (SelectionMode != ScreenCaptureSelectionMode.SelectionComplete)
            {
                SelectionMode = ScreenCaptureSelectionMode.SelectionResizing;
            }
                

            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            var point = e.GetPosition(this);

            MousePosX = point.X;
            MousePosY = point.Y;

            // Both branches make the same call; RecalculateSelectionRect chooses between window
            // hit-testing and drag geometry by mode.
            if (SelectionMode == ScreenCaptureSelectionMode.DragSelecting)
            {
                    RecalculateSelectionRect(point);
            }
            else if (SelectionMode == ScreenCaptureSelectionMode.AutoSelecting)
            {
                RecalculateSelectionRect(point);
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Scrolling forward (positive delta) lowers the depth by one, and scrolling backward
            // raises it; coercion keeps it within 0 to 10. For example, depth 2 with delta +120
            // becomes 1. Recalculating at once lets a hover selection switch to the window found
            // at the new depth.
            MaxChildWindowSelectionDepth -= Math.Sign(e.Delta);
            RecalculateSelectionRect(e.GetPosition(this));
            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Classifies the drag by comparing the pointer with the mouse-down point, with Y growing
        /// downward. Example: a press at (100,100) and the pointer at (80,120) give isDragUp false
        /// and isDragLeft true, so the result is BottomLeft.
        /// </summary>
        private ScreenCaptureSelectionQuadrant CalculateSelectionQuadrant(Point mousePos)
        {
            var isDragUp   = mousePos.Y < _mouseDownPoint.Y;
            var isDragLeft = mousePos.X < _mouseDownPoint.X;

            ScreenCaptureSelectionQuadrant quadrant;
            // An equal X or Y means a zero-width or zero-height drag, which is reported as Unknown
            // before any direction test.
            if (mousePos.X == _mouseDownPoint.X || mousePos.Y == _mouseDownPoint.Y) // straight lines
            {
                quadrant = ScreenCaptureSelectionQuadrant.Unknown;
            }
            else if (isDragUp && isDragLeft)
            {
                quadrant = ScreenCaptureSelectionQuadrant.TopLeft;
            }
            else if (isDragUp && (!isDragLeft))
            {
                quadrant= ScreenCaptureSelectionQuadrant.TopRight;
            }
            else if (isDragLeft)
            {
                quadrant= ScreenCaptureSelectionQuadrant.BottomLeft;
            }
            else
            {
                quadrant = ScreenCaptureSelectionQuadrant.BottomRight;
            }
            return quadrant;
        }

        /// <summary>
        /// Cancel is allowed in every mode except SelectionComplete, including while hovering.
        /// </summary>
        private bool CanCancelCapture() => SelectionMode != ScreenCaptureSelectionMode.SelectionComplete;

        /// <summary>
        /// With four modes, this permits capture only in DragSelecting or SelectionResizing;
        /// CanRedoSelection below applies the same rule.
        /// </summary>
        private bool CanCaptureSelection() => SelectionMode != ScreenCaptureSelectionMode.SelectionComplete &&
                                              SelectionMode != ScreenCaptureSelectionMode.AutoSelecting;

        private bool CanRedoSelection() => SelectionMode != ScreenCaptureSelectionMode.SelectionComplete &&
                                           SelectionMode != ScreenCaptureSelectionMode.AutoSelecting;

        private void CloseParentWindow()
        {
            Window.GetWindow(this).Close();
        }

        /// <summary>
        /// Truncates half the value toward zero and doubles it, giving an even integer: 7.9 gives
        /// 6, and -3 gives -2.
        /// </summary>
        private static double CoerceGuideStrokeThickness(double value) => ((int) (value/2))*2;

        /// <summary>
        /// Because the binding is registered for this class, the sender is the control instance.
        /// Marking the args handled stops the query from routing further.
        /// </summary>
        private static void CancelCapture_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            var screenCaptureControl = sender as ScreenCaptureControl;

            args.CanExecute = screenCaptureControl.CanCancelCapture();
            args.Handled = true;
        }

        private static void CancelCapture_Executed(object sender, ExecutedRoutedEventArgs args)
        {
            var screenCaptureControl = sender as ScreenCaptureControl;
            screenCaptureControl.OnCancelCapture();
            args.Handled = true;
        }

        private static void CaptureSelection_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            var screenCaptureControl = sender as ScreenCaptureControl;

            args.CanExecute = screenCaptureControl.CanCaptureSelection();
            args.Handled = true;
        }

        private static void CaptureSelection_Executed(object sender, ExecutedRoutedEventArgs args)
        {
            var screenCaptureControl = sender as ScreenCaptureControl;

            screenCaptureControl.OnCaptureSelection();
            args.Handled = true;
        }

        private static object CoerceGuideStrokeThickness(DependencyObject d, object value) => CoerceGuideStrokeThickness((double) value);

        /// <summary>
        /// Clamps the depth to 0 through 10 before it is stored. A wheel scroll past either end
        /// therefore leaves the value as it was: at 0, a forward scroll asks for -1 and gets 0.
        /// </summary>
        private static object CoerceMaxChildWindowSelectionDepthValue(DependencyObject d, object value)
        {
            var newValue = (int) value;

            if (newValue < 0)
            {
                newValue = 0;
            }
            else if (newValue > 10)
            {
                newValue = 10;
            }
            return newValue;
        }

        private static void OnMaxChildWindowSelectionDepthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var screenCaptureControl = (ScreenCaptureControl) d;
            screenCaptureControl.OnMaxChildWindowSelectionDepthChanged((int) e.OldValue, (int) e.NewValue);
        }

        private static void OnSelectionRectChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var screenCaptureControl = (ScreenCaptureControl) d;
            screenCaptureControl.OnSelectionRectChanged((Rect) args.OldValue, (Rect) args.NewValue);
        }

        private static void RedoSelection_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            var screenCaptureControl = sender as ScreenCaptureControl;

            args.CanExecute = screenCaptureControl.CanRedoSelection();
            args.Handled = true;
        }

        private static void RedoSelection_Executed(object sender, ExecutedRoutedEventArgs args)
        {
            var screenCaptureControl = sender as ScreenCaptureControl;

            screenCaptureControl.OnRedoSelection();
            args.Handled = true;
        }

        /// <summary>
        /// Resets the selection to a zero rectangle at the origin and clears the hover handle,
        /// raises CancelCapture, and then closes the host window.
        /// </summary>
        private void OnCancelCapture()
        {
            SelectionMode = ScreenCaptureSelectionMode.SelectionComplete;

            SelectionRect = new Rect();
            _currentAutoSelectedWindowHandle = IntPtr.Zero;

            RoutedEventArgs routedEventArgs = new RoutedEventArgs {RoutedEvent = CancelCaptureEvent};

            RaiseEvent(routedEventArgs);

            CloseParentWindow();
        }

        /// <summary>
        /// Clips SelectionRect to the desktop bitmap's Width and Height, which are in
        /// device-independent units, before cropping. A selection that runs past the snapshot is
        /// trimmed to it.
        /// </summary>
        private void OnCaptureSelection()
        {
            try
            {
                var selectedRegion = Rect.Intersect(new Rect(0, 0, DesktopBitmapSource.Width,
                                                             DesktopBitmapSource.Height), SelectionRect);
                var image = new Image {Width = selectedRegion.Width, Height = selectedRegion.Height};
                // The Int32Rect truncates each value: a region at (10.6, 20.4) of size 100.9 by
                // 50.2 becomes (10, 20, 100, 50).
                var croppedBitmap = new CroppedBitmap(DesktopBitmapSource,
                                                      new Int32Rect((int)selectedRegion.X, 
                                                                    (int)selectedRegion.Y,
                                                                    (int)selectedRegion.Width,
                                                                    (int)selectedRegion.Height));
                image.Source = (ImageSource)croppedBitmap;
                CaptureBitmapSource = (BitmapSource)image.Source;
                Clipboard.SetImage(CaptureBitmapSource);
            }
            catch (Exception)
            {
            }

            // These steps run whether or not cropping or the clipboard threw, because the catch
            // swallows every exception. CaptureSelection is raised and the window closes either
            // way. CaptureBitmapSource keeps its earlier value if the failure came before it was
            // assigned.
            SelectionMode = ScreenCaptureSelectionMode.SelectionComplete;
            RoutedEventArgs routedEventArgs = new RoutedEventArgs {RoutedEvent = CaptureSelectionEvent};

            RaiseEvent(routedEventArgs);

            CloseParentWindow();
        }

        /// <summary>
        /// Returns to hover selection without closing the window. Clearing
        /// _currentAutoSelectedWindowHandle lets the next mouse move select the same window again.
        /// </summary>
        private void OnRedoSelection()
        {
            SelectionMode = ScreenCaptureSelectionMode.AutoSelecting;

            SelectionRect = new Rect();
            _currentAutoSelectedWindowHandle = IntPtr.Zero;

            RoutedEventArgs routedEventArgs = new RoutedEventArgs {RoutedEvent = RedoSelectionEvent};

            RaiseEvent(routedEventArgs);
        }

        /// <summary>
        /// Runs once the control is in the visual tree. It shows the snapshot, makes the host
        /// window an overlay and stretches the guide lines across the control. It also sets the
        /// mask's outer rectangle to the full control size, so the SelectionRect hole is cut out of
        /// it.
        /// </summary>
        private void OnScreenCaptureControlLoaded(object sender, RoutedEventArgs e)
        {
            _desktopImage.Source = DesktopBitmapSource;
            SetParentWindowProperties();
            SetSelectionGuideSizes();
            _croppingMask.ExteriorRect = new Rect(0, 0, ActualWidth, ActualHeight);
        }

        /// <summary>
        /// Reads the content control's canvas position and size back into SelectionRect, so the
        /// selection follows any change made to that control. This runs on every layout pass. It
        /// settles because setting an equal Rect raises no change notification, and
        /// OnSelectionRectChanged also ignores equal values.
        /// </summary>
        private void OnSelectionAreaContentControlLayoutUpdated(object sender, EventArgs args)
        {
            SelectionRect = new Rect(new Point (Canvas.GetLeft(_selectionAreaContentControl),
                                                Canvas.GetTop(_selectionAreaContentControl)),
                                     new Size (_selectionAreaContentControl.Width,
                                               _selectionAreaContentControl.Height));
        }

        /// <summary>
        /// Pushes a new selection to the mask hole and the content control. Rect.Empty is skipped,
        /// but a zero rectangle such as new Rect() from cancel or redo is not IsEmpty, so it still
        /// collapses both.
        /// </summary>
        private void OnSelectionRectChanged(Rect oldValue, Rect newValue)
        {
            if (!newValue.IsEmpty && oldValue != newValue)
            {
                _croppingMask.InteriorRect = newValue;
                
                Canvas.SetLeft(_selectionAreaContentControl, newValue.Left);
                Canvas.SetTop(_selectionAreaContentControl, newValue.Top);
                _selectionAreaContentControl.Width = newValue.Width;
                _selectionAreaContentControl.Height = newValue.Height;
            }
        }

        /// <summary>
        /// Recomputes SelectionRect for the pointer position according to the current mode.
        /// SelectionResizing and SelectionComplete match no case, so they leave it unchanged.
        /// </summary>
        private void RecalculateSelectionRect(Point pos)
        {
            var mode = SelectionMode;
            switch (mode)
            {
                case ScreenCaptureSelectionMode.AutoSelecting:

                    // The query is lazy. For each listed top-level window, in list order, it asks
                    // for the visible window at the screen point up to
                    // MaxChildWindowSelectionDepth levels down and drops zero handles. The foreach
                    // evaluates it only until it stops, so the list order decides which window
                    // wins.
                    var visibleWindows = from windowHandle in _visibleDesktopWindowList
                                         let childWindowHandle = ManagedWrappers.TryGetVisibleWindowFromScreenPoint(windowHandle,
                                                                                                PointToScreen(pos),
                                                                                                MaxChildWindowSelectionDepth)
                                         where childWindowHandle != IntPtr.Zero
                                         select childWindowHandle;

                    // for the first visible window not equal to the current window that contains the specified point
                    foreach (IntPtr windowHandle in visibleWindows)
                    {
                        // Reaching the window that is already selected stops the search without
                        // change, so moving over the same window does not reset SelectionRect. If
                        // GetWindowRect fails, the next candidate is tried.
                        if (_currentAutoSelectedWindowHandle != windowHandle)
                        {
                            Rect visibleWindowRect = new Rect();

                            if (ManagedWrappers.GetWindowRect(windowHandle, ref visibleWindowRect))
                            {
                                // The window rectangle is in screen coordinates. For right-to-left
                                // flow the top-right corner is the anchor, and PointFromScreen
                                // converts it into control coordinates.
                                var visibleWindowPos = FlowDirection == FlowDirection.LeftToRight ? visibleWindowRect.Location : visibleWindowRect.TopRight;

                                SelectionRect = new Rect(PointFromScreen(visibleWindowPos), visibleWindowRect.Size);
                                _currentAutoSelectedWindowHandle = windowHandle;
                                break;
                            }
                        }
                        else
                        {
                            break;   // nothing to do here
                        }
                    }
                    break;

                case ScreenCaptureSelectionMode.DragSelecting:

                    // No rectangle is set until the pointer moves away from the anchor.
                    if (_mouseDownPoint != pos)
                    {
                        // The names are nominal: nwCorner is always the anchor and seCorner the
                        // pointer, whatever the drag direction, and Rect(Point, Point) normalises
                        // them.
                        var nwCorner = _mouseDownPoint;   
                        var seCorner = pos;

                        var q = CalculateSelectionQuadrant(pos);
                        switch (q)
                        {
                            // Each case moves both corners inward by half of the guide stroke,
                            // using the vertical guide for X and the horizontal guide for Y.
                            // Example, BottomRight with stroke 4: dragging from (100,100) to
                            // (200,150) gives corners (102,102) and (198,148), a 96 by 46
                            // selection. Unknown matches no case, so no offset is applied.
                            case ScreenCaptureSelectionQuadrant.TopLeft:
                                {
                                    nwCorner.Offset(-_verticalSelectionGuide.StrokeThickness/2, -_horizontalSelectionGuide.StrokeThickness/2);
                                    seCorner.Offset(_verticalSelectionGuide.StrokeThickness/2, _horizontalSelectionGuide.StrokeThickness/2);
                                    break;
                                }

                            case ScreenCaptureSelectionQuadrant.TopRight:
                                {
                                    nwCorner.Offset(_verticalSelectionGuide.StrokeThickness/2, -_horizontalSelectionGuide.StrokeThickness/2);
                                    seCorner.Offset(-_verticalSelectionGuide.StrokeThickness/2, _horizontalSelectionGuide.StrokeThickness/2);
                                    break;
                                }

                            case ScreenCaptureSelectionQuadrant.BottomLeft:
                                {
                                    nwCorner.Offset(-_verticalSelectionGuide.StrokeThickness/2, _horizontalSelectionGuide.StrokeThickness/2);
                                    seCorner.Offset(_verticalSelectionGuide.StrokeThickness/2, -_horizontalSelectionGuide.StrokeThickness/2);
                                    break;
                                }

                            case ScreenCaptureSelectionQuadrant.BottomRight:
                                {
                                    nwCorner.Offset(_verticalSelectionGuide.StrokeThickness/2, _horizontalSelectionGuide.StrokeThickness/2);
                                    seCorner.Offset(-_verticalSelectionGuide.StrokeThickness/2, -_horizontalSelectionGuide.StrokeThickness/2);
                                    break;
                                }            
                        }

                        SelectionRect = new Rect(nwCorner, seCorner);
                    }
                    break;
            }
        }

        /// <summary>
        /// Takes the window list once; only this snapshot is searched by hover selection
        /// afterwards.
        /// </summary>
        private void SetDesktopWindowList()
        {
            _visibleDesktopWindowList = ManagedWrappers.EnumVisibleWindows();
        }

        /// <summary>
        /// Turns the host window into a borderless, topmost, non-resizable overlay with no taskbar
        /// entry. The window is placed at the top-left of the combined screen bounds and sized to
        /// its content. Nothing happens when the control has no window.
        /// </summary>
        private void SetParentWindowProperties()
        {
            var window = Window.GetWindow(this);

            if (window != null)
            {
                window.ShowInTaskbar = false;
                window.WindowStyle = WindowStyle.None;

                var allScreenBounds = Utils.GetAllScreenBounds();

                window.Left = allScreenBounds.Left;
                window.Top = allScreenBounds.Top;
                window.Topmost = true;
                window.ResizeMode = ResizeMode.NoResize;
                window.SizeToContent = SizeToContent.WidthAndHeight;
            }
        }

        /// <summary>
        /// GetDesktopImage fills the local by reference, and whatever it leaves there, including
        /// null, becomes DesktopBitmapSource.
        /// </summary>
        private void SetScreenCaptureBitmapSources()
        {
            BitmapSource imageDesktop = null;
            ManagedWrappers.GetDesktopImage(ref imageDesktop);
            DesktopBitmapSource = imageDesktop;
        }

        /// <summary>
        /// Reads the non-public static SystemParameters properties DpiX and Dpi through reflection
        /// and scales the guide margin by dpi/96. Example: at 144 dpi the scale is 1.5, so the
        /// canvas grows by 24 units beyond the combined screen bounds in each dimension.
        /// </summary>
        private void SetSelectionCanvasSize()
        {
            var dpiXInfo = typeof (SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
            var dpiYInfo = typeof (SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static);

            var dpix = (int) dpiXInfo.GetValue(null, null);
            var dpiy = (int) dpiYInfo.GetValue(null, null);
            var scalex = dpix/96.0;
            var scaley = dpiy/96.0;

            var allScreenBounds = Utils.GetAllScreenBounds();
            _selectionCanvas.Width = allScreenBounds.Width + 16*scalex;     // 8 extra pixels for both the left and right selection guides
            _selectionCanvas.Height = allScreenBounds.Height + 16*scaley;   // 8 extra pixels for both the top and bottom selection guides
        }

        /// <summary>
        /// Sets only the length of each guide: the horizontal line spans the full width, and the
        /// vertical line spans the full height.
        /// </summary>
        private void SetSelectionGuideSizes()
        {
            _horizontalSelectionGuide.X1 = 0;
            _horizontalSelectionGuide.X2 = ActualWidth;

            _verticalSelectionGuide.Y1 = 0;
            _verticalSelectionGuide.Y2 = ActualHeight;
        }

        //----------------------------------------------------------------------------------------
        // Privates

        private const string PART_CroppingMask = "PART_CroppingMask";
        private const string PART_DesktopImage = "PART_DesktopImage";
        private const string PART_HorizontalSelectionGuide = "PART_HorizontalSelectionGuide";
        private const string PART_SelectionAreaContentControl = "PART_SelectionAreaContentControl";
        private const string PART_SelectionCanvas = "PART_SelectionCanvas";
        private const string PART_SelectionInfoContentPopup = "PART_SelectionInfoContentPopup";
        private const string PART_VerticalSelectionGuide = "PART_VerticalSelectionGuide";

        /// <summary>
        /// These are backing fields for the lazily registered events and commands; each stays null
        /// until its static property is first read.
        /// </summary>
        private static RoutedCommand _cancelCaptureCommand;
        private static RoutedEvent _cancelCaptureEvent;
        private static RoutedCommand _captureSelectionCommand;
        private static RoutedEvent _captureSelectionEvent;
        private static RoutedCommand _redoSelectionCommand;
        private static RoutedEvent _redoSelectionEvent;

        private PuncturedRectangle _croppingMask;
        /// <summary>
        /// The window currently shown by hover selection. IntPtr.Zero means none, so the next hit
        /// is always applied.
        /// </summary>
        private IntPtr _currentAutoSelectedWindowHandle;
        private Image _desktopImage;
        private Line _horizontalSelectionGuide;
        /// <summary>
        /// The drag anchor in control coordinates, recorded by the press that leaves AutoSelecting.
        /// </summary>
        private Point _mouseDownPoint;
        private ContentControl _selectionAreaContentControl;
        private Canvas _selectionCanvas;
        private Line _verticalSelectionGuide;
        /// <summary>
        /// The top-level windows taken at initialization, searched in order by hover selection.
        /// </summary>
        private List<IntPtr> _visibleDesktopWindowList;
    }
}
