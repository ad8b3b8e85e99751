/*
 * Scanner stage derived from ProtocolScanner. Its constructor rejects a null location manager or
 * tuning and stores both. The only other member it overrides is the thread name, which comes from
 * a private constant.
 */
using System;

using Pellenex.ValvaRo.Locations;

using Cyredor.Search;

namespace Pellenex.ValvaRo.Indexer.Components
{
  public class CMSScanner : ProtocolScanner
  {
    public CMSScanner(IndexerFilingLocationManager locationManager, IndexerTuning tuning)
    {
      if (locationManager == null)
        throw new ArgumentNullException("locationManager");
      if (tuning == null)
        throw new ArgumentNullException("tuning");

      this.locationManager = locationManager;
      this.tuning = tuning;
    }

    protected override string ThreadName
    {
      get { return ThreadNameConstant; }
    }

    private readonly IndexerFilingLocationManager locationManager;
    private readonly IndexerTuning tuning;

    private const string ThreadNameConstant = "CMSScannerThread";
  }
}
