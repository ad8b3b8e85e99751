using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace Pellenex.ValvaRo.Collections.Utilities.Locations
{
	/// <summary>
	/// Turns the "store" rows of a collection file into locations and back. The usage is kept in
	/// the "fileable" and "searchable" columns; a file saved without them (5.3 compatible) reads
	/// as FileAndSearch.
	/// </summary>
	public static class FilingLocations
	{
		/// <summary>
		/// Protocols the indexer scans, so their locations can be searched: plain folder paths and
		/// these prefixes.
		/// </summary>
		private static readonly string[] SearchableProtocols = { "Outlook", "Json", "Synergy", "Huddle", "Procore", "Quatator" };

		public static ReadOnlyCollection<EditableFilingLocation> Create(DataTable table)
		{
			return table.Rows.Cast<DataRow>()
				.Where(row => row.RowState != DataRowState.Deleted)
				.Select(row => EditableFilingLocation.Build(row))
				.ToList()
				.AsReadOnly();
		}

		/// <summary>
		/// Replaces the rows of the table with the locations, each under the table's parent row.
		/// </summary>
		public static void Create(ReadOnlyCollection<EditableFilingLocation> locations, ref DataTable table)
		{
			table.Rows.Clear();
			DataRelation relation = table.ParentRelations.Count > 0 ? table.ParentRelations[0] : null;

			foreach (EditableFilingLocation location in locations)
			{
				DataRow row = table.NewRow();
				EditableFilingLocation.Build(location, row);

				if (relation != null)
				{
					row.SetParentRow(relation.ParentTable.Rows[0], relation);
				}

				table.Rows.Add(row);
			}
		}

		/// <summary>
		/// A path is searchable when it is a folder path or names a protocol the indexer scans,
		/// e.g. "C:\Mail" or "Outlook:\\Mailbox\Inbox"; "SharePoint:https://..." is not.
		/// </summary>
		public static bool IsSearchableProtocol(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return false;
			}

			int colon = path.IndexOf(':');

			// No prefix, or a drive letter, is a folder path.
			if (colon <= 1)
			{
				return true;
			}

			string protocol = path.Substring(0, colon);
			return SearchableProtocols.Any(item => item.Equals(protocol, StringComparison.OrdinalIgnoreCase));
		}

		internal static FilingLocationUsageType GetUsageType(DataRow row)
		{
			DataColumnCollection columns = row.Table.Columns;
			bool fileable = !columns.Contains("fileable") || IsTrue(row["fileable"]);
			bool searchable = !columns.Contains("searchable") || IsTrue(row["searchable"]);

			if (fileable && searchable)
			{
				return FilingLocationUsageType.FileAndSearch;
			}

			if (fileable)
			{
				return FilingLocationUsageType.File;
			}

			return searchable ? FilingLocationUsageType.Search : FilingLocationUsageType.None;
		}

		internal static void SetUsageType(DataRow row, FilingLocationUsageType usageType)
		{
			bool fileable = usageType == FilingLocationUsageType.FileAndSearch || usageType == FilingLocationUsageType.File || usageType == FilingLocationUsageType.Enabled;
			bool searchable = usageType == FilingLocationUsageType.FileAndSearch || usageType == FilingLocationUsageType.Search || usageType == FilingLocationUsageType.Enabled;

			if (row.Table.Columns.Contains("fileable"))
			{
				row["fileable"] = fileable;
			}

			if (row.Table.Columns.Contains("searchable"))
			{
				row["searchable"] = searchable;
			}
		}

		/// <summary>
		/// A missing value counts as true.
		/// </summary>
		private static bool IsTrue(object value)
		{
			return value == null || value == DBNull.Value || Convert.ToBoolean(value);
		}
	}
}
