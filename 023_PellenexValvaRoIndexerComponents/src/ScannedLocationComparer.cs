using System;
using System.Collections.Generic;
using Cyredor.Search;
using Pellenex.ValvaRo.Locations;
using ValvaRo.Search;

namespace Pellenex.ValvaRo.Indexer.Components
{
    /// <summary>
    /// Compares locations based upon various criteria.
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    public class ScannedLocationComparer : IComparer<ScannedLocation>
    {
        #region Fields

        /// <summary>
        /// Contains the indexer filing locations.
        /// </summary>
        private readonly IndexerFilingLocationManager locationManager;

        /// <summary>
        /// Contains the indexer tuning parameters.
        /// </summary>
        private readonly IndexerTuning tuning;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ScannedLocationComparer class.
        /// </summary>
        /// <param name="tuning">The indexer tuning parameters.</param>
        /// <param name="locationManager">The indexer filing locations.</param>
        public ScannedLocationComparer(IndexerTuning tuning, IndexerFilingLocationManager locationManager)
        {
            if (tuning == null)
            {
                throw new ArgumentNullException("tuning");
            }

            if (null == locationManager)
            {
                throw new ArgumentNullException("locationManager");
            }

            this.tuning = tuning;
            this.locationManager = locationManager;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Compares two objects and returns a value indicating whether one is less than, equal to,
        /// or greater than the other.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns>
        /// <para>Less than zero indicates <paramref name="x"/> is less than <paramref name="y"/>.</para>
        /// <para>Zero indicates <paramref name="x"/> is equal to <paramref name="y"/>.</para>
        /// <para>Greater than zero indicates <paramref name="x"/> is greater than <paramref name="y"/>.</para>
        /// </returns>
        public virtual int Compare(ScannedLocation x, ScannedLocation y)
        {
            // Null sorts before any location; two nulls also return -1, not 0.
            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            if (x == y)
            {
                return 0;
            }

            string xProtocol = x.Protocol;
            string xFolderName = x.FolderName;

            string yProtocol = y.Protocol;
            string yFolderName = y.FolderName;

            // Protocols are compared by reference, so equal protocol strings that are different
            // instances fall through to the filing location lookup.
            if (string.Compare(xFolderName, yFolderName, StringComparison.OrdinalIgnoreCase) == 0 &&
                ReferenceEquals(xProtocol, yProtocol))
            {
                return x.CompareTo(y);
            }

            IndexerFilingLocation xLocation = this.locationManager.GetFilingLocation(xProtocol, xFolderName);
            IndexerFilingLocation yLocation = this.locationManager.GetFilingLocation(yProtocol, yFolderName);

            // Two scanned items from the same filing location keep their own ordering.
            if (xLocation == yLocation)
            {
                return x.CompareTo(y);
            }

            double yInterest = yLocation.Interest;
            double xInterest = xLocation.Interest;

            // Interest decides the order only when the values differ by at least the threshold.
            // With the default 0.2, interests 0.5 and 0.6 fall back to the items' own ordering,
            // while 0.5 and 0.8 are ordered by interest. This makes the comparison non-transitive
            // near the threshold.
            if (Math.Abs(xInterest - yInterest) >= this.tuning.ScannerTuning.InterestEquivalencyDifference)
            {
                return xInterest.CompareTo(yInterest);
            }

            return x.CompareTo(y);
        }

        #endregion
    }
}
