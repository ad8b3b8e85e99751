/*
 * Loads collection and location status data from two local SQLite databases into DataTables, and
 * reads and writes the location status scanning rate in the current user's registry. Load must run
 * its steps in order. Connection strings come first, since both fill methods read them, and then
 * the tables, since filling needs their columns. The connection strings are static, so every
 * instance shares the paths set by the most recent GetConnectionStrings call.
 */
namespace Pellenex.ValvaRo.ConsoleUI.Model
{
	using Common.Registry;
	using Pellenex.ValvaRo.ConsoleUI.Utilities;

	using System;
	using System.Data;
	using System.Data.SQLite;
	using System.IO;

	public class LocationsModel : NotifyChange
	{
		// Fields
		public DataTable locationsDataTable;
		/// <summary>
		/// Both tables are replaced by each CreateDataTables call, so a reference kept from an
		/// earlier load still points at the old data.
		/// </summary>
		public DataTable collectionsDataTable;
		private static string registryKeyPath = @"Software\Pellenex\ValvaRo";
		private static string locationsDatabaseName = "LocationsStatus.db";
		private static string storesDatabaseName = "mmStores.db";
		// Contains path of Locations Database including database name.
		public string LocationsDatabaseFilePath = string.Empty;
		private static string locationsReadOnlyConnectionString = string.Empty;
		private static string storesReadOnlyConnectionString = string.Empty;

		/// <summary>
		/// Default constructor
		/// </summary>
		public LocationsModel()
		{

		}

		/// <summary>
		/// This method will gets the collections and locations data into DataTables.
		/// </summary>
		public void Load()
		{
			GetConnectionStrings();
			CreateDataTables();
			FillCollectionsDatatable();
			FillLocationsDatatable();
		}

		public void CreateDataTables()
		{
			collectionsDataTable = new DataTable("Collections");
			locationsDataTable = new DataTable("Locations");
			collectionsDataTable.Columns.Add(new DataColumn("collectionId", typeof(int)));
			collectionsDataTable.Columns.Add(new DataColumn("unloaded", typeof(bool)));
			collectionsDataTable.Columns.Add(new DataColumn("hidden", typeof(bool)));
			locationsDataTable.Columns.Add(new DataColumn("locationPath", typeof(string)));
			locationsDataTable.Columns.Add(new DataColumn("status", typeof(string)));
		}

		public void GetConnectionStrings()
		{
			string dataDirectory = string.Empty;
			// A redirected root from user settings takes precedence; otherwise the per-user local
			// application data folder is used.
			string redirectedRootDirectory = UserSettings.Redirected_RootDirectory;

			if (!string.IsNullOrEmpty(redirectedRootDirectory))
			{
				dataDirectory = redirectedRootDirectory;
			}
			else
			{
				// Use the ValvaRo folder in the local application data folder
				string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				dataDirectory = Path.Combine(localAppData, "Pellenex", "ValvaRo");
			}

			// Example: with no redirection this is %LOCALAPPDATA%\Pellenex\Mail
			// Manager\LocationsStatus.db.
			LocationsDatabaseFilePath = Path.Combine(dataDirectory, locationsDatabaseName);
			string storesDatabaseFilePath = Path.Combine(dataDirectory, storesDatabaseName);
			// Both databases are opened read-only, so nothing in this class can change them.
			locationsReadOnlyConnectionString = string.Format("Data Source={0};Read Only=True", LocationsDatabaseFilePath);
			storesReadOnlyConnectionString = string.Format("Data Source={0};Read Only=True", storesDatabaseFilePath);
		}

		public void FillCollectionsDatatable()
		{
			try
			{
				using (SQLiteConnection connection = new SQLiteConnection(storesReadOnlyConnectionString))
				{
					connection.Open();
					using (SQLiteCommand command = connection.CreateCommand())
					{
						// DISTINCT drops repeated rows with the same id and flags before Fill adds
						// them to the table.
						string _CollectionQuery = "SELECT DISTINCT collectionId, unloaded, hidden FROM Collections;";
						using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(_CollectionQuery, connection))
						{
							adapter.Fill(collectionsDataTable);
						}
						connection.Close();
					}
					ConsoleUILogger.Instance.Log( "Filling Datatable with collections.", string.Empty, Pellenex.Diagnostics.ReportLevelType.Debug);
				}
			}
			catch (SQLiteException exception)
			{
				// Failures reading the stores database are logged and rethrown, so Load stops
				// before the locations table is filled.
				ConsoleUILogger.Instance.Log( "Issue while connecting to the Stores Datatbase." , exception, Pellenex.Diagnostics.ReportLevelType.Error);
				throw;
			}
		}

		public void FillLocationsDatatable()
		{
			try
			{
				using (SQLiteConnection connection = new SQLiteConnection(locationsReadOnlyConnectionString))
				{
					connection.Open();
					using (SQLiteCommand command = connection.CreateCommand())
					{
						string _LocationsQuery = "SELECT LocationPath, Status from Locations;";
						using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(_LocationsQuery, connection))
						{
							adapter.Fill(locationsDataTable);
						}
						connection.Close();
					}
				}
				ConsoleUILogger.Instance.Log( "Filled DataTable from Locations.", string.Empty, Pellenex.Diagnostics.ReportLevelType.Error );
			}
			catch (SQLiteException exception)
			{
				ConsoleUILogger.Instance.Log( "Issue while connecting to the Locations Datatbase.", exception, Pellenex.Diagnostics.ReportLevelType.Error );
				// Only a CantOpen result is tolerated, which leaves the locations table with its
				// columns but no rows. Any other SQLite error is rethrown.
				if (exception.ResultCode != SQLiteErrorCode.CantOpen)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Sets the status scanning rate in the registry.
		/// </summary>
		public void SetScanningRateRegistryValue( string value )
		{
			// CreateSubKey opens the key under HKEY_CURRENT_USER if it exists and creates it
			// otherwise. The rate is always written as a string value.
			Microsoft.Win32.RegistryKey MMSubkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(registryKeyPath);
			if (MMSubkey != null)
			{
				MMSubkey.SetValue("LocationStatusScanningRate", value, Microsoft.Win32.RegistryValueKind.String);
			}
			else
			{
                ConsoleUILogger.Instance.Log("Unable to create a registry sub key.", registryKeyPath, Pellenex.Diagnostics.ReportLevelType.Warning);
            }
		}

		/// <summary>
		/// Returns the status scanning rate that needs to be set from the settings.
		/// </summary>
		/// <returns> string</returns>
		public string GetScanningRateRegistryvalue()
		{
			Microsoft.Win32.RegistryKey MMSubkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryKeyPath);
			string registryName = "LocationStatusScanningRate";
			// Normal is returned when the key or the value is missing. Any stored value, whatever
			// its registry type, is turned into text with ToString.
			string scanningRate = "Normal";
			if (MMSubkey != null)
			{
				object value = MMSubkey.GetValue(registryName);

				if (value != null)
				{
					scanningRate = value.ToString();
				}
			}

			return scanningRate;
		}
	}
}
