using System.Collections.Generic;
using ValvaRo.Search;
using System;

namespace Pellenex.ValvaRo.Indexer.Communication {
  /// <summary>
  /// Defines the documents which are to be redirected, to the destination folder
  /// </summary>
  public class DocumentsRedirectedEventArgs : LocationCollectionEventArgs {
    #region Fields

    /// <summary>
    /// Holds the destination folder.
    /// </summary>
    private readonly Location destination;

    #endregion Fields

    #region Constructors

    /// <summary> 
    /// Initialises a new instance of the <see cref="DocumentsRedirectedEventArgs"/> class.
    /// </summary>
    /// <param name="identifier">Client identifier</param>
    /// <param name="documents">Document identifiers which need to be redirected.</param>
    /// <param name="destination">Destination folder.</param>
    public DocumentsRedirectedEventArgs(int identifier, IEnumerable<Location> documents, Location destination)
      : base(identifier, documents) {
      // The base constructor runs first, so a null documents argument is reported before a null
      // destination.
      if (destination == null) {
        throw new ArgumentNullException("destination");
      }

      // Held alongside the inherited locations; each entry in Locations is moved or copied to this
      // one folder.
      this.destination = destination;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets the destination folder.
    /// </summary>
    public Location Destination {
      get {
        return this.destination;
      }
    }

    #endregion Properties
  }
}
