using Common.Registry;
using ValvaRo.SynergyLocationsBrowser;
using System;
using System.Windows;

namespace ValvaRo.LocationsStatus.Utilities
{
    /// <summary>
    /// This class represents a Synergy Folder Protocol.
    /// </summary>
    public class SynergyFolderProtocol : FolderProtocol
    {
        /// <summary>
        /// Initializes a new instance of the SynergyFolderProtocol class, with the folder param specified.
        /// </summary>
        /// <param name="folder"></param>
        public SynergyFolderProtocol(string folder)
            : base(folder)
        {
            // Synergy locations carry no entry id, so it is cleared regardless of the base
            // constructor.
            base.EntryId = string.Empty;
        }

        /// <summary>
        /// Gets or sets the descriptions for the location.
        /// </summary>
        public override string[] Descriptions
        {
            get
            {
                if (base.Descriptions == null || base.Descriptions.Length < 1)
                {
                    if (!string.IsNullOrEmpty(this.Folder))
                    {
                        // The separator set is the characters '"' and '\', so both quotes and
                        // backslashes split the path and empty pieces are dropped.
                        base.Descriptions = this.Folder.Split("\"\\\"".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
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
        /// Opens a location browser and returns base object.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public override Boolean BrowseFolder(Object parameter)
        {
            var owner = parameter as Window;
            String selectedPath = base.Folder;

            if (UserSettings.EnableSynergyLocations)
            {
                // The browser result replaces the folder outright, so cancelling leaves Folder
                // empty or null.
                base.Folder = Manager.Show(owner);
                if (!string.IsNullOrEmpty(this.Folder))
                {
                    // The "Synergy:" prefix is added once, case-insensitively checked, so an
                    // already prefixed path is kept unchanged.
                    if (!this.Folder.StartsWith("Synergy:", StringComparison.OrdinalIgnoreCase))
                    {
                        this.Folder = "Synergy:" + this.Folder;
                    }
                }
            }
            else
            {
                // With Synergy locations disabled, a plain directory chooser is used and no prefix
                // is applied.
                base.Folder = DirectoryLocator.BrowseToAdd(string.Empty,owner);
            }
            return base.BrowseFolder(null);
        }
    }
}
