using System;
using Microsoft.Win32;

namespace Pellenex.UserInterface
{
    /// <summary>
    /// Represents the event data for applying and saving window state.
    /// </summary>
    public class WindowStateEventArgs : EventArgs
    {
        #region Member Fields

        /// <summary>
        /// Whatever is passed in is kept as is, null included.
        /// </summary>
        private RegistryKey key;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowStateEventArgs"/> class.
        /// </summary>
        /// <param name="key">The <see cref="RegistryKey"/> where
        /// applications should read or write window location information.</param>
        public WindowStateEventArgs(RegistryKey key)
        {
            // Only the reference is stored. This class never opens, checks or closes the key, so
            // its creator keeps responsibility for its lifetime.
            this.key = key;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the <see cref="RegistryKey"/> where
        /// applications should read or write window location information.
        /// </summary>
        /// <value>The <see cref="RegistryKey"/> where
        /// applications should read or write window location information.</value>
        public RegistryKey Key
        {
            get { return key; }
        }

        #endregion
    }
}
