/*
 * Exposes the static GlobalCommands instances through virtual instance properties, so code can
 * receive the commands as an object and a subclass can return other commands.
 */
using Microsoft.Practices.Composite.Presentation.Commands;


namespace Pellenex.SnapnSend.Infrastructure
{
	public class GlobalCommandsProxy
	{
		#region Instance Properties

		public virtual CompositeCommand CloseAllCommand
		{
			get { return GlobalCommands.CloseAllCommand; }
		}

		public virtual CompositeCommand ExitCommand
		{
			get { return GlobalCommands.ExitCommand; }
		}

		public virtual CompositeCommand SaveAllCommand
		{
			get { return GlobalCommands.SaveAllCommand; }
		}

		#endregion
	}
}
