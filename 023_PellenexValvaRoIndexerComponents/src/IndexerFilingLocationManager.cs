using System;
using System.Linq;
using System.Collections.Generic;
using Pellenex.ValvaRo.Locations;
using ValvaRo.Search;
using PathInformation = ValvaRo.Search.PathInformation;

namespace Pellenex.ValvaRo.Indexer.Components
{
	/// <summary>
	/// Manager for filing locations in the indexer
	/// </summary>
	public class IndexerFilingLocationManager : SearchFilingLocationManager<IndexerFilingLocation>
	{
		/// <summary>
		/// Initialises the object
		/// </summary>
		public IndexerFilingLocationManager(IndexerTuning tuning, IDictionary<string, string> folderSeparators):
			base(folderSeparators)
		{
			if (tuning == null)
			{
				throw new ArgumentNullException("tuning");
			}
			this.tuning = tuning;
		}

		/// <summary>
		/// Performs all location-based subordinate fix-ups before the first indexer is started
		/// </summary>
		public static void RunLocationSubordinateStartAdjustments(IEnumerable<Location> allLocations, IEnumerable<Location> activeLocations)
		{
			if (allLocations == null)
			{
				throw new ArgumentNullException("allLocations");
			}
			if (activeLocations == null)
			{
				throw new ArgumentNullException("activeLocations");
			}
			// Both inputs are copied to lists first so each is enumerated once; the sequences are
			// walked several times below, and a lazy query would be re-run each time.
			List<Location> allLocationList = allLocations.ToList();
			List<Location> activeLocationList = activeLocations.ToList();
			// Order matters: every location is cleared to null, active ones are then set to false,
			// and only those found nested are set to true. A location outside the active set
			// therefore stays null rather than reading as not subordinate.
			ClearSubordinates(allLocationList);
			ResetSubordinates(activeLocationList);
			SetSubordinates(FindSubordinateLocations(activeLocationList));
		}

		/// <summary>
		/// Performs all location-based subordinate fix-ups before the last indexer is finished
		/// </summary>
		public static void RunLocationSubordinateFinishAdjustments(IEnumerable<Location> allLocations)
		{
			// Unlike the start adjustments, a null argument is not checked here; the loop in
			// SetSubordinates throws the ArgumentNullException instead.
			ClearSubordinates(allLocations);
		}

		/// <summary>
		/// Runs commit adjustments for the locations
		/// </summary>
		public static void RunLocationCommitAdjustments(IEnumerable<Location> locations)
		{
			if (locations == null)
			{
				throw new ArgumentNullException("locations");
			}
			// Every element must be an IndexerFilingLocation; any other Location subtype throws
			// InvalidCastException partway through, after earlier elements have already been
			// adjusted.
			foreach(Location location in locations)
			{
				((IndexerFilingLocation)location).RunCommitAdjustment();
			}
		}

		/// <summary>
		/// Runs processing hold start adjustments for the locations
		/// </summary>
		public static void RunLocationHoldStartAdjustments(IEnumerable<Location> locations)
		{
			if (locations == null)
			{
				throw new ArgumentNullException("locations");
			}
			foreach (Location location in locations)
			{
				((IndexerFilingLocation)location).RunHoldStartAdjustment();
			}
		}

		/// <summary>
		/// Runs processing hold finish adjustments for the locations
		/// </summary>
		public static void RunLocationHoldFinishAdjustments(IEnumerable<Location> locations)
		{
			if (locations == null)
			{
				throw new ArgumentNullException("locations");
			}
			foreach (Location location in locations)
			{
				((IndexerFilingLocation)location).RunHoldFinishAdjustment();
			}
		}

		/// <summary>
		/// Resets counters on the locations
		/// </summary>
		public static void ResetLocationCounters(IEnumerable<Location> locations)
		{
			if (locations == null)
			{
				throw new ArgumentNullException("locations");
			}
			foreach (Location location in locations)
			{
				((IndexerFilingLocation)location).ResetCounters();
			}
		}

		/// <summary>
		/// Resets the interest points on the locations
		/// </summary>
		public static void ResetInterestPoints(IEnumerable<Location> locations)
		{
			if (locations == null)
			{
				throw new ArgumentNullException("locations");
			}
			foreach (Location location in locations)
			{
				((IndexerFilingLocation)location).ResetInterestPoint();
			}
		}

		/// <summary>
		/// Ensures locations do not persist still being scanned
		/// </summary>
		public static void EnsureLocationScanningCompleted(IEnumerable<Location> locations)
		{
			if (locations == null)
			{
				throw new ArgumentNullException("locations");
			}
			foreach (Location location in locations)
			{
				((IndexerFilingLocation)location).Scanning = false;
			}
		}

		/// <summary>
		/// Finds locations which are subordinate to other locations
		/// </summary>
		public static HashSet<T> FindSubordinateLocations<T>(IEnumerable<T> locations) where T: Location
		{
			if (locations == null)
			{
				throw new ArgumentNullException("locations");
			}
			HashSet<T> subordinates = new HashSet<T>();
			// Have to calculate an ordering which ass a single sequential pass will omit plenty of checks
			// Start small and then increase the search space as depth increases
			// Group by protocol and then order by path length
			// Sort string lengths and charlist here, not for every single comparison in the loop
			List<T> sorting = locations.OrderBy(location => location.Protocol).ThenBy(location => location.Path.Length).ThenBy(location => location.Path).ToList();
			// Longest paths are visited first as the outer "parent", that is, the location tested
			// for being nested inside another.
			List<T> searching = locations.OrderBy(location => location.Protocol).ThenByDescending(location => location.Path.Length).ThenBy(location => location.Path).ToList();
			foreach (T parent in searching)
			{
				// A containing path can be no longer than the path it contains, so the parent's
				// length caps the inner search.
				int maximumLength = parent.Path.Length;
				foreach (T child in sorting)
				{
					// Do nothing if...
					//		Parent is child, or
					//		Child is already marked, or
					//		Protocols do not match
					if (object.ReferenceEquals(parent, child) || subordinates.Contains(child) || !child.MatchProtocolInterned(parent.Protocol))
					{
						// Do nothing more
					}

					// Do nothing if child path length is greater than parent longest possible length
					else if (child.Path.Length > maximumLength)
					{
						// Do nothing more; can safely exit now all other work has been cached
						break;
					}

					// Parent is subordinate to child if child matches (subordination rules)
					else if (parent.Path.StartsWith(child.Path, StringComparison.OrdinalIgnoreCase) && IsFolderBoundary(parent.Path, child.Path.Length))
					{
						// The set holds locations found inside another location. For example, with
						// "C:\A" and "C:\A\B", only "C:\A\B" is added.
						subordinates.Add(parent);
						break;
					}
				}
			}
			return subordinates;
		}

		/// <summary>
		/// Checks whether a path prefix of the given length ends at a folder boundary
		/// </summary>
		private static bool IsFolderBoundary(string path, int length)
		{
			return length == 0 || length == path.Length
				|| path[length - 1] == '\\' || path[length - 1] == '/'
				|| path[length] == '\\' || path[length] == '/';
		}

		/// <summary>
		/// Transfers locations to indexer filing locations
		/// </summary>
		public IEnumerable<IndexerFilingLocation> ToIndexerFilingLocations(IEnumerable<Location> locations)
		{
			if (locations == null)
			{
				throw new ArgumentNullException("locations");
			}
			// The query is lazy: each filing location is looked up only when the result is
			// enumerated, and it is looked up again on every enumeration.
			IEnumerable<IndexerFilingLocation> filingLocations = locations.Select(location => new { location, filingLocation = GetFilingLocation(location.Protocol, location.Path) }).Select(e => e.filingLocation);
			return filingLocations;
		}

		/// <summary>
		/// Sets the subordinates property
		/// </summary>
		protected static void SetSubordinates(IEnumerable<Location> locations, bool? value)
		{
			if (locations == null)
			{
				throw new ArgumentNullException("locations");
			}
			// Every location is cast to IndexerFilingLocation, so other Location types throw
			// InvalidCastException.
			foreach (Location location in locations)
			{
				((IndexerFilingLocation)location).Subordinate = value;
			}
		}

		/// <summary>
		/// Sets the flag to indicate subordination of the locations
		/// </summary>
		protected static void SetSubordinates(IEnumerable<Location> locations)
		{
			SetSubordinates(locations, true);
		}

		/// <summary>
		/// Resets the flag to indicate subordination of the locations
		/// </summary>
		protected static void ResetSubordinates(IEnumerable<Location> locations)
		{
			SetSubordinates(locations, false);
		}

		/// <summary>
		/// Clears the flag to indicate subordination of the locations
		/// </summary>
		protected static void ClearSubordinates(IEnumerable<Location> locations)
		{
			SetSubordinates(locations, null);
		}

		/// <summary>
		/// Transfers a filing location to the indexer version
		/// </summary>
		protected override IndexerFilingLocation TransferFilingLocation(FilingLocation location)
		{
			// Each transferred location shares this manager's tuning instance, so changes to the
			// tuning settings are seen by all of them.
			return new IndexerFilingLocation(tuning, location);
		}

		/// <summary>
		/// Indexer tuning
		/// </summary>
		private readonly IndexerTuning tuning;
	}
}
