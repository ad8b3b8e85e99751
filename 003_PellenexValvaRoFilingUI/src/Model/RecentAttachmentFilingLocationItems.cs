using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Pellenex.ValvaRo.FilingUI.Model
{
    /// <summary>
    /// RecentAttachmnetFilingLocation item wrapper
    /// </summary>
    public class RecentAttachmentFilingLocation : NotifyChange
    {
        private string location;
        private System.DateTime lastUsedTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecentAttachmentFilingLocation"/> class.
        /// </summary>
        /// <param name="location">Location</param>
        /// <param name="lastUsedTime">Last Used Time</param>
        /// <param name="isDatabaseItem">Is database item</param>
        public RecentAttachmentFilingLocation(string location, System.DateTime lastUsedTime, bool isDatabaseItem)
        {
            this.Location = location;
            this.LastUsedTime = lastUsedTime;
            this.IsDatabaseItem = isDatabaseItem;
        }

        /// <summary>
        /// Gets or sets the folder location
        /// </summary>
        public string Location
        {
            get
            {
                return this.location;
            }

            set
            {
                this.location = value;
                this.OnPropertyChanged("Location");
            }
        }

        /// <summary>
        /// Gets or sets the last used time of the folder
        /// </summary>
        public System.DateTime LastUsedTime
        {
            get
            {
                return this.lastUsedTime;
            }

            set
            {
                this.lastUsedTime = value;
                this.OnPropertyChanged("LastUsedTime");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is database item.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is database item; otherwise, <c>false</c>.
        /// </value>
        public bool IsDatabaseItem { get; set; }
    }

    /// <summary>
    /// Recent attachment filing location items
    /// </summary>
    public sealed class RecentAttachmentFilingLocationItems
    {
        private RecentAttachmentFilingLocationItems()
        {
        }

        /// <summary>
        /// Create the recentAttachmentFilingLocations
        /// </summary>
        /// <param name="dataTable">DataTable</param>
        /// <returns>RecentAttachmentFilingLocation</returns>
        public static ObservableCollection<RecentAttachmentFilingLocation> Create(DataTable dataTable)
        {
            ObservableCollection<RecentAttachmentFilingLocation> recentAttachmentFilingLocations =
                new ObservableCollection<RecentAttachmentFilingLocation>();

            // Load tha data
            foreach (DataRow row in dataTable.Rows)
            {
                // Rows loaded from the table are flagged as database items, so a later save
                // updates them in place instead of inserting them again.
                string location = System.Convert.ToString(row["folder"], CultureInfo.InvariantCulture);
                // The lastUsed value is parsed with the invariant culture, so the same stored text
                // reads the same way on any user locale.
                System.DateTime lastUsed = System.Convert.ToDateTime(row["lastUsed"], CultureInfo.InvariantCulture);
                RecentAttachmentFilingLocation recentAttachmentFilingLocation =
                    new RecentAttachmentFilingLocation(location, lastUsed, true);

                // Add to list
                recentAttachmentFilingLocations.Add(recentAttachmentFilingLocation);
            }

            return recentAttachmentFilingLocations;
        }

        /// <summary>
        /// Save back the collection to the datatable
        /// </summary>
        /// <param name="recentAttachmentFilingLocations">recentAttachmentFilingLocations</param>
        /// <param name="dataTable">DataTable</param>
        public static void CollectionToTable(ObservableCollection<RecentAttachmentFilingLocation> recentAttachmentFilingLocations, DataTable dataTable)
        {
            // Update existing one first
            foreach (DataRow row in dataTable.Rows)
            {
                string location = System.Convert.ToString(row["folder"], CultureInfo.InvariantCulture);
                // The match ignores case, so "C:\Docs" and "c:\docs" are treated as one folder and
                // the row's text takes the collection's casing.
                RecentAttachmentFilingLocation existingItem =
                    recentAttachmentFilingLocations.Where(item => item.Location.ToUpperInvariant().Equals(location.ToUpperInvariant())).FirstOrDefault();

                // existing one, update db
                if (existingItem != null)
                {
                    // Writing the collection's spelling back lets a change in letter case reach
                    // the database.
                    row["folder"] = existingItem.Location;
                    row["lastUsed"] = existingItem.LastUsedTime;
                }
            }

            // Add new item
            foreach (RecentAttachmentFilingLocation item in recentAttachmentFilingLocations
                .Where(item => !item.IsDatabaseItem))
            {
                // A new row is added in the Added state, so the adapter's next Update issues an
                // INSERT for it.
                DataRow row = dataTable.NewRow();
                row["folder"] = item.Location;
                row["lastUsed"] = item.LastUsedTime;

                dataTable.Rows.Add(row);
            }
        }
    }
}
