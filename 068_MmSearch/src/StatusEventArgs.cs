using System;

namespace MmSearch
{
    /// <summary>
    /// Status event arguments.
    /// </summary>
    internal class StatusEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StatusEventArgs"/> class.
        /// </summary>
        /// <param name="statusText">The text to display.</param>
        internal StatusEventArgs(string statusText)
        {
            // Text is fixed at construction, and the private setter stops subscribers from
            // changing it while the event is passed along.
            this.Text = statusText;
        }

        /// <summary>
        /// Gets the text to display.
        /// </summary>
        public string Text
        {
            get;
            private set;
        }
    }
}
