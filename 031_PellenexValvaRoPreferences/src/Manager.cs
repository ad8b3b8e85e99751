/*
 * Opens the preferences window, using a single-instance guard when a host window is given. Show
 * sets an instance id from the admin flag. The first instance displays the window and releases the
 * mutex in a finally block, while a later instance posts a message instead. The display step sets
 * admin mode, initializes registry and settings, and points admin runs at a shared config file
 * before announcing the launch. Any error is logged and rethrown.
 */
using System;
using System.Windows;

using Pellenex.ValvaRo.Preferences.Enums;
using Pellenex.ValvaRo.Preferences.Helpers;
using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;
using Pellenex.ValvaRo.Preferences.Model;
using static Pellenex.ValvaRo.Preferences.Model.Communicator;

namespace Pellenex.ValvaRo.Preferences
{
	public static class Manager
	{
		public static void Show(bool isAdminMode, dynamic activeWindow, SettingPage initialPage = SettingPage.GeneralFilingPreferences)
		{
			try
			{
				if (activeWindow != null)
				{
					SingleInstanceApplication.SetGuid(isAdminMode);

					if (SingleInstanceApplication.IsFirst())
					{
						try
						{
							DisplayPreferencesWIndow(isAdminMode, activeWindow, initialPage);
						}
						finally
						{
							SingleInstanceApplication.ReleaseMutex();
						}
					}
					else
					{
						SingleInstanceApplication.PostMessage();
					}
				}
				else
				{
					// With a null host window the single-instance check is skipped entirely.
					DisplayPreferencesWIndow(isAdminMode, activeWindow, initialPage);
				}
			}
			catch (Exception ex)
			{
				PreferencesLogger.Instance.Log("Unexpected problem occurred while showing the Preferences UI", ex, Diagnostics.ReportLevelType.High);
				// A bare throw keeps the original stack trace after logging.
				throw;
			}
		}

		private static void DisplayPreferencesWIndow(bool isAdminMode, dynamic activeWindow, SettingPage initialPage)
		{
			ExeMode.IsAdmin = isAdminMode;
			RegistrySettings.Initialize();
			Settings.Initialize();

			if (ExeMode.IsAdmin)
			{
				// A blank shared path gives an empty config path rather than a path starting with
				// a backslash.
				string path = string.IsNullOrWhiteSpace(RegistrySettings.SharedConfigPath) ? string.Empty : RegistrySettings.SharedConfigPath + "\\" + "AdminEmailFiling.cfg";
				Settings.SetConfigFilePath(path);
			}

			using (PreferenceWindows preferences = new PreferenceWindows(activeWindow, initialPage))
			{
				// This is true only in admin mode when no config file exists yet at that path.
				bool isLaunchedFromAdmin = ExeMode.IsAdmin && !Model.Utilities.ConfigFileExists(Settings.ConfigFilePath);
				PreferenceCommunicator.NotifyColleagues(MediatorMessage.LaunchApplication, isLaunchedFromAdmin);
			}
		}
	}
}
