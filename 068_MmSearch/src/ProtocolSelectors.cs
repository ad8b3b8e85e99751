/*
 * Opens a LocationsDialog that only offers the given protocol names, and returns the locations the
 * user picked. The named helpers fix the protocol set: File only, or a wider set for move and copy
 * destinations. They call SelectLocation for one result or SelectLocations for many. Both of those
 * end in the six-argument overload, which builds the dialog, sets its caption and initial
 * select-all state, and returns the chosen locations on OK or an empty list otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Cyredor.Search;

namespace MmSearch
{
    /// <summary>Provides a collection of useful selection methods.</summary>
    public sealed class ProtocolSelectors
    {
        private ProtocolSelectors()
        {
            // This class is not supposed to be instantiated.
        }

        /// <summary>
        /// A new protocol set is built on every call; the result is null when the dialog is
        /// cancelled.
        /// </summary>
        public static Location SelectFileProtocolLocation(bool allowQeep, Index index, string caption)
        {
            HashSet<string> allowedProtocols = new HashSet<string>
            {
                "File"
            };

            return SelectLocation(allowQeep, index, allowedProtocols, caption);
        }

        public static IEnumerable<Location> SelectFileProtocolLocations(bool allowQeep, Index index, string caption, bool selectAll)
        {
            HashSet<string> allowedProtocols = new HashSet<string>
            {
                "File"
            };

            return SelectLocations(allowQeep, index, allowedProtocols, caption, selectAll);
        }

        /// <summary>
        /// Returns a single move destination; the copy variant below returns many, using the same
        /// protocol set.
        /// </summary>
        public static Location SelectMoveToDestionationProtocolLocation(bool allowQeep, Index index, string caption)
        {
            HashSet<string> allowedProtocols = new HashSet<string>
            {
                "File",
                "Sharepoint",
                "Viewpoint",
                "Procore",
                "Quatator",
                "Json",
                "Synergy"
            };

            return SelectLocation(allowQeep, index, allowedProtocols, caption);
        }

        public static IEnumerable<Location> SelectCopyToDestionationProtocolLocations(bool allowQeep, Index index, string caption, bool selectAll)
        {
            HashSet<string> allowedProtocols = new HashSet<string>
            {
                "File",
                "Sharepoint",
                "Viewpoint",
                "Procore",
                "Quatator",
                "Json",
                "Synergy"
            };

            return SelectLocations(allowQeep, index, allowedProtocols, caption, selectAll);
        }

        public static Location SelectLocation(bool allowQeep, Index index, ISet<string> allowedProtocols, string caption)
        {
            // Passes false for both multiSelect and selectAll so the guard below never throws
            // here; FirstOrDefault turns an empty result into null.
            return SelectLocations(allowQeep, index, allowedProtocols, caption, false, false).FirstOrDefault();
        }

        /// <summary>
        /// Always asks for multiple selection, so selectAll is accepted either way.
        /// </summary>
        public static IEnumerable<Location> SelectLocations(bool allowQeep, Index index, ISet<string> allowedProtocols, string caption, bool selectAll)
        {
            return SelectLocations(allowQeep, index, allowedProtocols, caption, true, selectAll);
        }

        public static IEnumerable<Location> SelectLocations(bool allowQeep, Index index, ISet<string> allowedProtocols, string caption, bool multiSelect, bool selectAll)
        {
            // Cannot select all if single selection is allowed.
            if (!multiSelect && selectAll)
            {
                // Select-all only makes sense with multiple selection, so asking for it with
                // single selection throws.
                throw new ArgumentOutOfRangeException("selectAll", selectAll, "Cannot select all, when using single selection criteria");
            }

            // The using block disposes the dialog whenever control leaves it, including the return
            // on OK.
            using (var dialog = new LocationsDialog(allowQeep, index, allowedProtocols, multiSelect))
            {
                dialog.Text = caption;
                // Whether every listed location starts checked is set before ShowDialog, so the
                // dialog opens in that state.
                dialog.LocationManager.AllSelectedInitially = selectAll;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    return dialog.SelectedIndexedLocations;
                }
            }

            // A cancel or any result other than OK yields a new empty list, not null, so callers
            // can enumerate without a null check.
            return new List<Location>();
        }
    }
}
