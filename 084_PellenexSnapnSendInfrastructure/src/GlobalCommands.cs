/*
 * Shares three application-wide composite commands as static instances, so separate modules can
 * register child commands with the same command objects.
 */
using Microsoft.Practices.Composite.Presentation.Commands;


namespace Pellenex.SnapnSend.Infrastructure
{
	public static class GlobalCommands
	{
		#region Fields

		public static CompositeCommand CloseAllCommand = new CompositeCommand();
		public static CompositeCommand ExitCommand = new CompositeCommand();
		public static CompositeCommand SaveAllCommand = new CompositeCommand();

		#endregion
	}
}
