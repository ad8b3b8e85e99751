/*
 * Wraps a filing location for the filing dialog and adds rank, location type, selection and
 * availability, each raising change notifications. The Path override resolves Outlook locations.
 * When the trimmed base path has no backslash, it is treated as a folder entry id and looked up
 * through the MAPI namespace. The folder path found this way is kept in a static dictionary that
 * all instances share. Once an instance has classified its Outlook path as a plain path or an
 * entry id, later reads reuse that result instead of looking it up again.
 */
namespace Pellenex.ValvaRo.FilingUI.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using global::ValvaRo.LocationsStatus.Utilities;
    using global::ValvaRo.Search;
    using global::ValvaRo.Search.Utilities;
    using global::ValvaRo.Telemetry;
    using Pellenex.ValvaRo.Locations;
    using Pellenex.ValvaRo.FilingUI.ViewModels;
    using Microsoft.Office.Interop.Outlook;
    using UserInterface;
    using Common.Statistics;
    using global::ValvaRo.Common.Native;

    public class FilingDialogLocation : FilingLocation
    {
        /// <summary>
        /// Unknown means Path has not yet classified this location, and the first Outlook read sets
        /// it to Path or EntryId.
        /// </summary>
        private OutlookLocationType outlookType = OutlookLocationType.Unknown;
        private int rank;
        private FilingLocationType locationType;
        private string outlookPath;
        /// <summary>
        /// Null until Path first runs, then remembers whether the protocol matched "Outlook".
        /// </summary>
        private bool? outlook;
        private LocationStatus isAvailable;
        private bool selected;

        public FilingDialogLocation(FilingLocation location) : base(location)
        {
            this.LocationType = FilingLocationType.All;

            this.isAvailable = LocationStatus.Unknown;
        }

        public int Rank
        {
            get
            {
                return this.rank;
            }

            set
            {
                if (this.rank != value)
                {
                    this.rank = value;
                    OnPropertyChanged("Rank");
                }
            }
        }

        public FilingLocationType LocationType
        {
            get
            {
                return this.locationType;
            }

            set
            {
                this.locationType = value;
                OnPropertyChanged("LocationType");
            }
        }

        public LocationStatus IsAvailable
        {
            get
            {
                // CollectionProtocol is checked first whenever it is set. For a protocol whose
                // status cannot be identified, the manager's status for that protocol is returned
                // and the stored value is ignored. The setter therefore only shows through for
                // identifiable protocols.
                if (this.CollectionProtocol != null)
                {
                    if (!global::ValvaRo.LocationsStatus.Utilities.LocationStatusManager.CanIdentifyStatusFromProtocol(this.CollectionProtocol))
                    {
                        return global::ValvaRo.LocationsStatus.Utilities.LocationStatusManager.GetUnidentifiableStatusFromProtocol(this.CollectionProtocol);
                    }
                }
                else
                {
                    if (!global::ValvaRo.LocationsStatus.Utilities.LocationStatusManager.CanIdentifyStatusFromProtocol(this.Protocol))
                    {
                        return global::ValvaRo.LocationsStatus.Utilities.LocationStatusManager.GetUnidentifiableStatusFromProtocol(this.Protocol);
                    }
                }

                return this.isAvailable;
            }

            set
            {
                this.isAvailable = value;
                OnPropertyChanged("IsAvailable");
            }
        }

        /// <summary>
        /// Keyed by the trimmed entry id, and holds the folder path with a trailing separator. It
        /// is shared by every instance.
        /// </summary>
        private static Dictionary<string, string> outlookFolderPathCache = new Dictionary<string,string>();

        public override string Path
        {
            get
            {
                if (!this.outlook.HasValue)
                {
                    this.outlook = this.MatchProtocol("Outlook");
                }

                if (this.outlook.Value)
                {
                    if(this.outlookType == OutlookLocationType.Unknown)
                    {
                        // Trailing separators are trimmed first so that the same entry id always
                        // gives the same cache key.
                        var trimmedPath = PathInformation.TrimFolderSeparator(base.Path, FolderSeparator);
                        // A backslash marks a readable folder path, for example "Inbox\Projects".
                        // Text without one is taken as an entry id.
                        if (trimmedPath.Contains("\\"))
                        {
                            this.outlookType = OutlookLocationType.Path;
                        }
                        else if(outlookFolderPathCache.TryGetValue(trimmedPath, out this.outlookPath))
                        {
                            // The outlook folder path for this entry id has already been found and cached.
                            this.outlookType = OutlookLocationType.EntryId;
                        }
                        else
                        {
                            var entryId = trimmedPath;
                            // Cache miss, so Outlook is asked to resolve the entry id to a folder.
                            var folder = FilingDialogLocation.GetFolderByEntryId(entryId);
                            if (folder != null)
                            {
                                try
                                {
                                    // This separator-terminated folder path is what Path returns
                                    // for the location from now on.
                                    this.outlookPath = PathInformation.TrailFolderSeparator(folder.FolderPath, FolderSeparator);
                                    this.outlookType = OutlookLocationType.EntryId;

                                    // Dictionary.Add throws on a duplicate key, so the add is
                                    // guarded.
                                    if (!outlookFolderPathCache.ContainsKey(entryId))
                                    {
                                        outlookFolderPathCache.Add(entryId, this.outlookPath);
                                    }
                                }
                                finally
                                {
                                    // The COM folder reference is released as soon as its path has
                                    // been read, even if storing it fails.
                                    if (Marshal.IsComObject(folder)) Marshal.ReleaseComObject(folder);
                                }
                            }
                            else
                            {
                                // An id that cannot be resolved gives a null folder, so the
                                // location falls back to its raw base path.
                                this.outlookType = OutlookLocationType.Path;
                            }
                        }
                    }

                    // A Path classification falls out of the switch and returns base.Path. Unknown
                    // can only appear if the classification block did not set a type.
                    switch (this.outlookType)
                    {
                        case OutlookLocationType.EntryId:
                            return this.outlookPath;

                        case OutlookLocationType.Unknown:
                            throw new InvalidOperationException("Outlook location type has not been determined");
                    }
                }

                // Non-Outlook locations and Outlook plain paths come back as the untrimmed base
                // path.
                return base.Path;
            }
        }

        public bool Selected
        {
            get
            {
                return this.selected;
            }

            set
            {
                if (this.selected != value)
                {
                    this.selected = value;
                    OnPropertyChanged("Selected");
                }
            }
        }

        /// <summary>
        /// Returns the folder with a given Entry Id.
        /// </summary>
        private static MAPIFolder GetFolderByEntryId(string entryId)
        {
            // The namespace is released in the finally block after the lookup. The returned folder
            // is left for the caller to release, as Path does.
            var mapi = Utilities.ApplicationObject.GetNamespace("MAPI");

            try
            {
                return GetFolderByEntryId(mapi, entryId);
            }
            finally
            {
                if (Marshal.IsComObject(mapi)) Marshal.ReleaseComObject(mapi);
            }
        }

        private static MAPIFolder GetFolderByEntryId(NameSpace mapi, string entryId)
        {
            if (mapi == null)
            {
                throw new ArgumentNullException("mapi");
            }

            if (entryId == null)
            {
                throw new ArgumentNullException("entryId");
            }

            // ArgumentException and COMException both turn into null, so an id Outlook rejects is
            // treated as a plain path rather than an error.
            try
            {
                return mapi.GetFolderFromID(entryId, Type.Missing);
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (COMException)
            {
                return null;
            }
        }
    }
}
