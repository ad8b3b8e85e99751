/*
 * A ListBox that turns mouse clicks and keys into a list of points for a new drawn item, with the
 * number of points set by EditingMode. It reports progress through the bubbling routed events
 * AddNewItemStart, AddNewItemUpdate and AddNewItemEnd. Every captured point is taken relative to
 * the MGVListBoxPanel found in the template on load. On load it also attaches a ResizingAdorner
 * over that panel, which it removes on unload. Switching EditingMode discards the collected
 * points, and switching to Saving renders the panel into PanelBitmapSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Pellenex.SnapnSendLib;

namespace Pellenex.SnapnSendCustomControlLib.MarkupGraphicalViewEdit
{
	/// <summary>
	/// Tells designers that ItemContainerStyle targets MGVListBoxItem, the container type that
	/// GetContainerForItemOverride creates.
	/// </summary>
	[StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(MGVListBoxItem))]
	public class MGVListBox : ListBox
	{
		#region MGVListBox

		#region dependency properties

		/// <summary>
		/// Defaults to Selection; every change goes through OnEditingModeChanged.
		/// </summary>
		public static readonly DependencyProperty EditingModeProperty;

		/// <summary>
		/// Set true when the first point of a new item is placed and false when AddNewItemEnd is
		/// raised; the item adorner also sets it during thumb drags.
		/// </summary>
		public static readonly DependencyProperty IsItemChangingProperty;

		/// <summary>
		/// Last mouse position over the items panel, updated only while a new item already has at
		/// least one point.
		/// </summary>
		public static readonly DependencyProperty NewItemCurrentPositionProperty;

		/// <summary>
		/// Points collected so far for the item being drawn, in the items panel's coordinates.
		/// </summary>
		public static readonly DependencyProperty NewItemPositionsProperty;

		public static readonly DependencyProperty OmitEditableItemsFromPanelBitmapProperty;

		/// <summary>
		/// Receives the RenderTargetBitmap produced by OnUpdatePanelBitmapSource.
		/// </summary>
		public static readonly DependencyProperty PanelBitmapSourceProperty;

		/// <summary>
		/// Registers the dependency properties once for the type and overrides DefaultStyleKey so
		/// the theme style keyed on MGVListBox is the one applied.
		/// </summary>
		static MGVListBox()
		{
			EditingModeProperty = DependencyProperty.Register("EditingMode", typeof(EditingMode), typeof(MGVListBox),
			                                                  new FrameworkPropertyMetadata(EditingMode.Selection, OnEditingModeChanged));

			IsItemChangingProperty = DependencyProperty.Register("IsItemChanging", typeof(bool), typeof(MGVListBox),
			                                                     new FrameworkPropertyMetadata(false));

			NewItemCurrentPositionProperty = DependencyProperty.Register("NewItemCurrentPosition",
			                                                             typeof(Point), typeof(MGVListBox),
			                                                             new FrameworkPropertyMetadata(new Point()));

			NewItemPositionsProperty = DependencyProperty.Register("NewItemPositions", typeof(List<Point>),
			                                                       typeof(MGVListBox),
			                                                       new FrameworkPropertyMetadata(new List<Point>()));

			OmitEditableItemsFromPanelBitmapProperty = DependencyProperty.Register("OmitEditableItemsFromPanelBitmap",
			                                                                                  typeof(bool), typeof(MGVListBox),
			                                                                                  new FrameworkPropertyMetadata(false));
			PanelBitmapSourceProperty = DependencyProperty.Register("PanelBitmapSource", typeof(BitmapSource), typeof(MGVListBox));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(MGVListBox), new FrameworkPropertyMetadata(typeof(MGVListBox)));
		}

		#endregion

		/// <summary>
		/// Set in OnLoaded and released in OnUnLoaded; _adornerLayer is non-null whenever _adorner
		/// is.
		/// </summary>
		private Adorner _adorner;

		private AdornerLayer _adornerLayer;

		/// <summary>
		/// Null until Loaded runs; it is the reference element for every GetPosition call and the
		/// visual rendered into the snapshot.
		/// </summary>
		private MGVListBoxPanel _itemsPanel;

		public MGVListBox()
		{
			// The panel and the adorner layer exist only once the control is in the visual tree,
			// so setup waits for Loaded.
			Loaded += OnLoaded;
			Unloaded += OnUnLoaded;
		}

		#region events

		/// <summary>
		/// CLR wrappers over the routed events, so handlers can also be attached from XAML.
		/// </summary>
		public event RoutedEventHandler AddNewItemEnd
		{
			add { AddHandler(AddNewItemEndEvent, value); }
			remove { RemoveHandler(AddNewItemEndEvent, value); }
		}

		public event RoutedEventHandler AddNewItemStart
		{
			add { AddHandler(AddNewItemStartEvent, value); }
			remove { RemoveHandler(AddNewItemStartEvent, value); }
		}

		public event RoutedEventHandler AddNewItemUpdate
		{
			add { AddHandler(AddNewItemUpdateEvent, value); }
			remove { RemoveHandler(AddNewItemUpdateEvent, value); }
		}

		public event RoutedEventHandler CurrentPositionChanged
		{
			add { AddHandler(CurrentPositionChangedEvent, value); }
			remove { RemoveHandler(CurrentPositionChangedEvent, value); }
		}

		public event RoutedEventHandler PositionsChanged
		{
			add { AddHandler(PositionsChangedEvent, value); }
			remove { RemoveHandler(PositionsChangedEvent, value); }
		}

		#region events private

		/// <summary>
		/// Each static property registers its event the first time it is read and returns the
		/// stored RoutedEvent afterwards.
		/// </summary>
		private static RoutedEvent _addNewItemEndEvent;

		public static RoutedEvent AddNewItemEndEvent
		{
			get
			{
				return _addNewItemEndEvent ??
				       (_addNewItemEndEvent = EventManager.RegisterRoutedEvent("AddNewItemEnd", RoutingStrategy.Bubble,
				                                                               typeof(RoutedEventHandler), typeof(MGVListBox)));
			}
		}

		private static RoutedEvent _addNewItemStartEvent;

		public static RoutedEvent AddNewItemStartEvent
		{
			get
			{
				return _addNewItemStartEvent ??
				       (_addNewItemStartEvent = EventManager.RegisterRoutedEvent("AddNewItemStart", RoutingStrategy.Bubble,
				                                                                 typeof(RoutedEventHandler), typeof(MGVListBox)));
			}
		}

		private static RoutedEvent _addNewItemUpdateEvent;

		public static RoutedEvent AddNewItemUpdateEvent
		{
			get
			{
				return _addNewItemUpdateEvent ??
				       (_addNewItemUpdateEvent = EventManager.RegisterRoutedEvent("AddNewItemUpdate", RoutingStrategy.Bubble,
				                                                                  typeof(RoutedEventHandler), typeof(MGVListBox)));
			}
		}

		private static RoutedEvent _currentPositionChangedEvent;

		public static RoutedEvent CurrentPositionChangedEvent
		{
			get
			{
				return _currentPositionChangedEvent ??
				       (_currentPositionChangedEvent = EventManager.RegisterRoutedEvent("CurrentPositionChanged",
				                                                                       RoutingStrategy.Bubble,
				                                                                       typeof(RoutedEventHandler),
				                                                                       typeof(MGVListBox)));
			}
		}

		private static RoutedEvent _positionsChangedEvent;

		public static RoutedEvent PositionsChangedEvent
		{
			get
			{
				return _positionsChangedEvent ??
				       (_positionsChangedEvent = EventManager.RegisterRoutedEvent("PositionsChanged", RoutingStrategy.Bubble,
				                                                                 typeof(RoutedEventHandler), typeof(MGVListBox)));
			}
		}

		#endregion

		#endregion

		#region properties

		public EditingMode EditingMode
		{
			get { return (EditingMode)GetValue(EditingModeProperty); }
			set { SetValue(EditingModeProperty, value); }
		}

		public bool IsItemChanging
		{
			get { return (bool)GetValue(IsItemChangingProperty); }
			set { SetValue(IsItemChangingProperty, value); }
		}

		public Point NewItemCurrentPosition
		{
			get { return (Point)GetValue(NewItemCurrentPositionProperty); }
			set { SetValue(NewItemCurrentPositionProperty, value); }
		}

		public List<Point> NewItemPositions
		{
			get { return (List<Point>)GetValue(NewItemPositionsProperty); }
			set { SetValue(NewItemPositionsProperty, value); }
		}

		public bool OmitEditableItemsFromPanelBitmap
		{
			get { return (bool)GetValue(OmitEditableItemsFromPanelBitmapProperty); }
			set { SetValue(OmitEditableItemsFromPanelBitmapProperty, value); }
		}

		public BitmapSource PanelBitmapSource
		{
			get { return (BitmapSource)GetValue(PanelBitmapSourceProperty); }
			set { SetValue(PanelBitmapSourceProperty, value); }
		}

		#endregion

		/// <summary>
		/// Forces left-to-right layout whatever FlowDirection is inherited, so captured X
		/// coordinates grow to the right.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			FlowDirection = FlowDirection.LeftToRight;
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new MGVListBoxItem();
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is MGVListBoxItem;
		}

		/// <summary>
		/// Clearing the list in place drops any points left from an unfinished item when the mode
		/// changes.
		/// </summary>
		protected virtual void OnEditingModeChanged(EditingMode oldValue, EditingMode newValue)
		{
			NewItemPositions.Clear();
			if(newValue == EditingMode.Saving)
			{
				OnUpdatePanelBitmapSource();
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Tracks the pointer only after drawing has started, so listeners can preview the next
			// segment.
			if(IsNewItemEditingMode(EditingMode) && NewItemPositions.Count > 0)
			{
				NewItemCurrentPosition = e.GetPosition(_itemsPanel);
				RaiseEvent(new RoutedEventArgs(AddNewItemUpdateEvent));
			}

			base.OnMouseMove(e);
		}

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// Escape or Return ends a multipoint item. Fixed-count modes end on their own when the
			// count is reached, so only MultiPoint is handled here.
			if(e.Key == Key.Escape || e.Key == Key.Return)
			{
				if(EditingMode == EditingMode.Drawing_MultiPoint && CaptureMouse())
				{
					RaiseEvent(new RoutedEventArgs(AddNewItemEndEvent));
					IsItemChanging = false;

					e.Handled = true;
				}
			}

			base.OnKeyDown(e);
		}

		protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
		{
			// A double click also ends a multipoint item when mouse capture succeeds.
			if(EditingMode == EditingMode.Drawing_MultiPoint && CaptureMouse())
			{
				RaiseEvent(new RoutedEventArgs(AddNewItemEndEvent));
				IsItemChanging = false;

				e.Handled = true;
			}

			base.OnPreviewMouseDoubleClick(e);
		}

		protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
		{
			// A right button press ends a multipoint item in the same way as Escape or Return.
			if(EditingMode == EditingMode.Drawing_MultiPoint && CaptureMouse())
			{
				RaiseEvent(new RoutedEventArgs(AddNewItemEndEvent));
				IsItemChanging = false;

				e.Handled = true;
			}

			base.OnPreviewMouseRightButtonDown(e);
		}

		/// <summary>
		/// Adds a point on each left press while the mode still needs more. For TwoPoint, the first
		/// click makes the count 1, sets IsItemChanging and raises Start. The second makes it 2,
		/// raises Update and then End. For OnePoint, a single click raises Start and then End.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			if(IsNewItemEditingMode(EditingMode) &&
			   NewItemPositions.Count < GetNumberOfPositionsForEditingMode(EditingMode) &&
			   CaptureMouse())
			{
				// Copies the list and assigns the copy because SetValue with the same list
				// reference would not be seen as a change.
				List<Point> positions = NewItemPositions.ToList();
				positions.Add(e.GetPosition(_itemsPanel));
				NewItemPositions = positions;

				if(NewItemPositions.Count == 1)
				{
					IsItemChanging = true;
					RaiseEvent(new RoutedEventArgs(AddNewItemStartEvent));
				}
				else
				{
					RaiseEvent(new RoutedEventArgs(AddNewItemUpdateEvent));
				}

				if(NewItemPositions.Count == GetNumberOfPositionsForEditingMode(EditingMode))
				{
					RaiseEvent(new RoutedEventArgs(AddNewItemEndEvent));
					IsItemChanging = false;
				}

				e.Handled = true;
			}

			base.OnPreviewMouseLeftButtonDown(e);
		}

		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			// Lets a press, drag and release place two points in one gesture. For TwoPoint, a
			// press at (10,10) makes the count 1. A release at (50,40) that IsDragGesture reports
			// as a drag from the last point then adds the second point and raises End.
			if(IsNewItemEditingMode(EditingMode) &&
			   NewItemPositions.Count > 0 &&
			   NewItemPositions.Count < GetNumberOfPositionsForEditingMode(EditingMode) &&
			   NewItemPositions.Last().IsDragGesture(e.GetPosition(_itemsPanel)) &&
			   IsMouseCaptured)
			{
				List<Point> positions = NewItemPositions.ToList();
				positions.Add(e.GetPosition(_itemsPanel));
				NewItemPositions = positions;

				if(NewItemPositions.Count == GetNumberOfPositionsForEditingMode(EditingMode))
				{
					RaiseEvent(new RoutedEventArgs(AddNewItemEndEvent));
					IsItemChanging = false;
				}
				else
				{
					RaiseEvent(new RoutedEventArgs(AddNewItemUpdateEvent));
				}

				e.Handled = true;
			}

			base.OnPreviewMouseLeftButtonUp(e);
		}

		protected void OnUnLoaded(object sender, RoutedEventArgs e)
		{
			// Undoes OnLoaded so the adorner does not stay in the layer after the control leaves
			// the tree.
			if(_adorner != null)
			{
				_adornerLayer.Remove(_adorner);
				_adorner = null;
				_adornerLayer = null;
			}
		}

		/// <summary>
		/// Renders the panel at device pixel size. With ActualWidth 200 and M11 1.5, width is
		/// floor(300) = 300 pixels at 144 DPI, so the bitmap keeps the on-screen detail.
		/// </summary>
		protected void OnUpdatePanelBitmapSource()
		{
			if(_itemsPanel != null)
			{
				// PresentationSource is null while the panel is not in a shown window; no snapshot
				// is taken then.
				var source = PresentationSource.FromVisual(_itemsPanel);
				if(source == null)
				{
					return;
				}
				System.Windows.Media.Matrix transform = source.CompositionTarget.TransformToDevice;
				int width = (int)Math.Floor(_itemsPanel.ActualWidth * transform.M11);
				int height = (int)Math.Floor(_itemsPanel.ActualHeight * transform.M22);
				double dpiX = transform.M11 * 96.0f;
				double dpiY = transform.M22 * 96.0f;

				var bitmap = new RenderTargetBitmap(width, height, dpiX, dpiY, System.Windows.Media.PixelFormats.Default);
				bitmap.Render(_itemsPanel);
				PanelBitmapSource = bitmap;
			}
		}

		/// <summary>
		/// The four drawing modes are the only ones in which clicks collect points.
		/// </summary>
		private static bool IsNewItemEditingMode(EditingMode mode)
		{
			return mode == EditingMode.Drawing_OnePoint
			       || mode == EditingMode.Drawing_TwoPoint
			       || mode == EditingMode.Drawing_ThreePoint
			       || mode == EditingMode.Drawing_MultiPoint;
		}

		/// <summary>
		/// Static property-changed callback that forwards the old and new values to the instance
		/// virtual.
		/// </summary>
		private static void OnEditingModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((MGVListBox)d).OnEditingModeChanged((EditingMode)e.OldValue, (EditingMode)e.NewValue);
		}

		/// <summary>
		/// MultiPoint returns int.MaxValue, so the count checks never end it; only a key, a double
		/// click or a right press does. Other modes throw, and callers check IsNewItemEditingMode
		/// first.
		/// </summary>
		private static int GetNumberOfPositionsForEditingMode(EditingMode mode)
		{
			int numInstances;

			switch(mode)
			{
				case EditingMode.Drawing_OnePoint:
					numInstances = 1;
					break;

				case EditingMode.Drawing_TwoPoint:
					numInstances = 2;
					break;

				case EditingMode.Drawing_ThreePoint:
					numInstances = 3;
					break;

				case EditingMode.Drawing_MultiPoint:
					numInstances = int.MaxValue;
					break;

				default:
					throw new NotSupportedException();
			}

			return numInstances;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// The template must contain an MGVListBoxPanel; First throws when no descendant
			// matches.
			_itemsPanel = this.GetDescendantUIElements().First(uiElem => uiElem is MGVListBoxPanel) as MGVListBoxPanel;
			if(_itemsPanel == null)
			{
				throw new NotSupportedException();
			}

			_adornerLayer = AdornerLayer.GetAdornerLayer(this);
			// The adorner is attached to the panel and given this list box.
			_adorner = new ResizingAdorner(_itemsPanel, this);
			_adornerLayer.Add(_adorner);
		}

		#endregion
	}
}
