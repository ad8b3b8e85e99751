namespace Pellenex.ValvaRo.Indexer.Communication {
  /// <summary>
  /// Provides the identifier for the client registered.
  /// </summary>
  public class SubscriptionEventArgs : IdentifiedEventArgs {
    #region Fields

    /// <summary>
    /// Holds the type of client.
    /// </summary>
    private ClientType type;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initialises a new instance of the <see cref="SubscriptionEventArgs"/> class.
    /// </summary>
    /// <param name="identifier">Client identifier.</param>
    /// <param name="type">Client type.</param>
    public SubscriptionEventArgs(int identifier, ClientType type)
      : base(identifier) {
      // The type is stored as given; a value outside the named members is not rejected.
      this.type = type;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets the client type.
    /// </summary>
    public ClientType Type {
      get {
        // This field is never reassigned after construction, though it is not marked readonly.
        return this.type;
      }
    }

    #endregion Properties
  }
}
