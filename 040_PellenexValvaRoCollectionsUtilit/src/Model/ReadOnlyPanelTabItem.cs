using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Windows.Controls;
using System.Windows.Data;
using Newtonsoft.Json.Linq;
using Pellenex.ValvaRo.Collections.Utilities.IO;
using Pellenex.ValvaRo.Collections.Utilities.Locations;

namespace Pellenex.ValvaRo.Collections.Utilities.Model
{
    /// <summary>
    /// A read-only (auto-discovered or Qeep) collection of mmStores.db: its locations as stored,
    /// which can only be switched off and on.
    /// </summary>
    public class ReadOnlyPanelTabItem : BindableObject
    {
        private readonly CollectionPanelItem collectionPanelItem;
        private string time = string.Empty;

        private ReadOnlyPanelTabItem(CollectionPanelItem collectionPanelItem)
        {
            this.collectionPanelItem = collectionPanelItem;
            this.Items = new ObservableCollection<ReadOnlyLocation>();
        }

        public ObservableCollection<ReadOnlyLocation> Items { get; private set; }

        public DataGrid GridView { get; set; }

        public string Path
        {
            get { return this.collectionPanelItem.Path; }
        }

        public string Collection
        {
            get { return this.collectionPanelItem.Collection; }
        }

        /// <summary>
        /// The "protocol" of an auto-discovered collection's path; empty for others.
        /// </summary>
        public string Protocol
        {
            get
            {
                string path = this.Path.Trim();
                return path.StartsWith("{") ? JToken.Parse(path)["protocol"]?.ToString() ?? string.Empty : string.Empty;
            }
        }

        /// <summary>
        /// When the collection's row was last written (its stamp).
        /// </summary>
        public string Time
        {
            get { return this.time; }
            private set
            {
                this.time = value;
                this.RaisePropertyChanged("Time");
            }
        }

        public static ReadOnlyPanelTabItem Build(CollectionPanelItem collectionPanelItem)
        {
            return new ReadOnlyPanelTabItem(collectionPanelItem);
        }

        /// <summary>
        /// Reads the collection's locations from mmStores.db again.
        /// </summary>
        public void LoadCollection()
        {
            var table = new DataTable();
            using (var connection = new SQLiteConnection("Data Source=" + PathLocator.DatabaseFileSQLite))
            {
                connection.Open();
                using (var command = new SQLiteCommand("SELECT storeGuid, location, description, fileable, searchable FROM Stores WHERE collectionId = @collectionId", connection))
                {
                    command.Parameters.AddWithValue("@collectionId", this.collectionPanelItem.Id);
                    using (var adapter = new SQLiteDataAdapter(command))
                    {
                        adapter.Fill(table);
                    }
                }

                using (var command = new SQLiteCommand("SELECT stamp FROM Collections WHERE collectionId = @collectionId", connection))
                {
                    command.Parameters.AddWithValue("@collectionId", this.collectionPanelItem.Id);
                    this.Time = Convert.ToString(command.ExecuteScalar());
                }
            }

            this.Items.Clear();
            foreach (DataRow row in table.Rows)
            {
                this.Items.Add(new ReadOnlyLocation(row));
            }
        }

        /// <summary>
        /// Shows only the locations whose path or description holds the text, ignoring case.
        /// </summary>
        public void FilterLocations(string filterString)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(this.Items);
            view.Filter = string.IsNullOrEmpty(filterString) ? null : new Predicate<object>(item =>
                ((ReadOnlyLocation)item).Location.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) >= 0
                || ((ReadOnlyLocation)item).Description.IndexOf(filterString, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Writes a location's use to mmStores.db: Deleted switches it off (neither fileable nor
        /// searchable), Enabled switches it back on with the usage it was read with.
        /// </summary>
        public void ChangeType(ReadOnlyLocation location, FilingLocationUsageType usageType)
        {
            FilingLocationUsageType usage = usageType == FilingLocationUsageType.Enabled ? location.UsageType : FilingLocationUsageType.None;
            if (usageType == FilingLocationUsageType.Enabled && usage == FilingLocationUsageType.None)
            {
                usage = location.UsageType = FilingLocationUsageType.FileAndSearch;
            }

            using (var connection = new SQLiteConnection("Data Source=" + PathLocator.DatabaseFileSQLite))
            using (var command = new SQLiteCommand("UPDATE Stores SET fileable = @fileable, searchable = @searchable WHERE storeGuid = @storeGuid", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("@fileable", usage == FilingLocationUsageType.FileAndSearch || usage == FilingLocationUsageType.File);
                command.Parameters.AddWithValue("@searchable", usage == FilingLocationUsageType.FileAndSearch || usage == FilingLocationUsageType.Search);
                command.Parameters.AddWithValue("@storeGuid", location.StoreGuid);
                command.ExecuteNonQuery();
            }
        }
    }
}
