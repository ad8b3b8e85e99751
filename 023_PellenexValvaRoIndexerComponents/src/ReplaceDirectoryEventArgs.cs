using System;

namespace Pellenex.ValvaRo.Indexer.Components
{
    /// <summary>
    /// Contains event data associated with replacing a directory.
    /// </summary>
    public class ReplaceDirectoryEventArgs : EventArgs
    {
        #region Fields

        /// <summary>
        /// Contains the source directory.
        /// </summary>
        private readonly string source;

        /// <summary>
        /// Contains the replacement directory.
        /// </summary>
        private readonly string destination;

        #endregion

        /// <summary>
        /// Initializes a new instance of the ReplaceDirectoryEventArgs class.
        /// </summary>
        public ReplaceDirectoryEventArgs(string source, string destination)
        {
            this.source = source;
            this.destination = destination;
        }
        #region Properties

        /// <summary>
        /// Gets the source directory.
        /// </summary>
        public string Source
        {
            get
            {
                return this.source;
            }
        }

        /// <summary>
        /// Gets the destination directory.
        /// </summary>
        public string Destination
        {
            get
            {
                return this.destination;
            }
        }

        #endregion
    }
}
