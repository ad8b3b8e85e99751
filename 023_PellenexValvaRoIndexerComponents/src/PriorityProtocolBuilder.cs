namespace Pellenex.ValvaRo.Indexer.Components {
  using System;
  using Cyredor.Search;
  using Cyredor.Search.Mm;
  using Common.Registry;
  using Pellenex.ValvaRo.Locations;

  /// <summary>
  /// Index building engine which services a priority work scheduling
  /// agent.
  /// </summary>
  public class PriorityProtocolBuilder: ProtocolBuilder {
    /// <summary>
    /// The location Manager class.
    /// </summary>
    private readonly IndexerFilingLocationManager locationManager;
    
    /// <summary>
    /// The indexer tuning parameters class.
    /// </summary>
    private readonly IndexerTuning tuningParameters;
    
    /// <summary>
    /// Initializes a new instance of the PriorityProtocolBuilder class.
    /// </summary>
    /// <param name="locationManager">The location manager.</param>
    /// <param name="tuningParameters">The tuning parameters.</param>
    /// <exception cref="ArgumentNullException">
    /// <para>Thrown when a supplied object is null.
    /// </para><para>- or -</para>
    /// <para>Thrown when a supplied object is null.</para>
    /// </exception>
    public PriorityProtocolBuilder(IndexerFilingLocationManager
      locationManager, IndexerTuning tuningParameters): base(new
      ScannedLocationComparer(tuningParameters, locationManager),
      tuningParameters.BuilderTuning.QueueLimit) {
      if(locationManager == null) {
        throw new ArgumentNullException("locationManager");
      }
      if(tuningParameters == null) {
        throw new ArgumentNullException("tuningParameters");
      }
      this.locationManager = locationManager;
      this.tuningParameters = tuningParameters;
    }
    
    /// <summary>
    /// Pre-work initialisation.
    /// </summary>
    protected override void OnBeginWork() {
      base.OnBeginWork();
      // MAPI is set up after the base work begins and released before the base work ends, so the
      // calls nest.
      Cyredor.Search.Mm.StartupController.InitialiseMapi();
    }
    
    /// <summary>
    /// Releases the work.
    /// </summary>
    protected override void OnEndWork() {
      // The base end-of-work step must run even if releasing MAPI fails.
      try {
        Cyredor.Search.Mm.StartupController.TerminateMapi();
      } finally {
        base.OnEndWork();
      }
    }
    
    /// <summary>
    /// According to tuning parameters, pauses before building a
    /// scanned item.
    /// </summary>
    /// <param name="item">The scanned item to pause for.</param>
    /// <exception cref="ArgumentNullException">Thrown when a supplied object
    /// is null.</exception>
    protected override void OnBeginWorkItem(ScannedLocation item) {
      if(item == null) {
        throw new ArgumentNullException("item");
      }
      // Central metadata store items skip the pause entirely when that indexing is allowed.
      if(UserSettings.AllowCentralMetadataStoreIndexing
        && item.Protocol.StartsWith("CentralMetadataStore",
        StringComparison.OrdinalIgnoreCase)) {
        base.OnBeginWorkItem(item);
        return;
      }
      IndexerFilingLocation filingLocation = locationManager.
        GetFilingLocation(item.Protocol, item.FolderName);
      // The wait comes from the tuning for this location and item.
      TimeSpan wait = tuningParameters.BuilderTuning.ObtainItemWaitInterval(
        filingLocation, item);
      if(!string.IsNullOrEmpty(item.Protocol) && item.Protocol.StartsWith("Pw",
        StringComparison.OrdinalIgnoreCase)) {
        TimeSpan projWaitTime = TimeSpan.FromMilliseconds(
          UserSettings.ProjectwiseBuildPauseTime);

        // Adds a minimum wait time to allow Pw file downloads to not 
        // interfere with Pw user access. 
        if(wait.CompareTo(projWaitTime) < 0) {
          wait = projWaitTime;
        }
      }
      Pause(wait);
      // The pause is recorded on the location after it has been taken; a null filing location
      // would throw here.
      filingLocation.AddBuildItemPauseTime(wait);
      base.OnBeginWorkItem(item);
    }
  }
}
