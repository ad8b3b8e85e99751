/*
 * Builder stage derived from ProtocolBuilder. Its constructor passes the base class a
 * ScannedLocationComparer made from the tuning and the location manager, along with the builder
 * queue limit from the tuning. It then rejects null arguments and keeps both. The thread name is a
 * fixed string.
 */
using System;

using Pellenex.ValvaRo.Locations;

using Cyredor.Search;

namespace Pellenex.ValvaRo.Indexer.Components
{
  public class CMSBuilder: ProtocolBuilder
  {
    public CMSBuilder(IndexerFilingLocationManager locationManager, IndexerTuning tuningParameters)
    : base(new ScannedLocationComparer(tuningParameters, locationManager),
           tuningParameters.BuilderTuning.QueueLimit)
    {
      if (locationManager == null)
        throw new ArgumentNullException("locationManager");
      if (tuningParameters == null)
        throw new ArgumentNullException("tuningParameters");

      this.locationManager = locationManager;
      this.tuningParameters = tuningParameters;
    }

    protected override string ThreadName
    {
      get { return "CMSBuilderThread"; }
    }

    #region Private Variables

    private readonly IndexerFilingLocationManager locationManager;
    private readonly IndexerTuning tuningParameters;

    #endregion
  }
}
