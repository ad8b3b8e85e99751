namespace ValvaRo.LocationsStatus.Utilities
{
    using global::Common.Locations;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;

    public static class LocationUtility
    {
        /// <summary>
        /// Coverts the datatable to location objects
        /// </summary>
        /// <param name="table">locations status datatable.</param>
        /// <returns>location collection from the given table</returns>
        public static IEnumerable<Location> DataTableToLocationItems(DataTable table)
        {
            var result = new List<Location>();
            foreach (DataRow row in table.Rows)
            {
                result.Add(DataRowToLocationItem(row));
            }
            return result;
        }

        /// <summary>
        /// Converts the datarow to locationitem
        /// </summary>
        /// <param name="row">input datarow.</param>
        /// <returns>The location item resulted by the particular data row</returns>
        public static Location DataRowToLocationItem(DataRow row)
        {
            // A null scan time becomes a Location with no time instead of failing the date
            // conversion.
            if (row["LastScannedTime"] == DBNull.Value)
            {
                return new Location(row["LocationPath"].ToString(), null);
            }
            return new Location(row["LocationPath"].ToString(), Convert.ToDateTime(row["LastScannedTime"], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// converts and fill the datatable with location items.
        /// </summary>
        /// <param name="dataTable">The table to be filled.</param>
        /// <param name="items">location items to be updated.</param>
        public static void LocationItemsToDataTable(DataTable dataTable, IEnumerable<Location> items)
        {
            string dateFormat = "yyyy-MM-dd HH:mm:ss";
            var changeItems = from datarow in dataTable.AsEnumerable()
                              join locationItem in items on datarow["LocationPath"].ToString() equals locationItem.LocationPath
                              select new { datarow, locationItem };

            foreach (var change in changeItems)
            {
                change.datarow["Status"] = change.locationItem.Status;
                // A matched item with no scan time is written back as DBNull.
                // Example output: 2024-03-05 14:07:09.
                change.datarow["LastScannedTime"] = change.locationItem.LastScannedTime.HasValue
                    ? (object)change.locationItem.LastScannedTime.Value.ToString(dateFormat, CultureInfo.InvariantCulture)
                    : DBNull.Value;
            }
        }
    }
}
