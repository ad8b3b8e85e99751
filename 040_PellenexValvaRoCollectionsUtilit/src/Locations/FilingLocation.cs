using System;
using System.Collections.Generic;
using ValvaRo.LocationsStatus.Utilities;

namespace Pellenex.ValvaRo.Collections.Utilities.Locations
{
	public enum FilingLocationType
	{
		Msg,
		Att,
		Both
	}

	public enum FilingLocationUsageType
    {
        FileAndSearch,
        Search,
        File,
        None
    }

	/// <summary>
	/// Two locations are equal when their paths match, ignoring case, after
	/// NetworkDrives.GetUncPath, and their types match by name.
	/// </summary>
	internal class FilingLocationComparer : IEqualityComparer<FilingLocation>
	{
		public bool Equals(FilingLocation x, FilingLocation y)
		{
			var pathMatch = string.Compare(NetworkDrives.GetUncPath(x.Path), NetworkDrives.GetUncPath(y.Path), StringComparison.OrdinalIgnoreCase);
			var typeMatch = string.Compare(x.Type.ToString(),y.Type.ToString(),StringComparison.OrdinalIgnoreCase);

			return (pathMatch == 0) && (typeMatch == 0);
		}

		/// <summary>
		/// Every location gets this comparer's own hash code, so all locations share one hash and
		/// Equals alone decides matches.
		/// </summary>
		public int GetHashCode(FilingLocation obj)
		{
			return base.GetHashCode();
		}
	}
}
