using Common.Registry;
using System;
using System.Windows;
using ValvaRo.SharePointLocationsBrowser;

namespace ValvaRo.LocationsStatus.Utilities
{
    /// <summary>
    /// This class represents a SharePoint Folder Protocol.
    /// </summary>
    public class SharePointFolderProtocol: FolderProtocol
    {
        private bool isOneDrive;
        private string shortenedPath = string.Empty;
        /// <summary>
        /// Initializes a new instance of the SharePointFolderProtocol class, with the folder param specified.
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="oneDrive"></param>
        public SharePointFolderProtocol(string folder,bool oneDrive=false)
            :base(folder)
        {
            this.isOneDrive = oneDrive;
            // SharePoint and OneDrive locations carry no entry id, so it is cleared here whatever
            // the base constructor set.
            base.EntryId = string.Empty;
        }

        /// <summary>
        /// Gets or sets the descriptions for the location.
        /// </summary>
        public override string[] Descriptions
        {
            get
            {
                // Descriptions are derived lazily only when none were set; an explicit value
                // always wins over the shortened path.
                if (base.Descriptions == null || base.Descriptions.Length < 1)
                {
                    if (!string.IsNullOrEmpty(this.shortenedPath))
                    {
                        // Splits on '/' and drops empty segments, so "/sites/Team/Docs/" gives
                        // three descriptions: sites, Team, Docs.
                        base.Descriptions = this.shortenedPath.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    }
                }
                return base.Descriptions;
            }
            set
            {
                base.Descriptions = value;
            }
        }

        /// <summary>
        /// Returns the availability status of the location.
        /// </summary>
        public override LocationStatus IsAvailable
        {
            // Availability is never probed for these locations; callers always get NoStatus.
            get { return LocationStatus.NoStatus; }
        }

        /// <summary>
        /// Validates the path as a string whether its empty or not.
        /// </summary>
        private Boolean IsValidPath
        {
            get
            {
                return !(String.IsNullOrEmpty(Folder));
            }
        }

        /// <summary>
        /// Tests a location for saving from being executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public override Boolean CanExecute(Object parameter)
        {
            return base.CanExecute(parameter);
        }

        /// <summary>
        /// Opens a folder picker and returns base object.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public override Boolean BrowseFolder(Object parameter)
        {
            var owner = parameter as Window;
            String selectedPath = base.Folder;

            if (UserSettings.EnableSharePointBrowser)
            {
                if (this.isOneDrive)
                {
                    // The picker result replaces the folder outright, so cancelling leaves Folder
                    // empty or null rather than the previous path.
                    base.Folder = Manager.OneDriveFolderPicker(owner);

                }
                else
                {
                    base.Folder = Manager.SharePointFolderPicker(owner);
                }
                if (!string.IsNullOrEmpty(base.Folder))
                {
                    // The "SharePoint:" prefix is added only for the non-JSON format, and only
                    // once, so re-browsing never doubles it.
                    if (!UserSettings.AddJsonFormatLocations)
                    {
                        if (!base.Folder.StartsWith("SharePoint:", StringComparison.OrdinalIgnoreCase))
                        {
                            base.Folder = "SharePoint:" + base.Folder;
                        }
                    }
                }
                // Captured after every picker call, even when nothing was chosen, so Descriptions
                // follows the latest selection.
                this.shortenedPath = Manager.ShortenedSelectedPath;
            }
            else
            {
                // With the SharePoint browser disabled, a plain directory chooser is used and no
                // prefix is applied.
                base.Folder = DirectoryLocator.BrowseToAdd(string.Empty, owner);
            }
            return base.BrowseFolder(null);
        }
    }
}
