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

	/// <summary>
	/// How a location is used. Positions matter: the add-location dialog takes the first three as
	/// the indexes of its usage choices. The names after Enabled are the callers' names for the
	/// same uses.
	/// </summary>
	public enum FilingLocationUsageType
    {
        FileAndSearch,
        Search,
        File,
        None,
        Deleted,
        Enabled,

        DefaultFiling = FileAndSearch,
        SearchAndFile = FileAndSearch,
        Both = FileAndSearch,
        ManualandSearch = FileAndSearch,
        All = FileAndSearch,
        Branch = FileAndSearch,
        Filing = Search,
        Retrieval = File,
        Unspecified = None
    }

	/// <summary>
	/// One location of a collection file: its folder path, its description, what kind of items it
	/// takes and how it is used.
	/// </summary>
	public class FilingLocation : BindableObject
	{
		private string path = string.Empty;
		private string description = string.Empty;
		private FilingLocationType type;
		private FilingLocationUsageType usageType;

		public string Path
		{
			get { return this.path; }
			set
			{
				this.path = value;
				this.RaisePropertyChanged("Path");
				this.RaisePropertyChanged("Folder");
			}
		}

		public string Description
		{
			get { return this.description; }
			set
			{
				this.description = value;
				this.RaisePropertyChanged("Description");
			}
		}

		public FilingLocationType Type
		{
			get { return this.type; }
			set
			{
				this.type = value;
				this.RaisePropertyChanged("Type");
			}
		}

		public FilingLocationUsageType UsageType
		{
			get { return this.usageType; }
			set
			{
				this.usageType = value;
				this.RaisePropertyChanged("UsageType");
			}
		}

		/// <summary>
		/// The Outlook entry id of a folder chosen by browsing, with an "Outlook:" prefix.
		/// </summary>
		public string EntryID { get; set; }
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
