/*
 * Fetches availability status for filing-dialog locations on a background task and writes it back
 * onto each location. StartRetrievingLocationStatus starts a task that turns each location's
 * protocol and path into a Location, asks UpdateStatus for their status, then matches the results
 * back by path and sets IsAvailable. Each call replaces the static task field, and IsAvailable is
 * assigned on the task's thread, not the caller's.
 */
namespace Pellenex.ValvaRo.FilingUI.Model
{
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;

  using global::ValvaRo.LocationsStatus.Utilities;

  /// <summary>
  /// Manager class for retreiving locations status
  /// </summary>
  public class LocationStatusManager
  {
    /// <summary>
    /// Create a new instance of the <see cref="LocationStatusManager" /> class.
    /// </summary>
    public LocationStatusManager()
    {
      
    }

    /// <summary>
    /// Holds only the most recently started task; a new call overwrites it without waiting for the
    /// previous one.
    /// </summary>
    private static Task retrievingStatusTask;
        
    private static void RetrieveStatus(List<FilingDialogLocation> itemsinView)
    {
      // The request list may be shorter than itemsinView, because entries with an empty path are
      // skipped.
      UpdateStatus updateStatus = new UpdateStatus(GetItems(itemsinView));
      var locationWithStatus = updateStatus.RetrieveStatus(); 
      
      SetStatus(locationWithStatus, itemsinView);
    }
    
    /// <summary>
    /// Converts dialog locations into status requests, one per location with a non-empty path.
    /// </summary>
    private static List<Location> GetItems(List<FilingDialogLocation> itemsinView)
    {
      List<Location> lstLocations = new List<Location>();
      foreach (var item in itemsinView)
      {
        if (string.IsNullOrEmpty(item.Path) == false)
        {
          // Known protocols, matched case-insensitively, prefix the path in a fixed spelling:
          // Protocol "sharepoint" with Path "Sites\Docs" gives "SharePoint:Sites\Docs". An
          // unrecognised protocol sends the bare path.
          string protocol = string.Empty;
          if (string.Equals(item.Protocol, "Outlook", System.StringComparison.OrdinalIgnoreCase))
          {
            protocol = "Outlook:" + item.Path;
          }
          else if (string.Equals(item.Protocol, "SharePoint", System.StringComparison.OrdinalIgnoreCase))
          {
            protocol = "SharePoint:" + item.Path;
          }
          else if (string.Equals(item.Protocol, "Pw", System.StringComparison.OrdinalIgnoreCase))
          {
            protocol = "Pw:" + item.Path;
          }
          else if (string.Equals(item.Protocol, "ViewPoint", System.StringComparison.OrdinalIgnoreCase))
          {
            protocol = "ViewPoint:" + item.Path;
          }
          else if (string.Equals(item.Protocol, "Synergy", System.StringComparison.OrdinalIgnoreCase))
          {
            protocol = "Synergy:" + item.Path;
          }
          else if (string.Equals(item.Protocol, "Quatator", System.StringComparison.OrdinalIgnoreCase))
          {
            protocol = "Quatator:" + item.Path;
          }
          else if (string.Equals(item.Protocol, "Json", System.StringComparison.OrdinalIgnoreCase))
          {
            protocol = "Json:" + item.Path;
          }
          else
          {
            protocol = item.Path;
          }

          lstLocations.Add(new Location(protocol));
        }
      }

      return lstLocations;
    }

    /// <summary>
    /// Starts the retreiving location status
    /// </summary>
    /// <param name="itemsinView"></param>
    public static void StartRetrievingLocationStatus(List<FilingDialogLocation> itemsinView)
    {
      // The lambda captures the caller's list itself, so the task reads and updates the same
      // FilingDialogLocation objects the caller holds.
      retrievingStatusTask = new Task(() =>
      {
        RetrieveStatus(itemsinView);
      });
      retrievingStatusTask.Start();
    }

    private static void SetStatus(List<Location> LocationwithStatus, List<FilingDialogLocation> locationsInView)
    {
      foreach (FilingDialogLocation item in locationsInView)
      {
        // Locations whose Guid starts with this prefix are marked enabled directly, without
        // looking at fetched results.
        if (item.Guid.StartsWith("ed510000-0000-1111", System.StringComparison.OrdinalIgnoreCase))
        {
          // This is a GUID from PwCommunicator dll which has been defined as the Provider Guid of breeze locations. 
          item.IsAvailable = LocationStatus.Enabled;
          continue;
        }

        // Only results with IsStatusFetched count. A result matches on the exact bare path, or
        // case-insensitively on the path with any of the listed protocol prefixes.
        var matchingLocations = LocationwithStatus.Where((location) => 
          location.IsStatusFetched &&
          (location.LocationPath == item.Path ||
          string.Equals(location.LocationPath, "Outlook:" + item.Path, System.StringComparison.OrdinalIgnoreCase) ||
          string.Equals(location.LocationPath, "SharePoint:" + item.Path, System.StringComparison.OrdinalIgnoreCase) ||
          string.Equals(location.LocationPath, "Pw:" + item.Path, System.StringComparison.OrdinalIgnoreCase) ||
          string.Equals(location.LocationPath, "ViewPoint:" + item.Path, System.StringComparison.OrdinalIgnoreCase) ||
          string.Equals(location.LocationPath, "Quatator:" + item.Path, System.StringComparison.OrdinalIgnoreCase) ||
          string.Equals(location.LocationPath, "Json:" + item.Path, System.StringComparison.OrdinalIgnoreCase) ||
          string.Equals(location.LocationPath, "Synergy:" + item.Path, System.StringComparison.OrdinalIgnoreCase) ||
          string.Equals(location.LocationPath, "Huddle:" + item.Path, System.StringComparison.OrdinalIgnoreCase)));
        // When several results match, the first one's status is used. Unmatched locations and
        // those with a null path keep their previous IsAvailable.
        if (matchingLocations.Count() > 0 && item.Path != null)
        {
          item.IsAvailable = matchingLocations.First().Status;
        }
      }
    }
  }
}
