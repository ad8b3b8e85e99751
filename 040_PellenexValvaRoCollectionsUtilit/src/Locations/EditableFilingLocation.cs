using System;
using System.Data;
using System.Text.RegularExpressions;
using Pellenex.ValvaRo.Collections.Utilities.IO;
using ValvaRo.LocationsStatus.Utilities;

namespace Pellenex.ValvaRo.Collections.Utilities.Locations
{
	/// <summary>
	/// A location as the collections editor holds it: the stored values plus its identity (the
	/// "id" of its store row), its row state and what the editor has found out about it.
	/// </summary>
	public class EditableFilingLocation : FilingLocation
	{
		private static readonly char[] PathSeparators = { '\\', '/' };

		private bool isSelected;
		private bool isDuplicate;
		private LocationStatus isAvailable = LocationStatus.LocationIncomplete;
		private string rowState = EditorRowState.Unchanged.ToString();
		private EditableFilingLocation source;

		public string Id { get; set; }

		/// <summary>
		/// The path under the name the grid sorts by.
		/// </summary>
		public string Folder
		{
			get { return this.Path; }
		}

		public bool IsSelected
		{
			get { return this.isSelected; }
			set
			{
				this.isSelected = value;
				this.RaisePropertyChanged("IsSelected");
			}
		}

		public bool IsDuplicate
		{
			get { return this.isDuplicate; }
			set
			{
				this.isDuplicate = value;
				this.RaisePropertyChanged("IsDuplicate");
			}
		}

		/// <summary>
		/// LocationIncomplete until the location's folder has been checked.
		/// </summary>
		public LocationStatus IsAvailable
		{
			get { return this.isAvailable; }
			set
			{
				this.isAvailable = value;
				this.RaisePropertyChanged("IsAvailable");
			}
		}

		/// <summary>
		/// One of the EditorRowState names.
		/// </summary>
		public string RowState
		{
			get { return this.rowState; }
			set
			{
				this.rowState = value;
				this.RaisePropertyChanged("RowState");
			}
		}

		/// <summary>
		/// Set by the last search: whether the description or the path matched.
		/// </summary>
		public bool IsDescriptionMatch { get; set; }

		public bool IsFolderMatch { get; set; }

		/// <summary>
		/// The location a clone was taken from, so that undo can put the old values back on it.
		/// </summary>
		internal EditableFilingLocation Source
		{
			get { return this.source; }
		}

		/// <summary>
		/// A new location, with a new id, marked Added.
		/// </summary>
		public static EditableFilingLocation Build(string path, string description, FilingLocationUsageType usageType)
		{
			return new EditableFilingLocation
			{
				Id = Guid.NewGuid().ToString(),
				Path = path,
				Description = description,
				Type = FilingLocationType.Msg,
				UsageType = usageType,
				RowState = EditorRowState.Added.ToString()
			};
		}

		/// <summary>
		/// A new location described by the path segment at the given index, or by its last segment
		/// when the index is outside the path (-1 included). Null for a path with no segment.
		/// </summary>
		public static EditableFilingLocation Build(string path, FilingLocationUsageType usageType, int index)
		{
			string[] segments = (path ?? string.Empty).Split(PathSeparators, StringSplitOptions.RemoveEmptyEntries);

			if (segments.Length == 0)
			{
				return null;
			}

			string description = index >= 0 && index < segments.Length ? segments[index] : segments[segments.Length - 1];

			return Build(path, description, usageType);
		}

		/// <summary>
		/// A location read from a store row. A row without an id gets a new one.
		/// </summary>
		public static EditableFilingLocation Build(DataRow row)
		{
			var location = new EditableFilingLocation();
			string id = Value(row, "id");
			location.Id = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString() : id;
			location.Path = Value(row, "folder");
			location.Description = Value(row, "description");

			FilingLocationType type;
			location.Type = Enum.TryParse(Value(row, "type"), true, out type) ? type : FilingLocationType.Msg;
			location.UsageType = FilingLocations.GetUsageType(row);

			return location;
		}

		/// <summary>
		/// Writes the location into a store row.
		/// </summary>
		public static void Build(EditableFilingLocation location, DataRow row)
		{
			row["id"] = location.Id ?? string.Empty;
			row["type"] = location.Type.ToString().ToLowerInvariant();
			row["description"] = location.Description;
			row["folder"] = location.Path;
			FilingLocations.SetUsageType(row, location.UsageType);
		}

		/// <summary>
		/// A copy holding the same values and id, remembering this location as its source.
		/// </summary>
		public EditableFilingLocation Clone()
		{
			return new EditableFilingLocation
			{
				Id = this.Id,
				Path = this.Path,
				Description = this.Description,
				Type = this.Type,
				UsageType = this.UsageType,
				EntryID = this.EntryID,
				RowState = this.RowState,
				isAvailable = this.isAvailable,
				isDuplicate = this.isDuplicate,
				source = this
			};
		}

		/// <summary>
		/// Puts back the stored values of the given copy.
		/// </summary>
		internal void Restore(EditableFilingLocation values)
		{
			this.Path = values.Path;
			this.Description = values.Description;
			this.Type = values.Type;
			this.UsageType = values.UsageType;
			this.EntryID = values.EntryID;
			this.RowState = values.RowState;
		}

		public bool Contains(Regex regex)
		{
			return this.DescriptionContains(regex) || this.FolderContains(regex);
		}

		public bool DescriptionContains(Regex regex)
		{
			this.IsDescriptionMatch = regex.IsMatch(this.Description ?? string.Empty);
			return this.IsDescriptionMatch;
		}

		public bool FolderContains(Regex regex)
		{
			this.IsFolderMatch = regex.IsMatch(this.Path ?? string.Empty);
			return this.IsFolderMatch;
		}

		public void ReplaceDescription(Regex regex, string replaceTerm)
		{
			this.Description = regex.Replace(this.Description, replaceTerm);
		}

		public void ReplaceFolder(Regex regex, string replaceTerm)
		{
			this.Path = regex.Replace(this.Path, replaceTerm);
		}

		private static string Value(DataRow row, string column)
		{
			return row.Table.Columns.Contains(column) ? row[column].ToString() : string.Empty;
		}
	}
}
