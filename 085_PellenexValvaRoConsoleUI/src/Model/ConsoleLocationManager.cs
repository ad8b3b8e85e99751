/*
 * Provides the process-wide location manager for the console, built once with the folder separator
 * of each filing protocol the user has not disabled. Instance creates it lazily. The disable
 * setting is read only at that moment, so later changes to the setting do not alter the separator
 * map.
 */
namespace Pellenex.ValvaRo.ConsoleUI.Model
{
	using Common.Registry;
	using Pellenex.Diagnostics;
	using Pellenex.ValvaRo.ConsoleUI.Utilities;
	using Pellenex.ValvaRo.Locations;
	using Pellenex.ValvaRo.StoresDb;

	using System;
	using System.Collections.Generic;

	public class ConsoleLocationManager : FilingLocationManager<ConsoleDialogLocation>
	{
		private static volatile ConsoleLocationManager uniqueFilingDialogLocationManager;
		private static object syncRoot = new object ();

		private ConsoleLocationManager ( IDictionary<string, string> folderSeparators ) : base ( folderSeparators, true )
		{
			Announce += OnConsoleLocationsManagerAnnounce;
		}

		public static ConsoleLocationManager Instance
		{
			get
			{
				// The volatile field lets this unlocked check skip the lock once the instance
				// exists. The second check inside the lock stops two threads from both
				// constructing it.
				if ( uniqueFilingDialogLocationManager == null )
				{
					lock ( syncRoot )
					{
						if ( uniqueFilingDialogLocationManager == null )
						{
							uniqueFilingDialogLocationManager = new ConsoleLocationManager ( GetFolderSeparators () );
						}
					}
				}

				return uniqueFilingDialogLocationManager;
			}
		}

		private static Dictionary<string, string> GetFolderSeparators ()
		{
			Dictionary<string, string> folderSeparators = new Dictionary<string, string> ();

			folderSeparators.Add ( "File", @"\" );

			folderSeparators.Add
			(
				"Sharepoint",
				@"\"
			);

			folderSeparators.Add
			(
				"Outlook",
				@"\"
			);

			folderSeparators.Add ( "Pw", @"\" );

			folderSeparators.Add ( "Json", @"\" );

			// Disable protocols as required
			string disabledProtocols = UserSettings.DisableFilingProtocols;

			if ( !string.IsNullOrWhiteSpace ( disabledProtocols ) )
			{
				char[] protocolSeparator = new char[] { ';' };
				// Example: a setting of "OUTLOOK; pw;" splits into "OUTLOOK" and " pw". These
				// become "Outlook" and "Pw" and remove those two entries, while names matching no
				// key are ignored.
				string[] protocols = disabledProtocols.Split ( protocolSeparator, StringSplitOptions.RemoveEmptyEntries );
				System.Globalization.TextInfo ti = System.Globalization.CultureInfo.InvariantCulture.TextInfo;

				foreach ( string protocol in protocols )
				{
					// Lower-cased first, because ToTitleCase leaves all-capital words as they are.
					string protocolDisplayName = ti.ToTitleCase ( protocol.Trim ().ToLowerInvariant () );

					if ( folderSeparators.ContainsKey ( protocolDisplayName ) )
					{
						folderSeparators.Remove ( protocolDisplayName );
					}
				}
			}

			return folderSeparators;
		}

		// Handle notification that the collections manager has been announced
		private void OnConsoleLocationsManagerAnnounce ( object sender, ReportEventArgs e )
		{
		}
	}
}
