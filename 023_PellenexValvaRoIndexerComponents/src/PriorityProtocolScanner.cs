namespace Pellenex.ValvaRo.Indexer.Components {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Globalization;
  using System.Linq;
  using System.ServiceProcess;
  using Cyredor.Search;
  using global::ValvaRo.Search;
  using Pellenex.Diagnostics;
  using Pellenex.ValvaRo.Locations;

  /// <summary>
  /// Priority scanner.
  /// </summary>
  public class PriorityProtocolScanner: ProtocolScanner {
    /// <summary>
    /// The number of cycles run so far, used to step the activity
    /// threshold.
    /// </summary>
    private static int cycle;
    
    /// <summary>
    /// Describes how the performance threshold in DESs steps up.
    /// </summary>
    private readonly int resolution;
    
    /// <summary>
    /// The amount of threshold the rate rises at each cycle.
    /// </summary>
    private readonly double proportion;
    
    /// <summary>
    /// The performance threshold in DESs.
    /// </summary>
    private readonly double limit;
    
    /// <summary>
    /// The location manager.
    /// </summary>
    private readonly IndexerFilingLocationManager locationManager;
    
    /// <summary>
    /// The tuning.
    /// </summary>
    private readonly IndexerTuning tuning;
    
    /// <summary>
    /// The folder pause duration.
    /// </summary>
    private TimeSpan folderPause;
    
    /// <summary>
    /// The location pause duration.
    /// </summary>
    private TimeSpan locationPause;
    
    /// <summary>
    /// The threshold below which locations are vetoed..
    /// </summary>
    private double threshold;
    
    /// <summary>
    /// Initializes a new instance of the PriorityProtocolScanner class.
    /// </summary>
    /// <param name="locationManager">The location manager.</param>
    /// <param name="tuning">The tuning.</param>
    /// <exception cref="ArgumentNullException">
    /// <para>Thrown when a supplied object is null.
    /// </para>
    /// <para>Or. </para>
    /// <para>Thrown when a supplied object is null.</para>
    /// </exception>
    public PriorityProtocolScanner(IndexerFilingLocationManager
      locationManager, IndexerTuning tuning) {
      if(locationManager == null) {
        throw new ArgumentNullException("locationManager");
      }
      if(tuning == null) {
        throw new ArgumentNullException("tuning");
      }
      this.locationManager = locationManager;
      this.tuning = tuning;
      resolution = tuning.ScannerTuning.ActivityResolution;
      // Proportion is one step of the threshold, for example a resolution of 4 gives 0.25; a
      // resolution of zero makes this infinity rather than throwing.
      proportion = 1.0 / resolution;
      // Limit is the highest threshold used, one step below 1.0, for example 0.75 when the
      // resolution is 4.
      limit = 1.0 - proportion;
    }
    
    /// <summary>
    /// Pre work step.
    /// </summary>
    protected override void OnBeginWork() {
      // The threshold must be set before the base work begins, because AllowScanning reads it
      // while locations are vetoed.
      CalculateActivityThreshold();
      base.OnBeginWork();
    }
    
    /// <summary>
    /// Locations have been loaded and should be processed in turn.
    /// </summary>
    protected override void OnBeginScanningLocations() {
      base.OnBeginScanningLocations();
      // This runs after the base call so that ActiveLocations already holds the locations loaded
      // for this pass.
      IndexerFilingLocationManager.RunLocationHoldFinishAdjustments(
        ActiveLocations);
    }
    
    /// <summary>
    /// Performs post location scanning work.
    /// </summary>
    protected override void OnEndScanningLocations() {
      // This acts on every known location, not only the active ones, and runs before the base call
      // ends the scan.
      IndexerFilingLocationManager.RunLocationSubordinateFinishAdjustments(
        locationManager.AllLocations);
      base.OnEndScanningLocations();
    }
    
    /// <summary>
    /// Perform any administrative tasks after a location has been scanned.
    /// </summary>
    /// <param name="location">The location.</param>
    /// <exception cref="ArgumentNullException">
    /// <para>Thrown when a supplied object is null.
    /// </para>
    /// <para>Or. </para>
    /// <para>Thrown when a supplied object is null.</para>
    /// </exception>
    protected override void OnEndScanningLocation(Location location) {
      if(location == null) {
        throw new ArgumentNullException("location");
      }
      try {
        // No watcher is added once the scanner has been asked to finish, but the base step and the
        // throttle below still run.
        if(!Finish) {
          AddPossibleLocationWatcher(location);
        }
      } finally {
        base.OnEndScanningLocation(location);
        // The cast throws if the location is not a FilingLocation; being in the finally block,
        // that would replace any earlier exception.
        ThrottleLocation((FilingLocation)location);
      }
    }
    
    /// <summary>
    /// Ends vetoing locations.
    /// </summary>
    protected override void OnEndVetoingLocations() {
      base.OnEndVetoingLocations();
      OnAnnounce(new Report(this, "Calculating location and folder pause" +
        " timings"));
      // The pause timings depend on the number of active locations, so they are worked out only
      // after vetoing has settled that set.
      CalculatePauseTimings();
      OnAnnounce(new Report(this, "Finding subordinate active filing" +
        " locations"));
      IndexerFilingLocationManager.RunLocationSubordinateStartAdjustments(
        locationManager.AllLocations, ActiveLocations);
      // Service checks come last so that they see the final ActiveLocations, including the
      // subordinate adjustments made just above.
      VerifyServiceDependencies();
    }
    
    /// <summary>
    /// Verifies the service dependencies.
    /// </summary>
    protected virtual void VerifyServiceDependencies() {
      OnAnnounce(new Report(this, "Checking service dependencies"));
      try {
        // This counts the active locations with Qeep set; the cast throws if an active location is
        // not a FilingLocation.
        int count = ActiveLocations.Select(location => new {location,
          filingLocation = (FilingLocation)location}).Where(e => e.
          filingLocation.Qeep).Select(e => e.filingLocation).Count();
        // The WebClient service is started only when at least one such location needs it.
        if(count > 0) {
          try {
            StartService("WebClient");
          } catch(Win32Exception exception) {
            OnAnnounce(new Report(ReportLevelType.Error, this,
              "Cannot start service, system error", exception.
              ToString()));
          } catch(InvalidOperationException exception) {
            OnAnnounce(new Report(ReportLevelType.Error, this,
              "Cannot start service, not found", exception.
              ToString()));
          } catch(System.ServiceProcess.TimeoutException exception) {
            OnAnnounce(new Report(ReportLevelType.Error, this,
              "Cannot start service, timed out", exception.
              ToString()));
          }
        }
      } finally {
        OnAnnounce(new Report(this, "Finished checking service dependencies"));
      }
    }
    
    /// <summary>
    /// Performs work after each directory scan.
    /// </summary>
    /// <param name="folder">Folder that was scanned.</param>
    protected override void OnFolderScan(Location folder) {
      IndexerFilingLocation location = folder as IndexerFilingLocation;
      if(location != null) {
        // A subordinate location is only reported; it skips both the base folder handling and the
        // folder pause.
        if(location.Subordinate == true) {
          OnAnnounce(new Report(this, "Subordinate location detected",
            location.Description));
          return;
        }
      }
      base.OnFolderScan(folder);
      ThrottleFolder(folder);
    }
    
    /// <summary>
    /// Presents a wrapped ordered lazy enumerator for locations. The
    /// order is how locations should be polled in the folder monitor
    /// delegate.
    /// </summary>
    /// <returns>Returns the locations.</returns>
    protected override IEnumerable<Location> OrderLocations() {
      // The query is copied into a list so that the order is fixed when this method is called. The
      // most recently used locations come first, and a location never used sorts last because it
      // falls back to DateTime.MinValue.
      return new List<Location>(from location in Locations
        select (IndexerFilingLocation)location into location
        orderby location.LastUsedTime ?? DateTime.MinValue
        descending select location);
    }
    
    /// <summary>
    /// Determines whether a folder should be scanned or not.
    /// </summary>
    /// <param name="location">The folder and protocol to scan.</param>
    /// <returns>Returns true if the folder should be scanned.</returns>
    /// <exception cref="ArgumentNullException">Thrown when a supplied object
    /// is null.</exception>
    protected override bool AllowScanning(Location location) {
      if(location == null) {
        throw new ArgumentNullException("location");
      }
      // Only locations whose activity is strictly above the current threshold are scanned, so a
      // location exactly at the threshold is vetoed.
      return ((IndexerFilingLocation)location).Activity > threshold;
    }
    
    /// <summary>
    /// Adds the possible location watcher.
    /// </summary>
    /// <param name="location">The possible folder.</param>
    /// <exception cref="ArgumentNullException">
    /// Thrown when a supplied object is null.</exception>
    private void AddPossibleLocationWatcher(Location location) {
      if(location == null) {
        throw new ArgumentNullException("location");
      }
      // Locations whose protocol scanner does not implement IWatchable get no watcher.
      IWatchable scanner = Scanners[location.Protocol] as
        IWatchable;
      if(scanner != null) {
        scanner.AddPossibleWatcher(location);
      }
    }

    /// <summary>
    /// Initialises pause timings.  Pause duration depends on the
    /// amount of locations enabled, which changes often.
    /// </summary>
    private void CalculatePauseTimings() {
      int locations = ActiveLocations.Count();
      // With no active locations the old pauses are kept, which also avoids dividing by zero.
      if(locations > 0) {
        TimeSpan interval = tuning.IndexerInterval;
        ScannerQueueTuning scannerTuning = tuning.ScannerTuning;
        // The interval is shared evenly across locations, then scaled. For example, a 60 minute
        // interval over 10 locations with a multiplier of 0.5 gives a 3 minute location pause.
        long factor = (long)((interval.Ticks / locations) * scannerTuning.
          LocationPauseMultiplier);
        locationPause = new TimeSpan(factor);
        OnAnnounce(new Report(this, PrivacyLevelType.Confidential,
          "Location pause value", locationPause.ToString("g",
          CultureInfo.InvariantCulture)));
        // The folder pause is derived from the location pause. Continuing the example, a folder
        // multiplier of 0.1 gives 18 seconds.
        factor = (long)(factor * scannerTuning.FolderPauseMultiplier);
        folderPause = new TimeSpan(factor);
        OnAnnounce(new Report(this, PrivacyLevelType.Confidential,
          "Folder pause value", folderPause.ToString("g",
          CultureInfo.InvariantCulture)));
      }
    }
    
    /// <summary>
    /// Calculates the threshold value based on a step up in performance.
    /// </summary>
    private void CalculateActivityThreshold() {
      // The threshold steps down by one proportion each cycle and wraps every resolution minus one
      // cycles. For example, with a resolution of 4 the cycles give 0.75, 0.5, 0.25, then 0.75
      // again. A resolution of 1 makes this divide by zero, and the counter is static, so it is
      // shared by every instance.
      threshold = limit - (cycle++ % (resolution - 1) * proportion);
      OnAnnounce(new Report(this, PrivacyLevelType.Confidential,
        "Scanner activity threshold reset", threshold.ToString(
        CultureInfo.InvariantCulture)));
    }
    
    /// <summary>
    /// Waits a certain time depending on whether the location has been
    /// accessed by an active agent lately. The theory being that passive
    /// scanning can afford to be more patient.
    /// </summary>
    /// <param name="location">The location itself.</param>
    /// <exception cref="ArgumentNullException">
    /// Thrown when a supplied object is null.</exception>
    private void ThrottleLocation(FilingLocation location) {
      if(location == null) {
        throw new ArgumentNullException("location");
      }
      // A location never used counts as long unused, because DateTime.MinValue gives a very large
      // delta, so it is always paused.
      TimeSpan delta = DateTime.UtcNow - (location.LastUsedTime ??
        DateTime.MinValue);
      // Recently used locations skip the pause so that they are indexed promptly.
      if(delta > tuning.ScannerTuning.IgnoreThrottleThreshold) {
        OnAnnounce(new Report(ReportLevelType.Debug, this,
          "Location pause", location.Description));
        Pause(locationPause);
      } else {
        OnAnnounce(new Report(ReportLevelType.Debug, this,
          "Location has been used too recently to apply throttle",
          location.Description));
      }
    }
    
    /// <summary>
    /// Waits a certain time if the folder is a child of the parent location.
    /// But only if the tuning parameter suggests it.
    /// </summary>
    /// <param name="folder">The full path.</param>
    /// <exception cref="ArgumentNullException">
    /// Thrown when a supplied object is null.</exception>
    private void ThrottleFolder(Location folder) {
      if(folder == null) {
        throw new ArgumentNullException("folder");
      }
      IndexerFilingLocation location = locationManager.GetFilingLocation(
        folder.Protocol, folder.Path);
      // The pause applies only to sub-folders, that is, paths that do not resolve to the filing
      // location object itself.
      if(folder != location) {
        string title = string.Format(CultureInfo.InvariantCulture,
          "Location ({0}) sub-directory pause", location.Description);
        OnAnnounce(new Report(ReportLevelType.Debug, this,
          title, folder.Path));
        Pause(folderPause);
      }
    }
    
    /// <summary>
    /// Starts the service.
    /// </summary>
    /// <param name="service">The service.</param>
    /// <exception cref="ArgumentNullException">
    /// Thrown when a supplied object is null.</exception>
    /// <exception cref="Win32Exception">
    /// An error occurred when accessing a system API. </exception>
    /// <exception cref="InvalidOperationException">
    /// The process id has not been set; -or- no process
    /// id is associated with a running process. </exception>
    private void StartService(string service) {
      if(string.IsNullOrWhiteSpace(service)) {
        throw new ArgumentNullException("service");
      }
      OnAnnounce(new Report(this, PrivacyLevelType.Confidential,
        "Verifying service", service));
      // Each state is driven towards Running. Pending states are waited out first, because Start
      // or Continue called during a transition throws InvalidOperationException.
      ServiceController controller = new ServiceController(service);
      switch(controller.Status) {
        case ServiceControllerStatus.ContinuePending:
          WaitForServiceStatus(controller, service,
            ServiceControllerStatus.Running,
            "Waiting for service to continue");
          break;
        case ServiceControllerStatus.Paused:
          controller.Continue();
          WaitForServiceStatus(controller, service,
            ServiceControllerStatus.Running,
            "Waiting for service to continue");
          break;
        case ServiceControllerStatus.PausePending:
          // A pause pending on a service that cannot pause and continue is left alone, and it is
          // reported below as not started.
          if(controller.CanPauseAndContinue) {
            WaitForServiceStatus(controller, service,
              ServiceControllerStatus.Paused,
              "Waiting for service to pause");
            // The status is checked again after the wait, because it may have changed in the
            // meantime.
            if(controller.Status == ServiceControllerStatus.Paused) {
              controller.Continue();
              WaitForServiceStatus(controller, service,
                ServiceControllerStatus.Running,
                "Waiting for service to continue");
            }
          }
          break;
        case ServiceControllerStatus.StartPending:
          WaitForServiceStatus(controller, service,
            ServiceControllerStatus.Running,
            "Waiting for service to start");
          break;
        case ServiceControllerStatus.Stopped:
          controller.Start();
          WaitForServiceStatus(controller, service,
            ServiceControllerStatus.Running,
            "Waiting for service to start");
          break;
        case ServiceControllerStatus.StopPending:
          WaitForServiceStatus(controller, service,
            ServiceControllerStatus.Stopped,
            "Waiting for service to stop");
          if(controller.Status == ServiceControllerStatus.Stopped) {
            controller.Start();
            WaitForServiceStatus(controller, service,
              ServiceControllerStatus.Running,
              "Waiting for service to start");
          }
          break;
      }
      if(controller.Status == ServiceControllerStatus.Running) {
        OnAnnounce(new Report(this, PrivacyLevelType.Confidential,
          "Service is running", service));
      } else {
        OnAnnounce(new Report(this, PrivacyLevelType.Confidential,
          "Service could not be started", service));
      }
    }
    
    /// <summary>
    /// Waits the for service status.
    /// </summary>
    /// <param name="controller">The controller.</param>
    /// <param name="service">The service.</param>
    /// <param name="status">The status.</param>
    /// <param name="message">The message.</param>
    /// <exception cref="ArgumentNullException">
    /// <para>Thrown when a supplied object is null.
    /// </para>
    /// <para>Or. </para>
    /// <para>Thrown when a supplied object is null.
    /// </para>
    /// <para>Or. </para>
    /// <para>Thrown when a supplied object is null.</para>
    /// </exception>
    /// <exception cref="ArgumentException">
    /// <para>Thrown when a supplied argument is null, zero length or invalid.
    /// </para>
    /// <para>Or. </para>
    /// <para>Thrown when a supplied argument is invalid.</para>
    /// </exception>
    /// <exception cref="InvalidOperationException">The service did not
    /// reach the requested status before the time-out period expired.
    /// </exception>
    private void WaitForServiceStatus(ServiceController controller, string
      service, ServiceControllerStatus status, string message) {
      if(controller == null) {
        throw new ArgumentNullException("controller");
      }
      if(string.IsNullOrWhiteSpace(service)) {
        throw new ArgumentNullException("service");
      }
      if(string.IsNullOrWhiteSpace(message)) {
        throw new ArgumentNullException("message");
      }
      OnAnnounce(new Report(this, PrivacyLevelType.Confidential, message, service));
      // WaitForStatus throws System.ServiceProcess.TimeoutException if the status is not reached
      // within the tuned time-out.
      controller.WaitForStatus(status, tuning.ScannerTuning.ServiceStatusTimeout);
    }
  }
}
