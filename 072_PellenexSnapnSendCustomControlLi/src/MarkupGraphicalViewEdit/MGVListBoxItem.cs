using Pellenex.SnapnSendLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Pellenex.SnapnSendCustomControlLib.MarkupGraphicalViewEdit
{
	/// <summary>
	/// Defines a base class for items in controls based on MGVListBox.
	/// </summary>
	/// <remarks>
	/// MGVListBoxItem is a specialized UI which defines a square shape with four child points and a (usually) 
	/// semi-transparent rectangle showing all four child points defined by the positions. The location of each 
	/// point visibly changes when the positions are adjusted through databinding.
	/// </remarks>
	public class MGVListBoxItem : ListBoxItem
	{
		/// <summary>
		/// Identifies the <seealso cref="CropPositionsProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CropPositionsProperty = DependencyProperty.Register(
			"CropPositions", typeof(List<Point>), typeof(MGVListBoxItem),
			new FrameworkPropertyMetadata(new List<Point>()));

		/// <summary>
		/// Identifies the <seealso cref="IsCropableProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsCropableProperty = DependencyProperty.Register(
			"IsCropable", typeof(bool), typeof(MGVListBoxItem), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Identifies the <seealso cref="IsEditableProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsEditableProperty = DependencyProperty.Register(
			"IsEditable", typeof(bool), typeof(MGVListBoxItem), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Identifies the <seealso cref="IsMoveableProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsMoveableProperty = DependencyProperty.Register(
			"IsMoveable", typeof(bool), typeof(MGVListBoxItem), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Identifies the <seealso cref="IsRepositionableProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsRepositionableProperty = DependencyProperty.Register(
			"IsRepositionable", typeof(bool), typeof(MGVListBoxItem), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Identifies the <seealso cref="IsResizeableProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsResizeableProperty = DependencyProperty.Register(
			"IsResizeable", typeof(bool), typeof(MGVListBoxItem), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Identifies the <seealso cref="ItemTypeProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ItemTypeProperty = DependencyProperty.Register(
			"ItemType", typeof(MGVItemType), typeof(MGVListBoxItem),
			new FrameworkPropertyMetadata(MGVItemType.Rectangular));

		/// <summary>
		/// Identifies the <seealso cref="MaintainAspectRatioOnResizeProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty MaintainAspectRatioOnResizeProperty = DependencyProperty.Register(
			"MaintainAspectRatioOnResize", typeof(bool), typeof(MGVListBoxItem), new FrameworkPropertyMetadata(false));

		/// <summary>
		/// Identifies the <seealso cref="OriginalPositionsProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OriginalPositionsProperty = DependencyProperty.Register(
			"OriginalPositions", typeof(List<Point>), typeof(MGVListBoxItem), new FrameworkPropertyMetadata(new List<Point>()));

		/// <summary>
		/// Identifies the <seealso cref="PositionsProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty PositionsProperty = DependencyProperty.Register(
			"Positions", typeof(List<Point>), typeof(MGVListBoxItem),
			new FrameworkPropertyMetadata(new List<Point>(), OnPositionsChanged));

		/// <summary>
		/// Defines the default UI for this <seealso cref="System.Windows.Controls.ListBoxItem"/>.
		/// </summary>
		protected Adorner _adorner;

		/// <summary>
		/// The layer on which the UI for the selected <seealso cref="System.Windows.Controls.ListBoxItem"/> will be displayed.
		/// </summary>
		protected AdornerLayer _adornerLayer;

		/// <summary>
		/// Holds a reference to the parent <seealso cref="MGVListBox"/> on which this item was created.
		/// </summary>
		protected MGVListBox _parent;

		/// <summary>
		/// Items captured at mouse-down that the current drag moves; it is cleared on button-up, on
		/// a new mouse-down and when capture is lost for good.
		/// </summary>
		private readonly List<MGVListBoxItem> _selectedItems = new List<MGVListBoxItem>();
		/// <summary>
		/// Last pointer position in item coordinates during a drag; null means no drag is in
		/// progress.
		/// </summary>
		private Point? _dragStartPoint;

		static MGVListBoxItem()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MGVListBoxItem),
				new FrameworkPropertyMetadata(typeof(MGVListBoxItem)));

			// Hooks IsSelected so the adorner is added or removed as selection changes.
			IsSelectedProperty.OverrideMetadata(typeof(MGVListBoxItem),
				new FrameworkPropertyMetadata(OnIsSelectedChanged));
		}

		/// <summary>
		/// Instantiate a Markup Graphical View List Box Item. Call the base constructor using the parameterless constructor.
		/// </summary>
		public MGVListBoxItem()
		{
			// Mouse handlers and adorner are wired on Loaded, not here, because the parent
			// MGVListBox and the adorner layer can only be found once the item is in the visual
			// tree.
			Loaded += MGVListBoxItem_Loaded;
			Unloaded += MGVListBoxItem_Unloaded;
		}

		/// <summary>
		/// Gets/Sets the list of crop-positions to show in the UI of the selected <seealso cref="ListBoxItem"/>.
		/// </summary>
		public List<Point> CropPositions
		{
			get { return (List<Point>)GetValue(CropPositionsProperty); }
			set { SetValue(CropPositionsProperty, value); }
		}

		/// <summary>
		/// Gets/Sets whether the bounding-rectangle of the shape defined by the positions can be cropped. The UI of the  
		/// selected <seealso cref="ListBoxItem"/> will display the <seealso cref="CropPositions"/> accordingly.
		/// </summary>
		public bool IsCropable
		{
			get { return (bool)GetValue(IsCropableProperty); }
			set { SetValue(IsCropableProperty, value); }
		}

		/// <summary>
		/// Gets/Sets whether the item's edit-UI is displayed. This overrides <seealso cref="IsMoveable"/>,
		/// <seealso cref="IsRepositionable"/> and <seealso cref="IsResizeable"/> properties.
		/// </summary>
		public bool IsEditable
		{
			get { return (bool)GetValue(IsEditableProperty); }
			set { SetValue(IsEditableProperty, value); }
		}

		/// <summary>
		/// Gets/Sets whether the <seealso cref="ListBoxItem"/> can be dragged to move over the 
		/// <seealso cref="System.Windows.Controls.Panel"/> of the parent <seealso cref="MGVListBox"/>.
		/// </summary>
		public bool IsMoveable
		{
			get { return (bool)GetValue(IsMoveableProperty); }
			set { SetValue(IsMoveableProperty, value); }
		}

		/// <summary>
		/// Gets/Sets whether the shape defined by the positions can be resized or rotated. The UI of the  
		/// selected <seealso cref="ListBoxItem"/> will display <seealso cref="MGVThumb"/> points for each of the position points and
		/// it can be dragged to reposition each of the <seealso cref="Positions"/> accordingly.
		/// </summary>
		public bool IsRepositionable
		{
			get { return (bool)GetValue(IsRepositionableProperty); }
			set { SetValue(IsRepositionableProperty, value); }
		}

		/// <summary>
		/// Gets/Sets whether the square defined by the positions can be resized. The UI of the  
		/// selected <seealso cref="ListBoxItem"/> will display <seealso cref="MGVThumb"/> points for each of the 
		/// <seealso cref="Positions"/> and it can be dragged to resize the square accordingly.
		/// </summary>
		public bool IsResizeable
		{
			get { return (bool)GetValue(IsResizeableProperty); }
			set { SetValue(IsResizeableProperty, value); }
		}

		/// <summary>
		/// Gets/Sets the type of the item.
		/// </summary>
		public MGVItemType ItemType
		{
			get { return (MGVItemType)GetValue(ItemTypeProperty); }
			set { SetValue(ItemTypeProperty, value); }
		}

		/// <summary>
		/// Gets/Sets whether the aspect ratio of the item is kept when it is resized.
		/// </summary>
		public bool MaintainAspectRatioOnResize
		{
			get { return (bool)GetValue(MaintainAspectRatioOnResizeProperty); }
			set { SetValue(MaintainAspectRatioOnResizeProperty, value); }
		}

		/// <summary>
		/// Gets/Sets the original list of positions when the selection of the selected <seealso cref="ListBoxItem"/> 
		/// was changed. This cannot be called a clone since any CropPositions set on the ListBoxItEm would be available, 
		/// as well.
		/// </summary>
		public List<Point> OriginalPositions
		{
			get { return (List<Point>)GetValue(OriginalPositionsProperty); }
			set { SetValue(OriginalPositionsProperty, value); }
		}

		/// <summary>
		/// Gets/Sets the positions of the shape that has to be defined.
		/// </summary>
		public List<Point> Positions
		{
			get { return (List<Point>)GetValue(PositionsProperty); }
			set { SetValue(PositionsProperty, value); }
		}

		/// <summary>
		/// Crops the shape defined by the Positions.
		/// </summary>
		/// <param name="xChange"></param>
		/// <param name="yChange"></param>
		/// <param name="position">The 0-based index denoting the thumb-point location. (0 - 7)</param>
		public void Crop(double xChange, double yChange, int position)
		{
			if (IsCropable && ItemType == MGVItemType.Rectangular)
				CropRectangularItem(xChange, yChange, position);
		}

		/// <summary>
		/// Moves the shape defined by the Positions.
		/// </summary>
		/// <param name="xChange"></param>
		/// <param name="yChange"></param>
		public void Move(double xChange, double yChange)
		{
			if (IsMoveable)
				MovePositions(xChange, yChange);
		}

		/// <summary>
		/// Repositions the shape defined by the Positions.
		/// </summary>
		/// <param name="xChange"></param>
		/// <param name="yChange"></param>
		/// <param name="position">The 0-based index of the position to move.</param>
		public void Reposition(double xChange, double yChange, int position)
		{
			if (IsRepositionable)
			{
				// Assigning a new list is what raises the property change; changing the existing
				// list in place would not, and the adorner would not re-arrange.
				var newPositions = Positions.ToList();
				// Throws if position is outside the Positions list.
				newPositions[position] = new Point(Positions[position].X + xChange, Positions[position].Y + yChange);
				Positions = newPositions;
			}
		}

		/// <summary>
		/// Resizes the shape defined by the Positions.
		/// </summary>
		/// <param name="xChange"></param>
		/// <param name="yChange"></param>
		/// <param name="position">The 0-based index denoting the thumb-point location. (0 - 7)</param>
		public void Resize(double xChange, double yChange, int position)
		{
			if (IsResizeable && ItemType == MGVItemType.Rectangular)
				ResizeRectangularItem(xChange, yChange, position, MaintainAspectRatioOnResize);
		}

		/// <summary>
		/// Override this to perform an action when the IsSelected property changes.
		/// </summary>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		protected virtual void OnIsSelectedChanged(bool oldValue, bool newValue)
		{
			if (_adornerLayer == null || _adorner == null)
				return;

			if (newValue)
				_adornerLayer.Add(_adorner);
			else
				_adornerLayer.Remove(_adorner);
		}

		/// <summary>
		/// Override this to perform some action when the Positions property has changed.
		/// </summary>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		protected virtual void OnPositionsChanged(List<Point> oldValue, List<Point> newValue)
		{
			// The adorner lays out its thumbs from Positions, so it must re-arrange whenever they
			// change.
			if (_adorner != null)
				_adorner.InvalidateArrange();
		}

		private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((MGVListBoxItem)d).OnIsSelectedChanged((bool)e.OldValue, (bool)e.NewValue);
		}

		private static void OnPositionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((MGVListBoxItem)d).OnPositionsChanged((List<Point>)e.OldValue, (List<Point>)e.NewValue);
		}

		private void CropRectangularItem(double xChange, double yChange, int position)
		{
			// Rectangles are built from points 0 and 2, which are opposite corners in the order
			// used by SetPositions (top-left, top-right, bottom-right, bottom-left).
			var rect1 = new Rect(CropPositions[0], CropPositions[2]);
			var rect2 = new Rect(Positions[0], Positions[2]);
			var origRect = new Rect(OriginalPositions[0], OriginalPositions[2]);

			// Scales the pointer delta from item size to crop size. For example, a crop 50 wide on
			// an item 100 wide turns an xChange of 10 into 5.
			var xChange1 = xChange * rect1.Width / rect2.Width;
			var yChange1 = yChange * rect1.Height / rect2.Height;
			var newRect = GetResizedRect(xChange1, yChange1, rect1, position, false);

			// The crop is applied only while the new crop rectangle stays within the original
			// positions; otherwise the step is dropped and nothing moves.
			if (origRect.Contains(newRect))
			{
				SetCropPositions(Rect.Intersect(origRect, newRect));
				// The item is resized by the unscaled delta, so the item and its crop change
				// together.
				ResizeRectangularItem(xChange, yChange, position, false);
			}
		}

		private static Rect GetResizedRect(double xChange, double yChange, Rect currentRect, int position, bool maintainAspectRatio)
		{
			// Works on a copy so that currentRect stays available for the aspect ratio and as the
			// fallback result.
			var newPositionsRect = new Rect(currentRect.X, currentRect.Y, currentRect.Width, currentRect.Height);

			switch (position)
			{
				// Positions 0 to 3 are corners (top-left, top-right, bottom-right, bottom-left)
				// and 4 to 7 are edges. Each edge zeroes the axis it cannot move and then shares
				// the code of a corner.
				case 0:
				case 4:
					if (position == 4)
						xChange = 0;

					if (maintainAspectRatio)
					{
						// The larger change is derived from the smaller side. For example, on a
						// 100x200 rectangle an xChange of 10 becomes a yChange of 20.
						if (currentRect.Width < currentRect.Height)
							yChange = xChange * currentRect.Height / currentRect.Width;
						else
							xChange = yChange * currentRect.Width / currentRect.Height;
					}

					var point1 = newPositionsRect.TopLeft;
					point1.Offset(xChange, yChange);
					// Clamping to the opposite edges keeps the width and height from going
					// negative; at worst they reach zero.
					point1.X = Math.Min(point1.X, newPositionsRect.Right);
					point1.Y = Math.Min(point1.Y, newPositionsRect.Bottom);
					newPositionsRect = new Rect(point1, newPositionsRect.BottomRight);
					break;
				case 1:
				case 5:
					if (position == 5)
						yChange = 0;

					if (maintainAspectRatio)
					{
						// The sign is flipped because the top-right corner grows outward with +x
						// and -y, so keeping the ratio needs opposite-signed deltas.
						if (currentRect.Width < currentRect.Height)
							yChange = -1 * xChange * currentRect.Height / currentRect.Width;
						else
							xChange = -1 * yChange * currentRect.Width / currentRect.Height;
					}

					var point2 = newPositionsRect.TopRight;
					point2.Offset(xChange, yChange);
					point2.X = Math.Max(point2.X, newPositionsRect.Left);
					point2.Y = Math.Min(point2.Y, newPositionsRect.Bottom);
					newPositionsRect = new Rect(point2, newPositionsRect.BottomLeft);
					break;
				case 2:
				case 6:
					if (position == 6)
						xChange = 0;

					if (maintainAspectRatio)
					{
						if (currentRect.Width < currentRect.Height)
							yChange = xChange * currentRect.Height / currentRect.Width;
						else
							xChange = yChange * currentRect.Width / currentRect.Height;
					}

					var point3 = newPositionsRect.BottomRight;
					point3.Offset(xChange, yChange);
					point3.X = Math.Max(point3.X, newPositionsRect.Left);
					point3.Y = Math.Max(point3.Y, newPositionsRect.Top);
					newPositionsRect = new Rect(newPositionsRect.TopLeft, point3);
					break;
				case 3:
				case 7:
					if (position == 7)
						yChange = 0;

					if (maintainAspectRatio)
					{
						if (currentRect.Width < currentRect.Height)
							yChange = -1 * xChange * currentRect.Height / currentRect.Width;
						else
							xChange = -1 * yChange * currentRect.Width / currentRect.Height;
					}

					var point4 = newPositionsRect.BottomLeft;
					point4.Offset(xChange, yChange);
					point4.X = Math.Min(point4.X, newPositionsRect.Right);
					point4.Y = Math.Max(point4.Y, newPositionsRect.Top);
					newPositionsRect = new Rect(newPositionsRect.TopRight, point4);
					break;
				default:
					throw new NotSupportedException();
			}

			// A zero-width or zero-height rectangle combined with the aspect-ratio division can
			// produce NaN or Infinity; in that case the rectangle is left unchanged.
			if (double.IsNaN(newPositionsRect.Width) || double.IsInfinity(newPositionsRect.Width) || double.IsNaN(newPositionsRect.Height) || double.IsInfinity(newPositionsRect.Height))
				return currentRect;

			return newPositionsRect;
		}

		private void MGVListBoxItemEx_LostMouseCapture(object sender, MouseEventArgs e)
		{
			// Tries to take capture back first. The drag state is reset only if that fails.
			if (_dragStartPoint != null && !CaptureMouse())
			{
				_parent.IsItemChanging = false;
				_dragStartPoint = null;
				_selectedItems.Clear();
			}
		}

		private void MGVListBoxItemEx_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Clears any leftover drag state before deciding whether a new drag starts.
			_parent.IsItemChanging = false;
			_dragStartPoint = null;
			_selectedItems.Clear();

			// Items in edit mode, and clicks that come from a hosted UserControl, do not start a
			// move drag.
			if (IsEditable || e.Source is UserControl)
				return;

			if (CaptureMouse())
			{
				_dragStartPoint = e.GetPosition(this);

				_parent.IsItemChanging = true;

				// Clicking an unselected item moves only that item. Clicking a selected item in
				// multi-select mode moves every selected container.
				if (!IsSelected || _parent.SelectionMode == SelectionMode.Single)
					_selectedItems.Add(this);
				else
					if (_parent.SelectionMode != SelectionMode.Single)
						_selectedItems.AddRange(_parent.SelectedItems
							.Cast<object>()
							.Select(selectedItem => _parent.ItemContainerGenerator.ContainerFromItem(selectedItem))
							.OfType<MGVListBoxItem>());
			}
		}

		private void MGVListBoxItemEx_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			_parent.IsItemChanging = false;
			_dragStartPoint = null;
			_selectedItems.Clear();
			ReleaseMouseCapture();
		}

		private void MGVListBoxItemEx_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (_dragStartPoint != null && e.LeftButton == MouseButtonState.Pressed)
			{
				var currentPos = e.GetPosition(this);
				var xChange = currentPos.X - _dragStartPoint.Value.X;
				var yChange = currentPos.Y - _dragStartPoint.Value.Y;

				foreach (var item in _selectedItems)
				{
					// Selecting the item here makes its adorner appear once it actually moves.
					if (!item.IsSelected)
						item.IsSelected = true;

					item.Move(xChange, yChange);
				}

				// The start point is reset every move, so each Move call gets only the step since
				// the last event, not the total since the press.
				_dragStartPoint = currentPos;
			}
		}

		private void MGVListBoxItem_Loaded(object sender, RoutedEventArgs e)
		{
			PreviewMouseLeftButtonDown += MGVListBoxItemEx_PreviewMouseLeftButtonDown;
			PreviewMouseMove += MGVListBoxItemEx_PreviewMouseMove;
			PreviewMouseLeftButtonUp += MGVListBoxItemEx_PreviewMouseLeftButtonUp;
			LostMouseCapture += MGVListBoxItemEx_LostMouseCapture;

			_parent = this.FindVisualParent<MGVListBox>();
			if (_parent == null)
				throw new NotSupportedException(); // Required parent

			_adornerLayer = AdornerLayer.GetAdornerLayer(this);

			_adorner = new MGVListBoxItemAdorner(this, _parent);

			// OnIsSelectedChanged skipped the adorner before Loaded, so an item that is already
			// selected gets it added here.
			if (IsSelected)
				_adornerLayer.Add(_adorner);
		}

		private void MGVListBoxItem_Unloaded(object sender, RoutedEventArgs e)
		{
			if (_adornerLayer != null)
			{
				// Every adorner on this element is removed, not only _adorner, so none stay on the
				// layer after unload.
				var adorners = _adornerLayer.GetAdorners(this);
				if (adorners != null)
					foreach (var adorner in adorners)
						_adornerLayer.Remove(adorner);
			}

			PreviewMouseLeftButtonDown -= MGVListBoxItemEx_PreviewMouseLeftButtonDown;
			PreviewMouseMove -= MGVListBoxItemEx_PreviewMouseMove;
			PreviewMouseLeftButtonUp -= MGVListBoxItemEx_PreviewMouseLeftButtonUp;
			LostMouseCapture -= MGVListBoxItemEx_LostMouseCapture;
		}

		private void MovePositions(double xChange, double yChange)
		{
			var newPositions = new List<Point>();

			foreach (var position in Positions)
			{
				var newPos = new Point(position.X, position.Y);
				newPos.Offset(xChange, yChange);
				newPositions.Add(newPos);
			}

			Positions = newPositions;
		}

		private void ResizeRectangularItem(double xChange, double yChange, int position, bool maintainAspectRatio)
		{
			var currentRect = new Rect(Positions[0], Positions[2]);
			var newRect = GetResizedRect(xChange, yChange, currentRect, position, maintainAspectRatio);
			SetPositions(newRect);
		}

		private void SetCropPositions(Rect cropRect)
		{
			CropPositions = new List<Point> { cropRect.TopLeft, cropRect.TopRight, cropRect.BottomRight, cropRect.BottomLeft };
		}

		private void SetPositions(Rect rect)
		{
			Positions = new List<Point> { rect.TopLeft, rect.TopRight, rect.BottomRight, rect.BottomLeft };
		}
	}
}
