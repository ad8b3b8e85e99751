using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;
using System;

namespace Pellenex.ValvaRo.FilingUI.Commands
{
	/// <summary>
	/// Filing window level commands
	/// </summary>
	public class FilingWindowCommands
	{
		#region Private Fields

		/// <summary>
		/// Window lifetime events go through the mediator. The double click is the exception and
		/// calls a static handler directly.
		/// </summary>
		private Communicator communicator;

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="communicator">communicator object</param>
		public FilingWindowCommands(Communicator communicator)
		{
			this.communicator = communicator;
		}

		/// <summary>
		/// Initialize filing dialog window source
		/// </summary>
		public System.Windows.Input.ICommand FilingWindowSourceInitialized
		{
			get
			{
				return new RelayCommand<object>(new Action<object>(d =>
				{
					communicator.Messenger.NotifyColleagues(Model.MediatorMessages.InvokeWindowSourceInitialized, null);
				}));
			}
		}
		/// <summary>
		/// On filing dialog closing
		/// </summary>
		public System.Windows.Input.ICommand FilingWindowClosing
		{
			get
			{
				return new RelayCommand<object>(new Action<object>(d =>
				{
					// Closing sends RaiseSetValuesInRegistry with no payload, so colleagues get
					// neither the window nor the closing args.
					communicator.Messenger.NotifyColleagues(Model.MediatorMessages.RaiseSetValuesInRegistry, null);
				}));
			}
		}

		/// <summary>
		/// Handles a mouse double click on the filing window
		/// </summary>
		public System.Windows.Input.ICommand MouseDoubleClickCommand
		{
			get
			{
				return new RelayCommand<System.Windows.Input.MouseButtonEventArgs>(new Action<System.Windows.Input.MouseButtonEventArgs>(parameter =>
				{
					// This bypasses the mediator, so no colleague registration is needed for this
					// event to be handled.
					Model.FilingWindowEventCallBacks.MouseDoubleClick(parameter);
				}));
			}
		}
	}
}
