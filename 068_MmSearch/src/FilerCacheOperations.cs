namespace MmSearch
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;

    using Pellenex.ValvaRo.Locations;
    using MmSearch.Properties;

    using ValvaRo.Protocols;
    using Pellenex.UserInterface;

    #endregion Using Directives

    /// <summary>
    /// Provides access to filer cache lookups for locations.
    /// </summary>
    public class FilerCacheOperations<T> where T : FilingLocation
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor and never null afterwards, so the open methods can use it
        /// without checking.
        /// </summary>
        private readonly FilerCacheLookup<T> lookup;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="FilerCacheOperations"/> class with the specified location lookup.
        /// </summary>
        /// <param name="lookup">A filing location lookup that will provide locations.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="lookup"/> parameter is a <b>null</b> reference.</exception>l
        public FilerCacheOperations(FilerCacheLookup<T> lookup)
        {
            if (lookup == null)
            {
                throw new ArgumentNullException("lookup");
            }

            this.lookup = lookup;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Opens the provided item location. If the location fails to open, the cached locationt will be opened if one is available.
        /// </summary>
        /// <param name="location">The item location to open.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="location"/> parameter is a <b>null</b> reference.</exception>l
        /// <exception cref="ArgumentOutOfRangeException">The <paramref name="location"/> location is not an item location (<see cref="ValvaRo.Search.PathInformation.IsItem"/> is false).</exception>l
        public void OpenLocation(ValvaRo.Search.Location location)
        {
            if (location == null)
            {
                throw new ArgumentNullException("location");
            }

            // Falls back to the cache only when the protocol handler reports failure. If the
            // handler returns true, the cache is never consulted.
            if (!ProtocolHandlers.OpenItem(location))
            {
                OpenCachedLocation(location);
            }
        }

        /// <summary>
        /// Opens the provided item using the cache only.
        /// </summary>
        /// <param name="location">The item location to open.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="location"/> parameter is a <b>null</b> reference.</exception>l
        /// <exception cref="ArgumentOutOfRangeException">The <paramref name="location"/> location is not an item location (<see cref="ValvaRo.Search.PathInformation.IsItem"/> is false).</exception>l
        public void OpenCachedLocation(ValvaRo.Search.Location location)
        {
            OpenCachedLocation(location, false);
        }

        /// <summary>
        /// Opens the provided item using the cache only.
        /// </summary>
        /// <param name="location">The item location to open.</param>
        /// <param name="suppressDialog">True to suppress notification dialogs on the re-opening of the cached item if original if open or not found.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="location"/> parameter is a <b>null</b> reference.</exception>
        /// <exception cref="ArgumentOutOfRangeException">The <paramref name="location"/> location is not an item location (<see cref="ValvaRo.Search.PathInformation.IsItem"/> is false).</exception>l
        public void OpenCachedLocation(ValvaRo.Search.Location location, bool suppressDialog)
        {
            if (location == null)
            {
                throw new ArgumentNullException("location");
            }

            string cachePath;
            // The lookup already checks its own file list, but File.Exists also catches a cached
            // file removed since the last Reload. If the path is not found, nothing opens and no
            // message is shown.
            if (lookup.TryGetCachedPath(location, out cachePath)
                && File.Exists(cachePath))
            {
                // A cached copy is a plain file, so it is wrapped as a path with the platform
                // separator and opened through the "File" protocol action rather than the item's
                // own protocol.
                var fileLocation = new ValvaRo.Search.PathInformation(cachePath, new String(Path.DirectorySeparatorChar, 1));

                // Batch opening passes true so that several items do not each raise a confirmation
                // dialog.
                if (suppressDialog)
                {
                    ProtocolHandlers.ProtocolActions["File"].OpenItem(fileLocation);
                    return;
                }

                // These are the original location and the cache path, in that order, for the
                // dialog's content text.
                var strings = new List<string>
                {
                    location.ToString(),
                    cachePath,
                };

                // The cached copy opens only when the user answers Yes. Any other result leaves
                // the item unopened.
                if (TaskDialog.Show(null,
                                    Resources.OpenFromCacheTitle,
                                    Resources.OpenFromCacheInstruction,
                                    Resources.OpenFromCacheContent,
                                    strings,
                                    TaskDialogButton.YesNo,
                                    TaskDialogIcon.Question) == DialogResult.Yes)
                {
                    ProtocolHandlers.ProtocolActions["File"].OpenItem(fileLocation);
                }
            }
        }

        /// <summary>
        /// Opens a sequence of locations. If the location fails to open, the cached locationt will be opened if one is available.
        /// </summary>
        /// <param name="locations">An enumeration of locations to open.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="locations"/> parameter is a <b>null</b> reference.</exception>l
        public void OpenLocations(IEnumerable<ValvaRo.Search.Location> locations)
        {
            if (locations == null)
            {
                throw new ArgumentNullException("locations");
            }

            // Items open one at a time in enumeration order. An exception from any item stops the
            // remaining items from opening.
            foreach (ValvaRo.Search.Location location in locations)
            {
                OpenLocation(location);
            }
        }

        /// <summary>
        /// Opens a sequence of cached locations.
        /// </summary>
        /// <param name="locations">An enumeration of locations to open.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="locations"/> parameter is a <b>null</b> reference.</exception>l
        public void OpenCachedLocations(IEnumerable<ValvaRo.Search.Location> locations)
        {
            if (locations == null)
            {
                throw new ArgumentNullException("locations");
            }

            // Opens each item straight from the cache without asking, and never tries the original
            // location first.
            foreach (ValvaRo.Search.Location location in locations)
            {
                OpenCachedLocation(location, suppressDialog: true);
            }
        }

        #endregion Methods
    }
}
