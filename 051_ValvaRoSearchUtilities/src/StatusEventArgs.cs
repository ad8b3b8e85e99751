using System;

namespace ValvaRo.Search.Utilities {

  /// <summary>
  /// Encapsulates status text.
  /// </summary>
  class StatusEventArgs : EventArgs {

    #region Constructors

    /// <summary>
    /// Initializes an instance of <see cref="Utilities.StatusEventArgs" />.
    /// </summary>
    internal StatusEventArgs(string statusText) {
      // Set once at construction. The setter is private, so listeners cannot change the status
      // text.
      Text = statusText;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the text.
    /// </summary>
    public string Text { get; private set; }

    #endregion
  }
}
