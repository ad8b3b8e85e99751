/*
 * Wraps the existence checks inherited from the base protocol handlers. When a path is missing it
 * shows a message box, then returns false, so callers get a plain bool after the user has been
 * told.
 */
using System.IO;

using ValvaRo.Protocols;
using ValvaRo.Search;

using MmSearch.Properties;

using Pellenex.UserInterface;

namespace MmSearch
{
    /// <summary>Provides common procotol handlers to the current project.</summary>
    internal sealed class ProtocolHandlers : ValvaRo.Protocols.ProtocolHandlers
    {
        private ProtocolHandlers()
        {
            // This class is not intended to be instantiated.
        }

        public static bool DoesItemExist(ValvaRo.Search.Location item)
        {
            if (!ItemExists(item))
            {
                // The message is the path in double quotes followed directly by the
                // PathUnavailable resource text.
                string message = "\"" + item.Path + "\"" + Resources.PathUnavailable;
                CustomMessageBox.Show(Resources.SearchCaption, message, Resources.FileUnavailableInformation);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works like DoesItemExist but uses the folder check and the directory-unavailable
        /// information text.
        /// </summary>
        public static bool DoesFolderExist(ValvaRo.Search.Location folder)
        {
            if (!FolderExists(folder))
            {
                string message = "\"" + folder.Path + "\"" + Resources.PathUnavailable;
                CustomMessageBox.Show(Resources.SearchCaption, message, Resources.DirectoryUnavailableInformation);
                return false;
            }

            return true;
        }
    }
}
