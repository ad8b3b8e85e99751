/*
 * Extension methods that fold a location, or an ordered list of locations, into one Int32 hash of
 * their fields.
 */
using MmSearch;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValvaRo.ElectronSearch.Core
{
    internal static class Utils
    {
        public static Int32 GetHashCodeEx(
            this IList<Location> sequence)
        {
            // Computes current × 31 + item hash in list order, starting from 487. An empty list
            // gives 487 and one item with hash h gives 15097 + h.
            return sequence.Aggregate(
                487,
                (current,
                 item) => (current * 31) + item.GetHashCodeEx());
        }

        public static Int32 GetHashCodeEx(
            this Location location)
        {
            unchecked // Overflow is ok, just wrap
            {
                var hash = 17;
                const Int32 Multiplier = 23;

                // Null fields add 0. With all five null, the value before Used is added is
                // 109417831 × 23, which wraps to -1778357183.
                hash = (hash * Multiplier) + (location.Guid?.GetHashCode() ?? 0);
                hash = (hash * Multiplier) + (location.Description?.GetHashCode() ?? 0);
                hash = (hash * Multiplier) + (location.Protocol?.GetHashCode() ?? 0);
                hash = (hash * Multiplier) + (location.Path?.GetHashCode() ?? 0);
                hash = (hash * Multiplier) + (location.Collection?.GetHashCode() ?? 0);
                hash = (hash * Multiplier) + location.Used.GetHashCode();

                return hash;
            }
        }
    }
}
