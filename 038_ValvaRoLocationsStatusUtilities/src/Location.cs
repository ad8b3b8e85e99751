/*
 * Holds one filing location's path plus values worked out once in the constructor: its UNC form
 * from NetworkDrives, and whether that form is a UNC path. A new location starts with Status
 * Offline, IsStatusFetched false and LocationStatusUpdate None. Callers set status, the fetched
 * flag and the last-scanned time afterwards. The path fields have private setters and are set only
 * in the constructor.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using Pellenex.ValvaRo.Collections.Utilities.Outlook;

namespace ValvaRo.LocationsStatus.Utilities
{
    public class Location
    {
        private string locationPath;
        private string uncPath;
        private bool isNetworkPath;
        private LocationStatus status;
        private DateTime? lastScannedTime;
        private bool isStatusFetched;
        public Location(string locationPath) : this(locationPath, null)
        {
        }

        public Location(string locationPath, DateTime? lastScannedTime)
        {
            this.LocationStatusUpdate = LocationStatusUpdate.None;
            this.Status = LocationStatus.Offline;
            this.LocationPath = locationPath;
            this.isStatusFetched = false;
            // This reads the backing field, so LocationPath must be assigned before this line or
            // the UNC lookup would get null.
            this.UncPath = NetworkDrives.GetUncPath(this.locationPath);
            this.LastScannedTime = lastScannedTime;
            // Uri.IsUnc is true only for a \\server\share style path, so a local "C:\x" gives
            // false. An empty UNC result skips the check, leaving the field false. Text that Uri
            // cannot parse, such as a relative path, is caught so construction still succeeds.
            try
            {
                if (!string.IsNullOrEmpty(this.UncPath))
                    this.IsNetworkPath = new Uri(this.UncPath).IsUnc;
            }
            catch(UriFormatException)
            {
                this.IsNetworkPath = false;
            }
        }

        public LocationStatusUpdate LocationStatusUpdate
        {
            get;
            set;
        }

        public string LocationPath
        {
            get { return this.locationPath; }
            private set
            {
                if (this.locationPath != value)
                    this.locationPath = value;
            }
        }
                
        public string UncPath
        {
            get { return this.uncPath; }
            private set
            {
                if (this.uncPath != value)
                    this.uncPath = value;
            }
        }

        public bool IsNetworkPath
        {
            get { return this.isNetworkPath; }
            private set
            {
                if (this.isNetworkPath != value)
                    this.isNetworkPath = value;
            }
        }
               
        public LocationStatus Status
        {
            get
            {
                return this.status;
            }
            set
            {
                this.status = value;
            }
        }

        public bool IsStatusFetched
        {
            get
            {
                return this.isStatusFetched;
            }
            set
            {
                this.isStatusFetched = value;
            }
        }

        public DateTime? LastScannedTime
        {
            get
            {
                return this.lastScannedTime;
            }
            set
            {
                this.lastScannedTime = value;
            }
        }


    }
}
