using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;
using System;

namespace Pellenex.ValvaRo.FilingUI.Commands
{
	/// <summary>
	/// File data grid command
	/// </summary>
	public class FilingDataGridCommands
	{
		#region Private Fields

		/// <summary>
		/// Forwards data grid events to the mediator, each with its raw event args as the payload.
		/// The handling lives with the registered colleagues.
		/// </summary>
		private Communicator communicator;

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="communicator">communicator object</param>
		public FilingDataGridCommands(Communicator communicator)
		{
			this.communicator = communicator;
		}

		/// <summary>
		/// On row double click, causes a filing when double click mode is set
		/// </summary>
		public System.Windows.Input.ICommand RowDoubleClickCommand
		{
			get
			{
				// The bound event must supply MouseButtonEventArgs; any other parameter type fails
				// the cast in RelayCommand.
				return new RelayCommand<System.Windows.Input.MouseButtonEventArgs>(new Action<System.Windows.Input.MouseButtonEventArgs>(parameter =>
				{
					communicator.Messenger.NotifyColleagues(Model.MediatorMessages.InvokeDataGridRowDoubleClick, parameter);
				}),
				new Predicate<System.Windows.Input.MouseButtonEventArgs>(d =>
				{
					// Double-click filing is gated by this user setting. It is read on every
					// CanExecute call, so a changed setting applies at the next requery without
					// rebuilding the command.
					return Common.Registry.UserSettings.DoubleClickFiling;
				}));
			}
		}
		/// <summary>
		/// On grid loaded
		/// </summary>
		public System.Windows.Input.ICommand GridLoadedCommand
		{
			get
			{
				return new RelayCommand<System.Windows.RoutedEventArgs>(new Action<System.Windows.RoutedEventArgs>(parameter =>
				{
					communicator.Messenger.NotifyColleagues(Model.MediatorMessages.InvokeDataGridLoaded, parameter);
				}));
			}
		}

		/// <summary>
		/// On grid got keyboard focus, called only when the mouse is active in grid or while executing a filing
		/// </summary>
		public System.Windows.Input.ICommand GridGotKeyboardFocusCommand
		{
			get
			{
				return new RelayCommand<System.Windows.Input.KeyboardFocusChangedEventArgs>(new Action<System.Windows.Input.KeyboardFocusChangedEventArgs>(parameter =>
				{
					communicator.Messenger.NotifyColleagues(Model.MediatorMessages.InvokeDataGridGotKeyboardFocus, parameter);
				}));
			}
		}

		/// <summary>
		/// Grid preview key down command
		/// </summary>
		public System.Windows.Input.ICommand GridPreviewKeyDownCommand
		{
			get
			{
				return new RelayCommand<System.Windows.Input.KeyEventArgs>(new Action<System.Windows.Input.KeyEventArgs>(parameter =>
				{
					communicator.Messenger.NotifyColleagues(Model.MediatorMessages.InvokePreviewKeyDownCommand, parameter);
				}));
			}
		}

		/// <summary>
		/// Preview mouse down event
		/// </summary>
		public System.Windows.Input.ICommand GridPreviewMouseDownEvent
		{
			get
			{
				return new RelayCommand<System.Windows.Input.MouseButtonEventArgs>(new Action<System.Windows.Input.MouseButtonEventArgs>(parameter =>
				{
					communicator.Messenger.NotifyColleagues(Model.MediatorMessages.InvokePreviewMouseDownCommand, parameter);
				}));
			}
		}

		/// <summary>
		/// Handles RequestBringIntoView event of group rows in grid
		/// </summary>
		public System.Windows.Input.ICommand RequestBringIntoViewCommand
		{
			get
			{
				return new RelayCommand<System.Windows.RequestBringIntoViewEventArgs>(new Action<System.Windows.RequestBringIntoViewEventArgs>(parameter =>
				{
					communicator.Messenger.NotifyColleagues(Model.MediatorMessages.InvokeRequestBringIntoView, parameter);
				}));
			}
		}
		/// <summary>
		/// Scroll changed command
		/// </summary>
		public System.Windows.Input.ICommand ScrollChangedCommand
		{
			get
			{
				return new RelayCommand<System.Windows.RoutedEventArgs>(new Action<System.Windows.RoutedEventArgs>(parameter =>
				{
					communicator.Messenger.NotifyColleagues(Model.MediatorMessages.InvokeScrollChangedCommand, parameter);
				}));
			}
		}
	}
}
