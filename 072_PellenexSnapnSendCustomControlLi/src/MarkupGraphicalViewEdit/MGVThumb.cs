using System.Windows;
using System.Windows.Controls.Primitives;

namespace Pellenex.SnapnSendCustomControlLib.MarkupGraphicalViewEdit
{
	/// <summary>
	/// The <seealso cref="System.Windows.Controls.Primitives.Thumb"/> for the graphical view on MarkupItem or item derived from Shape.
	/// </summary>
	public class MGVThumb : Thumb
	{
		/// <summary>
		/// Identifies the <seealso cref="ActionProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ActionProperty = DependencyProperty.Register(
			"Action", typeof(MGVThumbAction), typeof(MGVThumb),
			new FrameworkPropertyMetadata(MGVThumbAction.Reposition));

		/// <summary>
		/// Identifies the <seealso cref="PositionProperty"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty PositionProperty =
			DependencyProperty.Register("Position", typeof(MGVThumbPosition), typeof(MGVThumb),
				new FrameworkPropertyMetadata(MGVThumbPosition.Unknown));
		/// <summary>
		/// Gets/Sets the impact object model information based on user's changes to this visual item.
		/// </summary>
		public MGVThumbAction Action
		{
			get { return (MGVThumbAction)GetValue(ActionProperty); }
			set { SetValue(ActionProperty, value); }
		}

		/// <summary>
		/// Gets/Sets the position of this visual item. Used mainly to help identify this thumb
		/// during drag-move for multi-select operations.
		/// </summary>
		public MGVThumbPosition Position
		{
			get { return (MGVThumbPosition)GetValue(PositionProperty); }
			set { SetValue(PositionProperty, value); }
		}
	}
}
