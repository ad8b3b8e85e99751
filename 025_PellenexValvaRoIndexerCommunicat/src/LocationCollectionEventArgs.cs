namespace Pellenex.ValvaRo.Indexer.Communication {
  using System;
  using System.Collections.Generic;

  using global::ValvaRo.Search;

  /// <summary>
  /// Defines a collection of locations.
  /// </summary>
  public class LocationCollectionEventArgs : IdentifiedEventArgs {
    #region Fields

    /// <summary>
    /// Holds the collection of locations.
    /// </summary>
    private readonly IEnumerable<Location> locations;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initialises a new instance of the <see cref="LocationCollectionEventArgs"/> class.
    /// </summary>
    /// <param name="identifier">Client identifier</param>
    /// <param name="locations">Collection of locations.</param>
    public LocationCollectionEventArgs(int identifier, IEnumerable<Location> locations)
      : base(identifier) {
      // Only null is refused; an empty sequence is accepted and reaches handlers as a request with
      // no locations.
      if (locations == null) {
        throw new ArgumentNullException("locations");
      }

      // The sequence is kept by reference and not enumerated here, so a lazy source is evaluated
      // each time a handler walks Locations.
      this.locations = locations;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets the collection of locations.
    /// </summary>
    public IEnumerable<Location> Locations {
      get {
        return this.locations;
      }
    }
    #endregion Properties
  }
}
