/*
 * Walks SharePoint folders and reports each file found to the base scanner as a scanned location.
 * ScanProtocolFolder reads the folder's last scanned time from the location statistics and hands
 * it to a FileFinder. Files go through ScanFiles, then ScanFile, then OnItemScan. Subfolders go
 * through ScanDirectories, then AddSubfolder and ScanFolder. The new scan time is saved only if
 * Finish was not set. RescanPath looks up a single item through SharePointManager, or falls back
 * to a folder scan. Folder-scan errors are logged, may reset authentication, and are passed to
 * OnError instead of being rethrown. The Finish flag is checked between items and through
 * ItemFound, which stops a running finder.
 */
namespace ValvaRo.SharePoint.SearchUtilities
{
  using System;
  using System.IO;
  using System.Linq;
  using System.Net;
  using Cyredor.Search;
  using ValvaRo.Search;
  using ValvaRo.SharePoint.REST;
  using Pellenex.Diagnostics;
  using Pellenex.ValvaRo.SharePoint.Base;

  /// <summary>
  /// Search utilities scanner.
  /// </summary>
  public class SharePointProtocolScannerEx : AbstractScanner
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SharePointProtocolScannerEx" /> class.
    /// </summary>
    public SharePointProtocolScannerEx()
        : base("Sharepoint", "*")
    {
      #region :: LOGGER ::
      SharePointLogger.Instance.Log("SharePointProtocolScannerEx constructor called", string.Empty);
      #endregion

      // Clears the cache database and the site info cache, so a new scanner instance does not
      // reuse cached data.
      SharePointManager.DeleteCacheDatabase();
      Utilities.ClearSharePointSiteInfoCache();
    }

    /// <summary>
    /// Rescans the path.
    /// </summary>
    /// <param name="path">The path.</param>
    public override void RescanPath(PathInformation path)
    {
      #region :: LOGGER ::
      SharePointLogger.Instance.Log("RescanPath called", path.ToString());
      #endregion

      if (path.IsItem)
      {
        #region :: LOGGER ::
        SharePointLogger.Instance.Log("RescanPath path is an item", path.ToString());
        #endregion

        // splitted[0] is taken as the site root and splitted[1] as the item name, so the
        // normalised path must contain FolderSeparator or the lookup below throws
        // IndexOutOfRangeException.
        var splitted = path.NormalisedPath.Split(FolderSeparator.ToCharArray());
        string componentRoot = splitted[0].EndsWith("/") ? splitted[0].Remove(splitted[0].LastIndexOf("/")) : splitted[0] + "/";
        var sharepointManager = new SharePointManager();

        SharepointListItem item;
        try
        {
          item = sharepointManager.GetMailItemByName(componentRoot, splitted[1]);
        }
        catch (WebException ex)
        {
          // Only an HTTP 401 resets authentication for the root. Every WebException is rethrown
          // afterwards, so the caller still sees the failure.
          using (WebResponse exResponse = ex.Response)
          {
            if (exResponse is HttpWebResponse && ((HttpWebResponse)exResponse).StatusCode == HttpStatusCode.Unauthorized)
            {
              #region :: LOGGER ::
              SharePointLogger.Instance.Log("RescanPath unauthorized, about to reset authentication", path.ToString(), ReportLevelType.Error);
              #endregion

              UserProfile.ResetAuthentication(componentRoot);
            }
          }

          throw;
        }

        string relativeUri = item.RelativeUri;
        // Decodes only when the value holds percent escapes. For example, "a%20b" decodes to "a
        // b", which differs from "a%20b", so the decoded form is used. "a+b" decodes to "a b",
        // which matches its '+'-to-space form, so it stays "a+b".
        if (!WebUtility.UrlDecode(relativeUri).Equals(relativeUri.Replace("+", " "), StringComparison.OrdinalIgnoreCase))
        {
          relativeUri = WebUtility.UrlDecode(relativeUri);
        }

        // The timestamp is the current UTC time, not the item's modification time, so a rescanned
        // item is always reported as changed now.
        FindInfo info = new FindInfo(componentRoot, relativeUri, DateTime.UtcNow, item.Length);
        #region :: LOGGER ::
        SharePointLogger.Instance.Log("RescanPath successful, about to call ScanFile", path.ToString());
        #endregion

        this.ScanFile(info);
      }
      else
      {
        #region :: LOGGER ::
        SharePointLogger.Instance.Log("RescanPath path is NOT an item, about to call ScanProtocolFolder", path.ToString());
        #endregion

        this.ScanProtocolFolder(path.FolderName);
      }
    }

    /// <summary>
    /// Scans the protocol folder.
    /// </summary>
    /// <param name="folder">The folder.</param>
    protected override void ScanProtocolFolder(string folder)
    {
      #region :: LOGGER ::
      SharePointLogger.Instance.Log("ScanProtocolFolder called", folder);
      #endregion

      // Local time, used only for the duration log in the finally block.
      DateTime dtStart = DateTime.Now;
      Location location = new Location(Protocol, folder, FolderSeparator);

      try
      {
        // DateTime.MinValue when no statistics or no stored time exist for the folder.
        DateTime lastScannedTime = GetLastScannedTime(folder);
        IFileFinder finder = new FileFinder(folder, "*.*", lastScannedTime);

        // Lets a Finish request stop the finder while Process is running. The handler is removed
        // in the inner finally even if Process throws.
        finder.ItemFound += OnItemFound_Delegate;

        try
        {
          finder.Process();
          // Taken once Process returns and before anything is reported. It becomes the next
          // lastScannedTime only if the scan completes.
          DateTime scannedTime = DateTime.UtcNow;

          ScanFiles(folder, finder.Files);
          ScanDirectories(finder.Directories);

          #region :: UPDATE THE SCANNED TIME ::
          // Stored only after the files and subfolders are reported. A failure or Finish during
          // ScanFiles or ScanDirectories leaves the previous time in place.
          if (!Finish)
          {
            SetLastScannedTime(folder, scannedTime);
          }
          #endregion
        }
        finally
        {
          finder.ItemFound -= OnItemFound_Delegate;
        }
      }
      catch (PellenexSharePointException exPellenexSharepoint)
      {
        #region :: LOGGER ::
        SharePointLogger.Instance.Log("ScanProtocolFolder PellenexSharePointException", exPellenexSharepoint);
        #endregion

        // Necessary for compatibility with current version
        OnError(location, exPellenexSharepoint);
      }
      catch (WebException exSharepoint)
      {
        #region :: LOGGER ::
        SharePointLogger.Instance.Log("ScanProtocolFolder WebException", exSharepoint);
        #endregion

        // Authentication handling runs only for online sites with the credential manager enabled.
        // Every other WebException goes straight to OnError.
        if (SharePointUtility.IsCredManagerEnabled && Utilities.IsOnlineSite(folder))
        {
          using (WebResponse exResponse = exSharepoint.Response)
          {
            // A WebException with no response yields null here, which the null checks on both
            // branches cover.
            HttpWebResponse httpResponse = (HttpWebResponse)exResponse;
            if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.Unauthorized)
            {
              #region :: LOGGER ::
              SharePointLogger.Instance.Log("ScanProtocolFolder unauthorized. About to reset authentication", string.Empty);
              #endregion

              UserProfile.ResetAuthentication(folder);
            }
            else if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.Forbidden)
            {
              #region :: LOGGER ::
              SharePointLogger.Instance.Log("ScanProtocolFolder forbidden", string.Empty);
              #endregion

              string rootUrl = folder.Replace("-my.sharepoint.com", ".sharepoint.com");
              rootUrl = rootUrl.Replace("-admin.sharepoint.com", ".sharepoint.com");

              // A 403 resets credentials only when the user setting allows it and the root site
              // itself is forbidden. Otherwise it is logged and ignored, and OnError is still
              // called below.
              if (global::Common.Registry.UserSettings.AllowSharePointForbiddenReset && Utilities.IsRootSiteForbidden(rootUrl))
              {
                #region :: LOGGER ::
                SharePointLogger.Instance.Log("ScanProtocolFolder root site forbidden. About to reset authentication", string.Empty);
                #endregion

                // Reset the credentials only if the root site is forbidden.
                UserProfile.ResetAuthentication(folder);
              }
              else
              {
                #region :: LOGGER ::
                SharePointLogger.Instance.Log("ScanProtocolFolder forbidden, ignoring", string.Empty);
                #endregion
              }
            }
          }
        }

        // Necessary for compatibility with current version
        OnError(location, exSharepoint);
      }
      catch (Exception ex)
      {
        #region :: LOGGER ::
        SharePointLogger.Instance.Log("ScanProtocolFolder Exception", ex, ReportLevelType.Error);
        #endregion

        // Necessary for compatibility with current version
        OnError(location, ex);
      }
      finally
      {
        #region :: LOGGER ::
        // The "c" format gives the elapsed time as [d.]hh:mm:ss[.fffffff], for example
        // 00:01:05.1234567.
        SharePointLogger.Instance.Log("ScanProtocolFolder finished in " + (DateTime.Now - dtStart).ToString("c"), string.Empty);
        #endregion
      }
    }

    /// <summary>
    /// Terminates this instance.
    /// </summary>
    public override void Terminate()
    {
      // The base scanner terminates first, then the SharePointManager cache is cleared.
      base.Terminate();
      SharePointManager.ClearCache();
    }

    /// <summary>
    /// Creates the scanned location.
    /// </summary>
    /// <param name="location">The location.</param>
    /// <param name="lastWriteTime">The last write time.</param>
    /// <param name="size">The size.</param>
    /// <returns>New <see cref="ScannedLocation"/> instance.</returns>
    protected virtual ScannedLocation CreateScannedLocation(Location location, DateTime lastWriteTime, long size)
    {
      return new ScannedLocation(location, lastWriteTime, size);
    }

    /// <summary>
    /// Creates the scanned location.
    /// </summary>
    /// <param name="location">The location.</param>
    /// <returns>New <see cref="ScannedLocation"/> instance.</returns>
    protected virtual ScannedLocation CreateScannedLocation(Location location)
    {
      // Used by the string overload below, which builds a Location from the path and gets its last
      // write time and length from Cyredor's FileFinder.
      Cyredor.Search.FindInfo info = Cyredor.Search.FileFinder.BuildInformation(location.Path);
      return this.CreateScannedLocation(location, info.LastWriteTimeUtc, info.Length);
    }

    /// <summary>
    /// Creates Scanned Location
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>New <see cref="ScannedLocation"/> instance</returns>
    protected virtual ScannedLocation CreateScannedLocation(string path)
    {
      Location location = this.CreateLocation(path);
      return this.CreateScannedLocation(location);
    }

    /// <summary>
    /// Creates the location.
    /// </summary>
    /// <param name="path">The path.</param>
    /// <returns>New <see cref="Location"/> instance</returns>
    protected override Location CreateLocation(string path)
    {
      return new Location(Protocol, path, FolderSeparator);
    }

    /// <summary>
    /// Scans the directories.
    /// </summary>
    /// <param name="directories">The directories.</param>
    private void ScanDirectories(System.Collections.Generic.IEnumerable<FindInfo> directories)
    {
      #region :: LOGGER ::
      // Count() enumerates the sequence once just for the log, and the foreach enumerates it
      // again.
      SharePointLogger.Instance.Log("ScanDirectories called", directories.Count().ToString());
      #endregion

      foreach (FindInfo directory in directories)
      {
        // Checked before each directory, so a Finish request skips the remaining subfolders.
        if (Finish)
        {
          return;
        }

        // Registers the subfolder under its parent's path info, then scans it recursively through
        // the base ScanFolder using its full name.
        PathInformation path = this.CreatePathInformation(directory.Root);
        this.AddSubfolder(path, directory.Name);
        this.ScanFolder(new Location(Protocol, directory.FullName, FolderSeparator));
      }
    }

    /// <summary>
    /// Scans the files.
    /// </summary>
    /// <param name="folder">The folder.</param>
    /// <param name="files">The files.</param>
    private void ScanFiles(string folder, System.Collections.Generic.IEnumerable<FindInfo> files)
    {
      #region :: LOGGER ::
      SharePointLogger.Instance.Log("ScanFiles called", files.Count().ToString());
      #endregion

      foreach (FindInfo file in files)
      {
        if (Finish)
        {
          return;
        }

        this.ScanFile(file);
      }
    }

    /// <summary>
    /// Scans the file.
    /// </summary>
    /// <param name="file">The file.</param>
    private void ScanFile(FindInfo file)
    {
      string name = file.FullName;
      DateTime timestamp = file.LastWriteTimeUtc;
      long size = file.Length;
      // The location path is the file's root and its full name joined by FolderSeparator.
      Location location = this.CreateLocation(file.Root + FolderSeparator + name);

      ScannedLocation scanned = this.CreateScannedLocation(location, timestamp, size);
      this.OnItemScan(scanned);
    }

    /// <summary>
    /// Called when [item found delegate].
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="FindInfoEventArgs"/> instance containing the event data.</param>
    private void OnItemFound_Delegate(object sender, FindInfoEventArgs e)
    {
      // Runs for each item the finder reports. Once Finish is set, the sender is stopped, which
      // requires the sender to implement IStoppable or the cast throws.
      if (Finish)
      {
        ((IStoppable)sender).Stop();
      }
    }

    /// <summary>
    /// Gets the last scanned time.
    /// </summary>
    /// <param name="location">The location.</param>
    /// <returns>
    /// Datetime to know when to start scanning again.
    /// </returns>
    private DateTime GetLastScannedTime(string location)
    {
      DateTime lastScannedTime = DateTime.MinValue;
      SharePointLocationStatistics locationStatistics = SharePointLocationManager.Instance.GetStatisticsForLocation(location);
      if (locationStatistics != null)
      {
        // A null LastScannedTime falls back to DateTime.MinValue, the same value used when no
        // statistics exist.
        lastScannedTime = locationStatistics.LastScannedTime != null ? locationStatistics.LastScannedTime.GetValueOrDefault() : DateTime.MinValue;
      }

      return lastScannedTime;
    }

    /// <summary>
    /// Sets the last scanned time.
    /// </summary>
    /// <param name="location">The location.</param>
    /// <param name="lastScannedTime">The last scanned time.</param>
    private void SetLastScannedTime(string location, DateTime lastScannedTime)
    {
      // Overwrites the stored time on the existing statistics object, then persists it through
      // UpdateLocationStatistics.
      SharePointLocationStatistics locationStatistics = SharePointLocationManager.Instance.GetStatisticsForLocation(location);
      if (locationStatistics != null)
      {
        locationStatistics.LastScannedTime = lastScannedTime;
      }

      SharePointLocationManager.Instance.UpdateLocationStatistics(locationStatistics);
      #region :: LOGGER ::
      // The logged time is DateTime.UtcNow at logging, appended directly after the location with
      // no separator.
      SharePointLogger.Instance.Log("Set the last re scanned time for location:", location + DateTime.UtcNow.ToString());
      #endregion
    }
  }
}
