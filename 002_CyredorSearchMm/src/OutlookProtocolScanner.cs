using System;
using System.Runtime.InteropServices;
using Cyredor.Mapi;
using Pellenex.Diagnostics;

namespace Cyredor.Search.Mm
{
    /// <summary>
    ///   Encapsulates the behaviours associated with MAPI enumeration.
    /// </summary>
    public sealed partial class OutlookProtocolScanner : AbstractScanner
    {
        private CMapiSession m_mapiSession;

        /// <summary>
        ///   Conveys whether or not the queries have yet been constructed.
        /// </summary>
        private static bool m_QueriesConstructed = false;
        /// <summary>
        ///   Initialises a new <c>OutlookProtocolScanner</c> instance.
        /// </summary>
        /// <param name="folderSeparator"> The string that separates folder names in location strings. </param>
        /// <remarks>
        ///   Calling this constructor has the side effect of constructing a static set of queries.  For this reason
        ///   it is only appropriate to have a single instance of <c>OutlookProtocolScanner</c> in an application.
        /// </remarks>
        public OutlookProtocolScanner(string folderSeparator) : base("Outlook", folderSeparator)
        {
            m_mapiSession = null;
            // The static flag is not locked, so two scanners built at once on different threads
            // may both build the column set.
            if (!m_QueriesConstructed)
            {
                buildContentsTableQueryColumns();
                m_QueriesConstructed = true;
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        ///   Initialises a scanner so that it can be used to scan for items.
        /// </summary>
        /// <remarks> 
        ///   Since MAPI can function in two modes (single threaded and multi-threaded) we cannot automatically
        ///   initialise it when the tool starts, so this method must be used to ensure that MAPI is initialised
        ///   before any scanning activities are attempted.  
        /// </remarks>
        public sealed override void Initialise()
        {
            base.Initialise();

            // MAPI must be initialised before the session is created below.
            StartupController.InitialiseMapi();

            // The session of the default profile, as logon with MAPI_USE_DEFAULT gives.
            m_mapiSession = new CMapiSession();
            GC.KeepAlive(this);
        }

        /// <summary>
        ///   Splits the specified location into its constituent parts and returns them as a string array.
        /// </summary>
        /// <param name="location"> A valid location string. </param>
        /// <returns> The constituent parts of the location string. </returns>
        private string[] SplitLocation(string location)
        {
            string[] returnValue = SplitLocation(location, FolderSeparator);
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>
        ///   Splits the specified location into its constituent parts and returns them as a string array.
        /// </summary>
        /// <param name="location"> A valid location string. </param>
        /// <param name="folderSeparator"> The string that should be used to separate folder names in location strings. </param>
        /// <returns> The constituent parts of the location string. </returns>
        public static string[] SplitLocation(string location, string folderSeparator)
        {
            // Empty segments are dropped, so "\\a\\b" with separator "\" gives {"a","b"}.
            return location.Split(new string[] { folderSeparator }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        ///   Joins an array of strings that describe a location to create a location string.
        /// </summary>
        /// <param name="location"> An array of strings that describe a location. </param>
        /// <returns> A string that represents the location. </returns>
        private string JoinLocation(string[] location)
        {
            string returnValue = JoinLocation(location, FolderSeparator);
            GC.KeepAlive(this);
            return returnValue;
        }

        /// <summary>
        ///   Joins an array of strings that describe a location, by using a specified folder separator, to create a location string.
        /// </summary>
        /// <param name="location"> An array of strings that describe a location. </param>
        /// <param name="folderSeparator"> The string that should be used to separate folder names in location strings. </param>
        /// <returns> A string that represents the location. </returns>
        public static string JoinLocation(string[] location, string folderSeparator)
        {
            // Always prefixes "\\", so JoinLocation({"a","b"}, "\") gives "\\a\b"; splitting that
            // again gives back {"a","b"}.
            return @"\\" + String.Join(folderSeparator, location);
        }
    }
}
