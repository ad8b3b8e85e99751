namespace Pellenex.ValvaRo.Indexer.Communication {
  using System;

  /// <summary>
  /// Indexer event arguments which include an identifier.
  /// </summary>
  public class IdentifiedEventArgs : EventArgs {
    #region Fields

    /// <summary>
    /// Hold the value of the client identifier.
    /// </summary>
    private readonly int identifier;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initialises a new instance of the <see cref="IdentifiedEventArgs"/> class.
    /// </summary>
    /// <param name="identifier">A client identifier.</param>
    public IdentifiedEventArgs(int identifier) {
      // The identifier is stored as given; no range is checked here, so zero or a negative value
      // passes through unchanged.
      this.identifier = identifier;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets the client identifier.
    /// </summary>
    public int Identifier {
      get {
        // The value never changes after construction, so one instance can be shared between
        // handlers.
        return this.identifier;
      }
    }

    #endregion Properties
  }
}
