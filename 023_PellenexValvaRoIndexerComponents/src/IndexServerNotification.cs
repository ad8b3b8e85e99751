using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;

using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Locations;
using Web = System.Web;

namespace Pellenex.ValvaRo.Indexer.Components
{
  public sealed class IndexServerNotification : IReporter, IDisposable
  {
    /// <summary>
    /// Each shorter constructor chains to this one, adding a default: first the resource path, then
    /// port 8080, then "http", then "localhost". The timer handler is attached here, but the timer
    /// runs only after Start.
    /// </summary>
    public IndexServerNotification(TimeSpan notificationInterval, string protocol, string hostName, int port, string resource)
    {
      if (string.IsNullOrWhiteSpace(protocol))
        throw new ArgumentNullException("protocol");
      if (string.IsNullOrWhiteSpace(hostName))
        throw new ArgumentNullException("hostName");
      if (port <= 0)
        throw new ArgumentOutOfRangeException("port");
      if (string.IsNullOrWhiteSpace(resource))
        throw new ArgumentNullException("resource");
      this.notificationInterval = notificationInterval;
      this.protocol = protocol;
      this.hostName = hostName;
      this.port = port;
      this.resource = resource;
      // The same handler stays attached for the object's lifetime, and disposing the timer stops
      // further ticks.
      notificationTimer.Elapsed += NotificationTimer_Elapsed;
    }

    public IndexServerNotification(TimeSpan notificationInterval, string protocol, string hostName, int port)
    : this(notificationInterval, protocol, hostName, port, "PellenexValvaRo/Location/Boost")
    { /* NOP */ }

    public IndexServerNotification(TimeSpan notificationInterval, string protocol, string hostName)
    : this(notificationInterval, protocol, hostName, 8080)
    { /* NOP */ }

    public IndexServerNotification(TimeSpan notificationInterval, string hostName)
    : this(notificationInterval, "http", hostName)
    { /* NOP */ }

    public IndexServerNotification(TimeSpan notificationInterval)
    : this(notificationInterval, "localhost")
    { /* NOP */ }

    public event EventHandler<ReportEventArgs> Announce;

    public void Start()
    {
      CheckDisposed();
      OnAnnounce(new Report(this, "Start index server notification timer"));
      // Setting the interval first applies the configured period before the timer starts;
      // System.Timers.Timer rejects an interval of zero or less with an ArgumentException.
      notificationTimer.Interval = notificationInterval.TotalMilliseconds;
      notificationTimer.Start();
    }

    public void AddNotification(IndexerFilingLocation location)
    {
      if (location == null)
        throw new ArgumentNullException("location");
      CheckDisposed();
      // The same lock is taken in Notify, so a location added during a tick either goes into the
      // snapshot being sent or waits for the next tick, and is never lost between the copy and the
      // Clear.
      lock (notifications)
      {
        // HashSet.Add returns false for a location that is already pending, so repeat additions
        // between ticks produce one request and one announcement.
        if (notifications.Add(location))
          OnAnnounce(new Report(this, "Added notification", location.Description));
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this can run at the same time
    /// as AddNotification, hence the locking around the set.
    /// </summary>
    private void NotificationTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      CheckDisposed();
      Notify();
    }

    private void Notify()
    {
      CheckDisposed();
      List<IndexerFilingLocation> locations = null;
      lock (notifications)
      {
        // The snapshot lets HTTP requests run outside the lock, so callers of AddNotification
        // aren't blocked by network time.
        locations = notifications.ToList();
        notifications.Clear();
      }
      // The set is already cleared here, so a location whose request fails is not retried unless
      // it is added again.
      Notify(locations);
    }

    private void Notify(IEnumerable<IndexerFilingLocation> locations)
    {
      if (locations == null)
        throw new ArgumentNullException("locations");
      // Only WebException is caught per location. An ArgumentNullException, for example from a
      // location with no MostRecentIndexItemTime, leaves the loop and skips the rest of the
      // snapshot.
      CheckDisposed();
      // Each location is sent on its own, so a failure for one does not lose the others in this
      // batch.
      foreach (var location in locations)
        try
        {
          Notify(location);
        }
        // We can safely ignore attempts to timeout (we set this for faster responses) and communications errors.
        catch (WebException e)
        {
          // The error response holds its connection until it is closed.
          using (var response = e.Response as HttpWebResponse)
          {
            if (response != null)
              OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.Private, "Index server responded", response.StatusDescription));
            else
              OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.Private, "Index server communication problem", e.Message));
          }
        }
    }

    private void Notify(IndexerFilingLocation location)
    {
      if (location == null)
        throw new ArgumentNullException("location");
      CheckDisposed();
      OnAnnounce(new Report(this, "Notifying index server", location.Description));
      // MostRecentIndexItemTime is nullable. The overload it reaches throws ArgumentNullException
      // when it has no value.
      Notify(location.Protocol, location.FolderName, location.MostRecentIndexItemTime);
    }

    private void Notify(string protocol, string directory, DateTime? mostRecentUpdate)
    {
      if (!mostRecentUpdate.HasValue)
        throw new ArgumentNullException("mostRecentUpdate");
      CheckDisposed();
      // The "O" round-trip format with the invariant culture gives the server an ISO 8601
      // timestamp that keeps fractional seconds and the offset or kind marker.
      var mostRecentUpdateString = mostRecentUpdate.Value.ToString("O", CultureInfo.InvariantCulture);
      Notify(protocol, directory, mostRecentUpdateString);
    }

    private void Notify(string protocol, string directory, string mostRecentUpdate)
    {
      if (string.IsNullOrWhiteSpace(protocol))
        throw new ArgumentNullException("protocol");
      if (string.IsNullOrWhiteSpace(directory))
        throw new ArgumentNullException("directory");
      if (string.IsNullOrWhiteSpace(mostRecentUpdate))
        throw new ArgumentNullException("mostRecentUpdate");
      CheckDisposed();

      // ParseQueryString on an empty string yields a collection whose ToString URL-encodes each
      // value. Folder names containing spaces, ampersands or slashes therefore stay intact in the
      // query.
      var query = Web.HttpUtility.ParseQueryString(string.Empty);
      query["protocol"] = protocol;
      query["directory"] = directory;
      query["update_time"] = mostRecentUpdate;

      // this.protocol is the URI scheme for the server. The local parameter protocol is the
      // location's own protocol sent as a query value.
      var builder = new UriBuilder(this.protocol, hostName, port, resource) { Query = query.ToString() };
      var uri = builder.Uri;
      var request = (HttpWebRequest) HttpWebRequest.Create(uri);
      // HttpWebRequest.Timeout is in milliseconds, so each request waits at most 10 seconds.
      request.Timeout = 10000;
      try
      {
        // The response is disposed at once. Only success or failure matters, and closing it frees
        // the connection for the next location.
        using (request.GetResponse())
        { /* NOP */ }
      }
      catch (WebException t)
      {
        // abort marks the handled 404 case, so only that case is swallowed here.
        var abort = false;
        var response = t.Response as HttpWebResponse;
        // A 404 means the server does not know this location; it is only reported and its
        // response closed, so the remaining locations are still sent.
        if (response != null)
          if (response.StatusCode == HttpStatusCode.NotFound)
          {
            var fullPath = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", protocol, directory);
            OnAnnounce(new Report(ReportLevelType.Information, this, "Location isn't known on index server", fullPath));
            response.Close();
            abort = true;
          }
        // Any other failure is rethrown and reaches the catch in the batch loop, which closes its
        // response.
        if (!abort)
          throw;
      }
    }

    /// <summary>
    /// The three OnAnnounce overloads wrap a Report into ReportEventArgs with this object as the
    /// sender.
    /// </summary>
    private void OnAnnounce(Report message)
    {
      CheckDisposed();
      OnAnnounce(this, message);
    }

    private void OnAnnounce(object sender, Report message)
    {
      CheckDisposed();
      OnAnnounce(sender, new ReportEventArgs(message));
    }

    private void OnAnnounce(object sender, ReportEventArgs e)
    {
      CheckDisposed();
      // Copying the delegate to a local keeps a handler removed on another thread from turning the
      // field null between the check and the call.
      var announce = Announce;
      if (announce != null)
        announce(sender, e);
    }

    private void Dispose(bool disposing)
    {
      // Only the explicit Dispose path does work, and the disposed flag makes a second call a
      // no-op.
      if (disposing)
        if (!disposed)
        {
          notificationTimer.Dispose();
          disposed = true;
        }
    }

    private void CheckDisposed()
    {
      if (disposed)
        throw new ObjectDisposedException(GetType().FullName);
    }

    private readonly TimeSpan notificationInterval;
    /// <summary>
    /// Set semantics depend on IndexerFilingLocation's equality. Access is guarded by locking this
    /// same instance.
    /// </summary>
    private readonly HashSet<IndexerFilingLocation> notifications = new HashSet<IndexerFilingLocation>();
    private readonly System.Timers.Timer notificationTimer = new System.Timers.Timer();
    private readonly string protocol;
    private readonly string hostName;
    private readonly int port;
    private readonly string resource;
    private bool disposed;
  }
}
