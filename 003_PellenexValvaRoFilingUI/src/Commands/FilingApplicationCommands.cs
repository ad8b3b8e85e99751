/*
 * Exposes the filing dialog's buttons and menu actions as WPF commands. Each getter builds a new
 * RelayCommand that usually logs and then posts a mediator message through the communicator,
 * leaving the real work to whichever colleagues registered for that message. Enable predicates
 * read the selection state in the FilingApplicationProperties object at the moment WPF requeries
 * them, so single-select and multi-select mode give different answers. Availability for editing
 * also queries the stores database, so that add-in collection locations are excluded.
 */
using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;
using Pellenex.ValvaRo.FilingUI.Model;
using System;
using Pellenex.ValvaRo.Locations;
using ValvaRo.Search;
using AddInStore = Pellenex.ValvaRo.StoresDb.Stores;

namespace Pellenex.ValvaRo.FilingUI.Commands
{
	/// <summary>
	/// Filing dialog window commands
	/// </summary>
	public class FilingApplicationCommands
	{
		#region Private Fields

		/// <summary>
		/// Carries the mediator that every message-posting command here sends through.
		/// </summary>
		private Communicator communicator;
		/// <summary>
		/// Only read here, never assigned after construction; its selection properties decide which
		/// commands are enabled.
		/// </summary>
		private FilingUI.Model.FilingApplicationProperties filingWindowProperties;

		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="communicator">communicator object</param>
		public FilingApplicationCommands(Communicator communicator,
									FilingUI.Model.FilingApplicationProperties filingWindowProperties)
		{
			this.communicator = communicator;
			this.filingWindowProperties = filingWindowProperties;
		}

		/// <summary>
		/// Cancel filing dialog command
		/// </summary>
		public System.Windows.Input.ICommand CancelCommand
		{
			get
			{
				// The command parameter must be the dialog window itself, because it is closed
				// directly rather than through a mediator message.
				return new RelayCommand<System.Windows.Window>(new Action<System.Windows.Window>(filingWindow =>
				{
					// cancel ASAP so we don't interfere with Outlook's Windows message queue
					Model.ManagedAddInLogger.Instance.Log("Filing dialog: Cancel clicked", string.Empty);

					filingWindow.Close();
				}));
			}
		}

		public System.Windows.Input.ICommand FileCommand
		{
			get
			{
				return new RelayCommand<object>(new Action<object>(parameter =>
				{
					FilingUI.Model.ManagedAddInLogger.Instance.Log("Filing dialog: File messages clicked", string.Empty);

					// The raw command parameter is forwarded unchanged as the message payload, and
					// the command is enabled only when LocationSelected reports a selection in the
					// current mode.
					communicator.Messenger.NotifyColleagues(Model.MediatorMessages.InvokeFileSelectedMessages, parameter);
				}), new Predicate<object>(d => LocationSelected()));
			}
		}

		#region Manage locations command
		/// <summary>
		/// Explore folder
		/// </summary>
		public System.Windows.Input.ICommand ExploreCommand
		{
			get
			{
				return new RelayCommand<object>(new Action<object>(d =>
				{
					communicator.Messenger.NotifyColleagues(Model.MediatorMessages.InvokeExploreFolder, null);
				}),
				new Predicate<object>(d =>
				{
					// Explore is offered only in single-select mode, for a selected location that
					// is not Qeep and whose Protocol is File, SharePoint or Json, compared
					// ignoring case. For example, Protocol "file" enables it and "Mail" disables
					// it.
					return !filingWindowProperties.IsMultiSelectMode &&
							filingWindowProperties.SelectedLocationItem != null &&
							!filingWindowProperties.SelectedLocationItem.Qeep &&
							(((global::ValvaRo.Search.Location)filingWindowProperties.SelectedLocationItem).Protocol.Equals("File", StringComparison.OrdinalIgnoreCase) ||
							 ((global::ValvaRo.Search.Location)filingWindowProperties.SelectedLocationItem).Protocol.Equals("SharePoint", StringComparison.OrdinalIgnoreCase) ||
							 ((global::ValvaRo.Search.Location)filingWindowProperties.SelectedLocationItem).Protocol.Equals("Json", StringComparison.OrdinalIgnoreCase));
				}));
			}
		}

		/// <summary>
		/// Refresh locations in settings dropdown
		/// </summary>
		public System.Windows.Input.ICommand RefreshLocationsCommand
		{
			get
			{
				return new RelayCommand<object>(new Action<object>(d =>
				{
					communicator.Messenger.NotifyColleagues(Model.MediatorMessages.RaiseRefreshFilingLocations, null);
				}));
			}
		}

		/// <summary>
		/// On location checkbox selection, called via settings panel
		/// </summary>
		public System.Windows.Input.ICommand LocationCheckBoxCommand
		{
			get
			{
				return new RelayCommand<FilingDialogLocation>(new Action<FilingDialogLocation>(location =>
				{
					// A null parameter is ignored silently and no message is posted.
					if (location != null)
					{
						communicator.Messenger.NotifyColleagues(Model.MediatorMessages.InvokeLocationCheckBoxCommand, location);
					}
				}));
			}
		}

		/// <summary>
		/// Remove selected location
		/// </summary>
		public System.Windows.Input.ICommand RemoveLocationFromSelection
		{
			get
			{
				return new RelayCommand<FilingDialogLocation>(new Action<FilingDialogLocation>(location =>
				{
					// A null parameter is ignored silently and no message is posted.
					if (location != null)
					{
						communicator.Messenger.NotifyColleagues(Model.MediatorMessages.InvokeRemoveLocationFromSelection, location);
					}
				}));
			}
		}
		
		/// <summary>
		/// Location edit command
		/// </summary>
		public System.Windows.Input.ICommand EditLocationCommand
		{
			get
			{
				return new RelayCommand<object>(new Action<object>(d =>
				{
					communicator.Messenger.NotifyColleagues(Model.MediatorMessages.InvokeOpenLocations, null);
				}), new Predicate<object>(d =>
				{
					// The checks run in order, so the database lookup in IsAutoDiscoveryType
					// happens only when the cheaper selection checks have all passed. Even so, it
					// opens a stores connection on every requery that gets that far.
					return !filingWindowProperties.IsMultiSelectMode &&
							filingWindowProperties.SelectedLocationItem != null &&
							!filingWindowProperties.SelectedLocationItem.Qeep &&
							!IsAutoDiscoveryType();
				}));
			}
		}

		/// <summary>
		/// Remove location from suggested list
		/// </summary>
		public System.Windows.Input.ICommand RemoveFromSuggestedListCommand
		{
			get
			{
				return new RelayCommand<FilingDialogLocation>(new Action<FilingDialogLocation>(location =>
				{
					// A null parameter is ignored silently and no message is posted.
					if (location != null)
					{
						communicator.Messenger.NotifyColleagues(Model.MediatorMessages.InvokeRemoveFromSuggestedList, location);
					}
				}),
				new Predicate<FilingDialogLocation>(d =>
				{
					// The predicate ignores its argument and judges the window's current selection
					// instead.
					return CanRemoveFromSuggestedList();
				}));
			}
		}

		/// <summary>
		/// Add new location
		/// </summary>
		public System.Windows.Input.ICommand AddLocation
		{
			get
			{
				return new RelayCommand<object>(new Action<object>(d =>
				{
					communicator.Messenger.NotifyColleagues(Model.MediatorMessages.InvokeOpenSingleLocations, null);
				}));
			}
		}

		/// <summary>
		/// Open location tool command, called from context menu
		/// </summary>
		public System.Windows.Input.ICommand OpenLocationsToolCommand
		{
			get
			{
				return new RelayCommand<object>(new Action<object>(d =>
				{
					communicator.Messenger.NotifyColleagues(Model.MediatorMessages.InvokeOpenLocationsTool, null);
				}));
			}
		}
		#endregion

		public System.Windows.Input.ICommand SendOnlyCommand
		{
			get
			{
				return new RelayCommand<object>(new Action<object>(d =>
				{
					FilingUI.Model.ManagedAddInLogger.Instance.Log("Filing dialog: Send Only clicked", string.Empty);

					// Send Only posts the close-window message and no filing message.
					communicator.Messenger.NotifyColleagues(Model.MediatorMessages.InvokeCloseWindow, null);
				}));
			}
		}

		/// <summary>
		/// Change location usability status, called from settings panel
		/// </summary>
		public System.Windows.Input.ICommand LocationUsabilityCommand
		{
			get
			{
				return new RelayCommand<object>(new Action<object>(d =>
				{
					communicator.Messenger.NotifyColleagues(FilingUI.Model.MediatorMessages.InvokeSetLocationUsability, null);
				}), new Predicate<object>(d => LocationSelected()));
			}
		}

		/// <summary>
		/// Show help command
		/// </summary>
		public System.Windows.Input.ICommand HelpCommand
		{
			get
			{
				return new RelayCommand<object>(new Action<object>(d =>
				{
					communicator.Messenger.NotifyColleagues(Model.MediatorMessages.InvokeHelpLink, null);
				}));
			}
		}

		/// <summary>
		/// Show tutorials command
		/// </summary>
		public System.Windows.Input.ICommand TutorialsCommand
		{
			get
			{
				return new RelayCommand<object>(new Action<object>(d =>
				{
					// This command bypasses the mediator and calls the menu helper directly,
					// passing the "tutorials" feature key.
					Common.Menu.Invoke.WebFeature("tutorials");
				}));
			}
		}

		/// <summary>
		/// Show preferences window
		/// </summary>
		public System.Windows.Input.ICommand ShowPreferencesCommand
		{
			get
			{
				return new RelayCommand<System.Windows.Window>(new Action<System.Windows.Window>(filingWindow =>
				{
					// The static IsOkClicked flag is checked once Show has returned.
					Model.Preferences.Show(filingWindow);

					// if preferences are saved trigger OpenReloadOrCancelWindow
					if (Preferences.IO.Settings.IsOkClicked)
					{
						// The flag is static shared state. It is reset to false after the message
						// is posted, so that a later open-and-cancel of preferences does not raise
						// the reload prompt again.
						communicator.Messenger.NotifyColleagues(Model.MediatorMessages.OpenReloadOrCancelWindow, null);
						// reset the property
						Preferences.IO.Settings.IsOkClicked = false;
					}
				}));
			}
		}

		#region private methods

		/// <summary>
		/// Method to check whether the location is selected
		/// </summary>
		/// <returns></returns>
		private bool LocationSelected()
		{
			// In multi-select mode only the list counts. For example, an empty list returns false
			// even if SelectedLocationItem is still set, while single-select mode ignores the list
			// entirely.
			if (filingWindowProperties.IsMultiSelectMode)
			{
				return (filingWindowProperties.SelectedLocationItems != null && filingWindowProperties.SelectedLocationItems.Count > 0);
			}
			else
			{
				return filingWindowProperties.SelectedLocationItem != null;
			}
		}

		/// <summary>
		/// Method to check whether the location can be removed from list
		/// </summary>
		/// <returns></returns>
		private bool CanRemoveFromSuggestedList()
		{
			if (filingWindowProperties.IsMultiSelectMode)
			{
				if (filingWindowProperties.SelectedLocationItems != null)
				{
					// Returns true at the first Suggested item, so a selection with one Suggested
					// location among two others enables removal. A null list, or a list with no
					// Suggested items, gives false.
					foreach (var location in filingWindowProperties.SelectedLocationItems)
					{
						if (location.LocationType == Model.FilingLocationType.Suggested)
						{
							return true;
						}
					}

					return false;
				}
				else
				{
					return false;
				}
			}
			else
			{
				// In single-select mode only the single selected item is checked.
				return (filingWindowProperties.SelectedLocationItem != null && filingWindowProperties.SelectedLocationItem.LocationType == Model.FilingLocationType.Suggested);
			}
		}

		/// <summary>
		/// Checks whether the selected location belongs to an add-in collection,
		/// whose locations are not offered for editing.
		/// </summary>
		/// <returns>true if the selected location belongs to an add-in collection</returns>
		private bool IsAutoDiscoveryType()
		{
			bool isAddin = false;
			// Only the single selection is examined here; EditLocationCommand has already ruled
			// out multi-select mode before calling this.
			FilingDialogLocation selectedLocation = filingWindowProperties.SelectedLocationItem;
			if (selectedLocation != null)
			{
				// The stores object is disposed right after this one lookup.
				using (AddInStore stores = new Pellenex.ValvaRo.StoresDb.Stores())
				{
					// Compares the collection type string stored for the location's Guid with the
					// name of the AddIn enum value. The ternary just yields the result of that
					// comparison.
					isAddin = stores.GetStoreCollectionType(selectedLocation.Guid) == Collections.Utilities.CollectionType.AddIn.ToString() ? true : false;
				}
			}

			// Returns false when nothing is selected, which leaves editing enabled as far as this
			// check is concerned.
			return isAddin;
		}

		#endregion
	}
}
