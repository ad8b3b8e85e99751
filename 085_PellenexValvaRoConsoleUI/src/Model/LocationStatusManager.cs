namespace Pellenex.ValvaRo.ConsoleUI.Model
{
	using Pellenex.ValvaRo.CacheFiler;
	using Pellenex.ValvaRo.ConsoleUI.Utilities;
	using Pellenex.ValvaRo.StoresDb;

	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using LSUtilities = global::ValvaRo.LocationsStatus.Utilities;

	/// <summary>
	/// Works out whether the stores of the items in view are reachable and writes the status back
	/// onto each item.
	/// </summary>
	public class LocationStatusManager
	{
		private static Task retrievingStatusTask;

		public LocationStatusManager()
		{
		}

		public static void RetrieveStatus(List<FilingItem> itemsinView)
		{
			List<LSUtilities.Location> items = GetItems(itemsinView);
			LSUtilities.UpdateStatus updateStatus = new LSUtilities.UpdateStatus(items);
			List<LSUtilities.Location> LocationwithStatus = updateStatus.RetrieveStatus();
			SetStatus(LocationwithStatus, itemsinView);
		}

		private static List<LSUtilities.Location> GetItems(List<FilingItem> itemsinView)
		{
			List<LSUtilities.Location> Locations = new List<LSUtilities.Location>();

			using(Stores stores = new Stores())
			{
				// One location per distinct store guid, so items that share a store cause only one
				// check.
				var distinctSourceStores = itemsinView.Select(item => item.LocationGuid).Distinct().ToList();

				foreach (var storeguid in distinctSourceStores)
				{
					// Get physical path for storeguid
					var storePath = stores.GetStorePath(storeguid);
					// Stores with no path are skipped. Their items keep their current status
					// unless they are remote.
					if (!string.IsNullOrEmpty(storePath))
					{
						// Example: "C:\Store" becomes "C:\Store\".
						if (!storePath.EndsWith(@"\"))
						{
							storePath += @"\";
						}

						var location = new LSUtilities.Location( storePath );

						// Get json collection protocol for the store guid
						// Check if json collection protocol is file
						// Update status of location as accessible if json collection protocol is file
						if (stores.GetStoreJsonCollectionProtocol(storeguid) == "FileSystem")
						{
							// Set before the status request when the store's JSON collection
							// protocol is FileSystem.
							location.Status = LSUtilities.LocationStatus.Accessible;
						}

						Locations.Add(location);
					}
				}
			}

			return Locations;
		}

		public static void StartRetrievingLocationStatus (List<FilingItem> itemsinView)
		{
			// Only one retrieval runs at a time. A call made while the previous task is still
			// running is dropped, together with its list.
			if ( retrievingStatusTask == null || ( retrievingStatusTask != null && retrievingStatusTask.IsCompleted ) )
				{
					// The task reads and updates the items after this method returns.
					retrievingStatusTask = new Task ( () => RetrieveStatus ( itemsinView ) );
				retrievingStatusTask.Start ();
			}
		}

		/// <summary>
		/// This method will set the status to the location in the give list.
		/// </summary>
		/// <param name="LocationwithStatus"></param>
		private static void SetStatus(List<LSUtilities.Location> LocationwithStatus, List<FilingItem> itemsinView)
		{
			foreach (FilingItem item in itemsinView)
			{
				// Only fetched statuses count. A location path matches an item path exactly, or
				// ignoring case with one of these protocol prefixes, e.g. "Outlook:" + "Inbox\".
				var matchedpaths = LocationwithStatus.Where(location => location.IsStatusFetched && (
					location.LocationPath == item.LocationPath ||
					string.Equals(location.LocationPath, "Outlook:" + item.LocationPath, System.StringComparison.OrdinalIgnoreCase) ||
					string.Equals(location.LocationPath, "SharePoint:" + item.LocationPath, System.StringComparison.OrdinalIgnoreCase) ||
					string.Equals(location.LocationPath, "Pw:" + item.LocationPath, System.StringComparison.OrdinalIgnoreCase) ||
					string.Equals(location.LocationPath, "ViewPoint:" + item.LocationPath, System.StringComparison.OrdinalIgnoreCase) ||
					string.Equals(location.LocationPath, "Quatator:" + item.LocationPath, System.StringComparison.OrdinalIgnoreCase) ||
					string.Equals(location.LocationPath, "Json:" + item.LocationPath, System.StringComparison.OrdinalIgnoreCase) ||
					string.Equals(location.LocationPath, "Synergy:" + item.LocationPath, System.StringComparison.OrdinalIgnoreCase)));

				// Check if Store is remote
				// Update status of location as remote location with no access check if Store is remote
				if (item.LocationGuid.StartsWith("ed510000-0000-1111", System.StringComparison.OrdinalIgnoreCase))
				{
					// Items whose store guid starts with this prefix are always marked remote with
					// no access check, whatever status was matched.
					item.IsAvailable = LSUtilities.LocationStatus.RemoteLocationNoAccessCheck;
				}
				// Update status of item as last known status of the location path matching the item path
				else if (matchedpaths.Count() > 0 && item.LocationPath != null)
				{
					// The first match wins. Items with no match keep their previous status.
					item.IsAvailable = matchedpaths.First().Status;
				}
			}
		}
	}
}
