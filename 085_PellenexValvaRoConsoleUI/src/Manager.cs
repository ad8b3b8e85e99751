using System;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.ConsoleUI.Utilities;
using Pellenex.ValvaRo.ConsoleUI.ViewModels;
using Pellenex.ValvaRo.ConsoleUI.Views;
using Pellenex.ValvaRo.Indexer.Communication;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;

namespace Pellenex.ValvaRo.ConsoleUI
{

	/// <summary>
	/// Access to the console, or dashboard.
	/// </summary>
	/// There are effectively three connections between the dashboard and the remainder of the application.
	///
	/// -# {@link classPellenex_1_1ValvaRo_1_1ConsoleUI_1_1StartupController StartupController} passes in
	///    notifications of add-in events. {@link
	///    methodPellenex_1_1ValvaRo_1_1ConsoleUI_1_1Manager_1_1Show Manager::Show} makes the dashboard visible, creating
	///    it if it is the first show.
	/// -# {@link methodPellenex_1_1ValvaRo_1_1ConsoleUI_1_1Manager_1_1Update Manager::Update} is called ...
	/// -# {@link methodPellenex_1_1ValvaRo_1_1ConsoleUI_1_1Manager_1_1Log Manager::Log} is called ...
	public static class Manager
	{
		/// <summary>
		/// Backing field for ClientCommunicator.
		/// </summary>
		private static IClient clientCommunicator;

		/// <summary>
		/// The communication object which the dashboard uses to connect with the indexer.
		/// </summary>
		/// This property must be set (from the StartUpController) before the dashboard is called.
		public static IClient ClientCommunicator
		{
			// The reference is replaced only when a different communicator is passed.
			set
			{
				if (clientCommunicator != value)
				{
					clientCommunicator = value;
				}
			}
			get { return clientCommunicator; }
		}

		/// <summary>
		/// To expose UI for others who want to play with it.
		/// </summary>
		public static ConsoleWindow uniqueConsoleUIInstance = null;

		/// <summary>
		/// To aid us with the Singleton pattern.
		/// </summary>
		private static object uiConstructionRoot = new Object();

		/// <summary>
		/// Set only once the window has been created and shown. Update and the reuse branch of Show
		/// depend on it.
		/// </summary>
		private static bool uiConstructed = false;

		/// <summary>
		/// Makes the dashboard visible in its last state.
		/// </summary>
		/// The dashboard, which persists beyond the lifetime of the application while the indexer is running, is
		/// hidden when any close or 'X' event occurs to it. This method makes the dashboard visible again, if
		/// necessary.
		///
		/// If the dashboard is visible but reduced to an icon on the task-bar, calling this method also 'maximises'
		/// it to its normal working state.
		public static void Show()
		{
			// None leaves whichever tab is currently selected.
			Show(Model.TabHeaders.None);
		}

		/// <summary>
		/// Makes the dashboard visible, highlighting the selected tab.
		/// </summary>
		public static void Show(Model.TabHeaders selectedTab)
		{
			try
			{
				// The first call builds and shows the window. Later calls reuse the same instance.
				if (!uiConstructed)
				{
					if (uniqueConsoleUIInstance == null)
					{
						// The second null check inside the lock means concurrent first calls
						// create only one window.
						lock (uiConstructionRoot)
						{
							if (uniqueConsoleUIInstance == null)
							{
								uniqueConsoleUIInstance = new ConsoleWindow();
								ConsoleViewModel consoleViewModel = new ConsoleViewModel(uniqueConsoleUIInstance);
								uniqueConsoleUIInstance.DataContext = consoleViewModel;

								// The tab is chosen before the first Show, so the window opens on
								// it.
								if (selectedTab != Model.TabHeaders.None)
								{
									consoleViewModel.SelectedItem = Model.Enums.GetDescription(selectedTab);
								}

								uniqueConsoleUIInstance.Show();
								// Set only after Show returns, so a throw during construction
								// leaves it false.
								uiConstructed = true;
							}
						}
					}
				}
				else
				{
					// Closing hides the window rather than destroying it, so making it visible
					// restores it with its previous state.
					uniqueConsoleUIInstance.Visibility = System.Windows.Visibility.Visible;

					if (selectedTab != Model.TabHeaders.None)
					{
						// highlight the selected tab
						var consoleViewModel = (uniqueConsoleUIInstance.DataContext as ConsoleViewModel);
						consoleViewModel.SelectedItem = Model.Enums.GetDescription(selectedTab);
					}

					if (uniqueConsoleUIInstance.WindowState == System.Windows.WindowState.Minimized)
					{
						uniqueConsoleUIInstance.WindowState = System.Windows.WindowState.Normal;
					}

					// Start the Filing Activity Status Refresh Timer
					(uniqueConsoleUIInstance.DataContext as ConsoleViewModel).FilingActivity.StartLocationsStatusRefreshTimer();


					// Brings the existing window to the foreground.
					uniqueConsoleUIInstance.Activate();
				}
			}
			catch (Exception ex)
			{
				ConsoleUILogger.Instance.Log("Unexpected problem occurred while showing the Dashboard UI",
					ex, ReportLevelType.Error);
				// A first show that failed is forgotten, so the next call builds the window again.
				if (!uiConstructed)
				{
					uniqueConsoleUIInstance = null;
				}
				// Rethrown after logging so the caller still sees the failure.
				throw;
			}
		}

		/// <summary>
		/// The passed string is displayed on the dashboard, in a scrolling control.
		/// </summary>
		public static void Log(string log)
		{
			// Does not touch the window instance, so it can be called before the dashboard is
			// first shown.
			ViewModels.SessionLogViewModel.Log(log);
		}

		/// <summary>
		/// Called when input data changes, to update the dashboard.
		/// </summary>
		/// Unlike {@link methodPellenex_1_1ValvaRo_1_1ConsoleUI_1_1Manager_1_1Show Show} and {@link
		/// methodPellenex_1_1ValvaRo_1_1ConsoleUI_1_1Manager_1_1Log Log}, this method does nothing if called while the
		/// dashboard is hidden.
		public static void Update()
		{
			// Before the first Show nothing happens. Afterwards only the Filing Activity tab, when
			// selected, is refreshed.
			if (uiConstructed)
			{
				// update the filing activity data ---
				if ((uniqueConsoleUIInstance.DataContext as ConsoleViewModel).SelectedItem
							== Model.Enums.GetDescription(Model.TabHeaders.FilingActivity))
				{
					(uniqueConsoleUIInstance.DataContext as ConsoleViewModel).UpdateFilingActivityResults();
				}
			}
			else
			{
				// do nothing
			}
		}

		/// <summary>
		/// This will shift the the tab to Session log
		/// </summary>
		public static void ShiftToSessionLogTab()
		{
			(uniqueConsoleUIInstance.DataContext as ConsoleViewModel).SelectedItem
				= Model.Enums.GetDescription(Model.TabHeaders.SessionLog);
		}
	}
}
