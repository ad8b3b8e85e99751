/*
 * Wraps one row of a location table as a bindable, read-only location. It copies whichever of the
 * location, storeGuid and description columns the table has, and derives a usage type from its
 * fileable and searchable flags. A location value prefixed "Json:" is resolved to a full path when
 * the row is read. IsON, which raises a change notice, and UsageType are the only settable state,
 * and OpenFolder and CanOpenFolder both work from the stored Location.
 */
using Pellenex.ValvaRo.Collections.Utilities.IO;
using System;
using System.Data;
using ValvaRo.LocationsStatus.Utilities;

namespace Pellenex.ValvaRo.Collections.Utilities.Locations
{
    public class ReadOnlyLocation : BindableObject
    {
        public string Location { get; } = "";
        public string StoreGuid { get; } = "";
        public string Description { get; } = "";
        private bool isON = true;

        /// <summary>
        /// Each column is optional, so a missing one leaves its property at the empty-string
        /// default, and a DBNull cell becomes an empty string through ToString.
        /// </summary>
        public ReadOnlyLocation(DataRow row)
        {
            if (row.Table.Columns.Contains("location"))
            {
                string value = row["location"].ToString();

                if(value.StartsWith("Json:", StringComparison.OrdinalIgnoreCase))
                {
                    Location = Common.Utilities.JsonLocation.GetLocationFromPath(value).GetFullPath();
                }
                else
                {
                    Location = value;
                }
            }

            if (row.Table.Columns.Contains("storeGuid"))
            {
                StoreGuid = row["storeGuid"].ToString();
            }

            if (row.Table.Columns.Contains("description"))
            {
                Description = row["description"].ToString();
            }

            // With both flags present, each is converted with Convert.ToBoolean, so a DBNull cell
            // throws here; for example, fileable false and searchable true gives Search, and both
            // false also sets IsON to false.
            if (row.Table.Columns.Contains("fileable") && row.Table.Columns.Contains("searchable"))
            {
                bool fileable = Convert.ToBoolean(row["fileable"]);
                bool searchable = Convert.ToBoolean(row["searchable"]);

                if (fileable && searchable)
                {
                    this.UsageType = FilingLocationUsageType.FileAndSearch;
                }
                else if (fileable)
                {
                    this.UsageType = FilingLocationUsageType.File;
                }
                else if (searchable)
                {
                    this.UsageType = FilingLocationUsageType.Search;
                }
                else
                {
                    this.IsON = false;
                    this.UsageType = FilingLocationUsageType.None;
                }
            }
            else if(row.Table.Columns.Contains("fileable"))
            {
                // With only fileable present, the type changes only when the cell holds a real
                // boolean false; otherwise UsageType keeps its default value.
                if (row["fileable"] is bool && (bool)row["fileable"] == false)
                {
                    this.UsageType = FilingLocationUsageType.Search;
                }
            }
        }

        public bool IsON
        {
            get
            {
                return this.isON;
            }
            set
            {
                this.isON = value;
                RaisePropertyChanged("IsON");
            }
        }

        public FilingLocationUsageType UsageType { get; set; }

        public void OpenFolder()
        {
            Folder.OpenFolder(this.Location);
        }

        public bool CanOpenFolder()
        {
            bool value = false;

            // Prefixed locations count as openable without checking the path itself, and anything
            // else must pass the rooted-path test.
            if (this.Location.StartsWith("SharePoint:", StringComparison.OrdinalIgnoreCase) || this.Location.StartsWith("Json:", StringComparison.OrdinalIgnoreCase))
            {
                value = true;
            }
            else if (PathRoot.IsPathRooted(this.Location))
            {
                value = true;
            }

            return value;
        }
    }
}
