using System.Windows;
using System.Windows.Controls;

namespace Pellenex.SnapnSendCustomControlLib.MarkupGraphicalViewEdit
{
	/// <summary>
	/// Replaces the <seealso cref="System.Windows.Controls.Canvas"/> and 
	/// disallows it from scrolling to display newly added visual elements.
	/// </summary>
	public class MGVListBoxPanel : Canvas
	{
		/// <summary>
		/// Instantiate an MGVListBoxPanel which replaces a Canvas.
		/// </summary>
		public MGVListBoxPanel()
		{
			RequestBringIntoView += MGVListBoxPanel_RequestBringIntoView;
		}

		/// <summary>
		/// Marking the request handled stops a parent ScrollViewer from scrolling to a newly added
		/// or focused child.
		/// </summary>
		private static void MGVListBoxPanel_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
		{
			e.Handled = true;
		}
	}
}
