/*
 * Draws the edit handles over one MGVListBoxItem: a thumb per point for repositioning, four corner
 * thumbs for resizing, eight corner and edge thumbs for cropping, and a dashed bounding rectangle.
 * Which of these exist depends on ItemType and the item's flags. Drag deltas go to the item's
 * Crop, Resize or Reposition with the thumb's index in its list. Drag start and end toggle the
 * owning list box's IsItemChanging. ArrangeOverride centers thumbs on the item's Positions and
 * rebuilds the reposition thumbs when the number of points changes, while GetDesiredTransform
 * shrinks the thumbs against the zoom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using Pellenex.SnapnSendCustomControlLib.Behaviors;
using Pellenex.SnapnSendLib;

namespace Pellenex.SnapnSendCustomControlLib.MarkupGraphicalViewEdit
{
	public class MGVListBoxItemAdorner : Adorner
	{
		/// <summary>
		/// Owning list box, read for its zoom factor and written for IsItemChanging.
		/// </summary>
		protected MGVListBox _parent;

		/// <summary>
		/// Holds every thumb and the rectangle; VisualChildrenCount and GetVisualChild read from it
		/// so WPF renders and hit-tests them.
		/// </summary>
		protected VisualCollection _visualChildren;

		private readonly Rectangle _boundingRectangle;

		/// <summary>
		/// Each thumb list stays null when its feature is off, and ArrangeOverride skips null
		/// lists.
		/// </summary>
		private readonly List<MGVThumb> _cropThumbList;

		private readonly List<MGVThumb> _positionThumbList;

		private readonly List<MGVThumb> _resizeThumbList;

		/// <summary>
		/// Builds only the handles the item allows. Rectangular items may get all kinds, while
		/// Linear and Irregular items get reposition thumbs only.
		/// </summary>
		public MGVListBoxItemAdorner(MGVListBoxItem item, MGVListBox parent) : base(item)
		{
			_parent = parent;
			_visualChildren = new VisualCollection(this);

			switch(item.ItemType)
			{
				case MGVItemType.Rectangular:
					if(item.IsResizeable || item.IsCropable)
					{
						BuildBoundingRectangle(ref _boundingRectangle);
					}

					if(item.IsCropable)
					{
						// List order is the index passed to Crop. Corners run clockwise at 0 to 3
						// and edges at 4 to 7, where edge i+4 sits between corner i and corner
						// i+1.
						_cropThumbList =
							new List<MGVThumb>
								{
									BuildCropThumb(MGVThumbPosition.TopLeft),
									BuildCropThumb(MGVThumbPosition.TopRight),
									BuildCropThumb(MGVThumbPosition.BotRight),
									BuildCropThumb(MGVThumbPosition.BotLeft),
									BuildCropThumb(MGVThumbPosition.Top),
									BuildCropThumb(MGVThumbPosition.Right),
									BuildCropThumb(MGVThumbPosition.Bot),
									BuildCropThumb(MGVThumbPosition.Left)
								};
					}

					if(item.IsResizeable)
					{
						// Resize thumb i is paired with Positions[i], in the same clockwise corner
						// order.
						_resizeThumbList = new List<MGVThumb>
							                   {
								                   BuildResizeThumb(MGVThumbPosition.TopLeft),
								                   BuildResizeThumb(MGVThumbPosition.TopRight),
								                   BuildResizeThumb(MGVThumbPosition.BotRight),
								                   BuildResizeThumb(MGVThumbPosition.BotLeft)
							                   };
					}

					if(item.IsRepositionable)
					{
						_positionThumbList = new List<MGVThumb>();
						BuildIrregularPositionThumbs(item);
					}
					break;

				case MGVItemType.Linear:
				case MGVItemType.Irregular:
					if(item.IsRepositionable)
					{
						_positionThumbList = new List<MGVThumb>();
						BuildIrregularPositionThumbs(item);
					}
					break;

				default:
					// Any other item type has no handle layout.
					throw new NotSupportedException();
			}
		}

		protected override int VisualChildrenCount
		{
			get { return _visualChildren.Count; }
		}

		#region overrides of Adorner

		public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
		{
			// The zoom is taken as e raised to the factor. A factor of ln 2 (about 0.693) gives
			// scale 2, so each thumb is drawn at 0.5 around its center and keeps its size on
			// screen.
			double factor = MouseWheelZoomingBehavior.GetScaleFactor(_parent);
			double scale = Math.Pow(Math.E, factor);

			if(_visualChildren != null)
			{
				foreach(MGVThumb thumb in _visualChildren.OfType<MGVThumb>())
				{
					thumb.RenderTransform = new ScaleTransform(1 / scale, 1 / scale);
					thumb.RenderTransformOrigin = new Point(0.5, 0.5);
				}
			}

			return base.GetDesiredTransform(transform);
		}

		#endregion

		#region overrides of FrameworkElement

		protected override Size ArrangeOverride(Size finalSize)
		{
			var item = AdornedElement as MGVListBoxItem;

			if(_positionThumbList != null)
			{
				// Points were added or removed since the thumbs were built, so the list is rebuilt
				// to match one thumb per point.
				if(_positionThumbList.Count != item.Positions.Count)
				{
					RebuildIrregularPositionThumbs(item);
				}

				for(int i = 0; i < item.Positions.Count; ++i)
				{
					// Centers the thumb on its point: a 10 by 10 thumb at (100,50) is arranged at
					// (95,45).
					_positionThumbList[i].Arrange(new Rect(item.Positions[i].X - _positionThumbList[i].Width / 2d,
					                                       item.Positions[i].Y - _positionThumbList[i].Height / 2d,
					                                       _positionThumbList[i].Width, _positionThumbList[i].Height));
				}
			}

			if(_resizeThumbList != null)
			{
				for(int i = 0; i < item.Positions.Count; ++i)
				{
					_resizeThumbList[i].Arrange(new Rect(item.Positions[i].X - _resizeThumbList[i].Width / 2d,
					                                     item.Positions[i].Y - _resizeThumbList[i].Height / 2d,
					                                     _resizeThumbList[i].Width, _resizeThumbList[i].Height));
				}
			}

			if(_cropThumbList != null)
			{
				// Arrange the four corner crop thumbs and the edge crop thumbs between them.
				for(int i = 0; i < 4; ++i)
				{
					_cropThumbList[i].Arrange(new Rect(item.Positions[i].X - _cropThumbList[i].Width / 2d,
					                                   item.Positions[i].Y - _cropThumbList[i].Height / 2d,
					                                   _cropThumbList[i].Width, _cropThumbList[i].Height));

					Point p1 = item.Positions[i];
					// Corner 3 wraps to corner 0, so edge thumb 7 (Left) lands midway between
					// BotLeft and TopLeft.
					Point p2 = (i == 3) ? item.Positions[0] : item.Positions[i + 1];
					Point pCenter = p1.GetMidPoint(p2);
					int index = i + 4;
					_cropThumbList[index].Arrange(new Rect(pCenter.X - _cropThumbList[index].Width / 2d,
					                                       pCenter.Y - _cropThumbList[index].Height / 2d, _cropThumbList[index].Width,
					                                       _cropThumbList[index].Height));
				}
			}

			if(_boundingRectangle != null)
			{
				// Positions 0 and 2 are opposite corners, so the rectangle spans the whole item.
				_boundingRectangle.Arrange(new Rect(item.Positions[0], item.Positions[2]));
			}

			return finalSize;
		}

		#endregion

		#region overrides of Visual

		protected override Visual GetVisualChild(int index)
		{
			return _visualChildren[index];
		}

		#endregion

		/// <summary>
		/// Passed by ref so the constructor can assign the readonly field through this helper.
		/// </summary>
		private void BuildBoundingRectangle(ref Rectangle rect)
		{
			rect = new Rectangle
				       {
					       Stroke = Brushes.Goldenrod,
					       StrokeThickness = (double)1.0f,
					       StrokeDashArray = new DoubleCollection {(double)4.0f, (double)1.0f},
					       IsHitTestVisible = false
				       };

			_visualChildren.Add(rect);
		}

		private MGVThumb BuildCropThumb(MGVThumbPosition pos)
		{
			var thumb = new MGVThumb {Action = MGVThumbAction.Crop};
			thumb.DragStarted += OnThumbDragStarted;
			thumb.Position = pos;
			thumb.DragDelta += HandleCrop;
			thumb.DragCompleted += OnThumbDragCompleted;

			_visualChildren.Add(thumb);

			return thumb;
		}

		private void BuildIrregularPositionThumbs(MGVListBoxItem item)
		{
			foreach(Point p in item.Positions)
			{
				// Irregular points have no named corner, so each thumb gets Unknown.
				_positionThumbList.Add(BuildPositionThumb(MGVThumbPosition.Unknown));
			}
		}

		private MGVThumb BuildPositionThumb(MGVThumbPosition pos)
		{
			var thumb = new MGVThumb {Action = MGVThumbAction.Reposition, Position = pos};
			thumb.DragStarted += OnThumbDragStarted;
			thumb.DragDelta += HandleReposition;
			thumb.DragCompleted += OnThumbDragCompleted;

			_visualChildren.Add(thumb);
			return thumb;
		}

		private MGVThumb BuildResizeThumb(MGVThumbPosition pos)
		{
			var thumb = new MGVThumb {Action = MGVThumbAction.Resize, Position = pos};
			thumb.DragStarted += OnThumbDragStarted;
			thumb.DragDelta += HandleResize;
			thumb.DragCompleted += OnThumbDragCompleted;

			_visualChildren.Add(thumb);

			return thumb;
		}

		/// <summary>
		/// Unsubscribes and removes each thumb before clearing, so old thumbs neither stay drawn
		/// nor keep calling Reposition.
		/// </summary>
		private void CleanupPositionThumbList()
		{
			foreach(MGVThumb thumb in _positionThumbList)
			{
				thumb.DragCompleted -= OnThumbDragCompleted;
				thumb.DragStarted -= OnThumbDragStarted;
				thumb.DragDelta -= HandleReposition;

				_visualChildren.Remove(thumb);
			}

			_positionThumbList.Clear();
		}

		private void HandleCrop(object sender, DragDeltaEventArgs args)
		{
			var thumb = sender as MGVThumb;
			if(thumb != null)
			{
				var item = AdornedElement as MGVListBoxItem;
				if(item != null)
				{
					// The thumb's place in the list tells Crop which corner or edge is being
					// dragged.
					int index = _cropThumbList.IndexOf(thumb);
					item.Crop(args.HorizontalChange, args.VerticalChange, index);
				}
			}
		}

		private void HandleReposition(object sender, DragDeltaEventArgs args)
		{
			var thumb = sender as MGVThumb;
			if(thumb != null)
			{
				var item = AdornedElement as MGVListBoxItem;
				if(item != null)
				{
					// Index i maps the drag to Positions[i] of the item.
					int index = _positionThumbList.IndexOf(thumb);
					item.Reposition(args.HorizontalChange, args.VerticalChange, index);
				}
			}
		}

		private void HandleResize(object sender, DragDeltaEventArgs args)
		{
			var thumb = sender as MGVThumb;
			if(thumb != null)
			{
				var item = AdornedElement as MGVListBoxItem;
				if(item != null)
				{
					int index = _resizeThumbList.IndexOf(thumb);
					item.Resize(args.HorizontalChange, args.VerticalChange, index);
				}
			}
		}

		private void OnThumbDragCompleted(object sender, DragCompletedEventArgs e)
		{
			// Marks the end of a handle drag on the owning list box.
			_parent.IsItemChanging = false;
		}

		private void OnThumbDragStarted(object sender, DragStartedEventArgs e)
		{
			_parent.IsItemChanging = true;
		}

		private void RebuildIrregularPositionThumbs(MGVListBoxItem item)
		{
			// Rebuilding both removes the old thumbs and creates one thumb for each current point.
			CleanupPositionThumbList();
			BuildIrregularPositionThumbs(item);
		}
	}
}
