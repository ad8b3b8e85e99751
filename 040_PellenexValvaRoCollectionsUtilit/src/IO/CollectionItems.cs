using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
	/// <summary>
	/// Turns the rows of the collections table into panel items and back. The SQLite table
	/// (mmStores.db "Collections") has collectionId, type, path, unloaded and hidden; the Access
	/// table (tbl_sharedlists) has id and list_path.
	/// </summary>
	internal static class CollectionItems
	{
		public static IEnumerable<CollectionPanelItem> Create(DataTable table, bool isSQLite)
		{
			var items = new List<CollectionPanelItem>();

			foreach (DataRow row in table.Rows.Cast<DataRow>().Where(row => row.RowState != DataRowState.Deleted))
			{
				var item = new CollectionPanelItem { Id = Convert.ToInt32(row[IdColumn(isSQLite)]), IsDatabaseItem = true };

				if (isSQLite)
				{
					item.Type = row["type"].ToString();
					item.Path = row["path"].ToString();
					item.IsON = !Convert.ToBoolean(row["unloaded"]);
					item.IsHidden = Convert.ToBoolean(row["hidden"]);
				}
				else
				{
					item.Type = CollectionType.standard.ToString();
					item.Path = row["list_path"].ToString();
				}

				items.Add(item);
			}

			return items;
		}

		/// <summary>
		/// Brings the table in line with the items: rows of items no longer there are deleted, rows
		/// of new items (Id 0) are added and the others are updated where they differ.
		/// </summary>
		public static void CollectionToTable(IEnumerable<CollectionPanelItem> items, DataTable table, bool isSQLite)
		{
			string idColumn = IdColumn(isSQLite);
			List<CollectionPanelItem> list = items.ToList();

			foreach (DataRow row in table.Rows.Cast<DataRow>().Where(row => row.RowState != DataRowState.Deleted).ToList())
			{
				int id = Convert.ToInt32(row[idColumn]);
				if (!list.Any(item => item.Id == id))
				{
					row.Delete();
				}
			}

			foreach (CollectionPanelItem item in list)
			{
				DataRow row = item.Id == 0 ? null : table.Rows.Cast<DataRow>().FirstOrDefault(r => r.RowState != DataRowState.Deleted && Convert.ToInt32(r[idColumn]) == item.Id);
				bool added = row == null;

				if (added)
				{
					row = table.NewRow();
				}

				if (isSQLite)
				{
					SetIfChanged(row, "type", item.StoredType);
					SetIfChanged(row, "path", item.Path);
					SetIfChanged(row, "unloaded", !item.IsON);
					SetIfChanged(row, "hidden", item.IsHidden);
				}
				else
				{
					SetIfChanged(row, "list_path", item.Path);
				}

				if (added)
				{
					table.Rows.Add(row);
				}
			}
		}

		private static string IdColumn(bool isSQLite)
		{
			return isSQLite ? "collectionId" : "id";
		}

		private static void SetIfChanged(DataRow row, string column, object value)
		{
			if (!value.Equals(row[column] is DBNull ? null : Convert.ChangeType(row[column], value.GetType())))
			{
				row[column] = value;
			}
		}
	}
}
