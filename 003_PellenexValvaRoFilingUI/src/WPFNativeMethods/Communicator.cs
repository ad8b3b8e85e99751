using Pellenex.ValvaRo.FilingUI.Mediate;

namespace Pellenex.ValvaRo.FilingUI.WPFNativeMethods
{
	/// <summary>
	/// Defines mediator and flags that are used for various functionalities throughout the dialog
	/// </summary>
	public class Communicator
	{
		#region Constructor
		/// <summary>
		/// Consctructor to define the mediator object
		/// </summary>
		public Communicator()
		{
			// Each Communicator creates its own Mediator, shared by every command class given this
			// instance. They read Messenger when executing, so replacing it redirects them.
			Messenger = new Mediator();
		}
		#endregion

		#region Properties

		/// <summary>
		/// Property to get or set the mediator object
		/// </summary>
		public Mediator Messenger { get; set; }
		/// <summary>
		/// Flag used to track whether a group header check box is checked.
		/// </summary>
		public bool GroupHeaderChecked { get; set; }
		/// <summary>
		/// Flag used to track whether a child node check box is checked.
		/// </summary>
		public bool ChildNodeChecked { get; set; }
		#endregion
	}
}
