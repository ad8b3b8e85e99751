using System;

namespace Pellenex.ValvaRo.Indexer.Communication {
  /// <summary>
  /// Defines the rate at which to reduce the request load on the indexer.
  /// </summary>
  public class ReduceRateEventArgs : EventArgs {
    #region Fields

    /// <summary> 
    /// Holds the rate factor by which to reduce the indexer`s request load.
    /// </summary>
    private readonly double reduceRateFactor;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Initialises a new instance of the <see cref="ReduceRateEventArgs"/> class.
    /// </summary> 
    /// <param name="factor">Factor by which to reduce the indexer rate.</param>
    public ReduceRateEventArgs(double factor) {
      // The factor is stored unchecked; zero, negative and out-of-range values reach the handler
      // unchanged.
      this.reduceRateFactor = factor;
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Gets the rate at which to reduce the request load on the indexer, as a decimal.
    /// </summary>
    public double ReduceRateFactor {
      get {
        // The value is described as a decimal, so a reduction by half is expected as 0.5 rather
        // than 50.
        return this.reduceRateFactor;
      }
    }

    #endregion Properties
  }
}
