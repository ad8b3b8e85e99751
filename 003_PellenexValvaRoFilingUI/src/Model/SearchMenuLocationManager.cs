namespace Pellenex.ValvaRo.FilingUI.Model
{
  using System.Collections.Generic;
  using System.Globalization;

  /// <summary>
  ///   Describes the behaviour of an object that manages a list of menu locations.
  /// </summary>
  public class SearchMenuLocationManager : MenuLocationManager
  {
    /// <summary>
    ///   The unique instance of the <see cref="SearchMenuLocationManager" /> class.
    /// </summary>
    private static volatile SearchMenuLocationManager uniqueSearchMenuLocationManager;

    /// <summary>
    ///   Object to use to lock on (for thread safety).
    /// </summary>
    private static object syncRoot = new object();


    private SearchMenuLocationManager(IDictionary<string, string> folderSeparators, bool filing)
      : base(folderSeparators, filing)
    {
    }

    /// <summary>
    ///   Gets the instance of the filing options manager.
    /// </summary>
    public static SearchMenuLocationManager Instance
    {
      get
      {
        if (uniqueSearchMenuLocationManager == null)
        {
          lock (syncRoot)
          {
            if (uniqueSearchMenuLocationManager == null)
            {
              // The separators are read from user settings only once, on first access, so later
              // setting changes are not picked up by this instance.
              uniqueSearchMenuLocationManager = new SearchMenuLocationManager(GetFolderSeparators(), false);
            }
          }
        }

        return uniqueSearchMenuLocationManager;
      }
    }

    /// <summary>
    ///   Gets the folder separators.
    /// </summary>
    private static Dictionary<string, string> GetFolderSeparators()
    {
      var folderSeparators = new Dictionary<string, string>();
      // "File" and "Outlook" are always added; every other protocol is added only when its
      // indexing setting allows it.
      folderSeparators.Add("File", @"\");

      if (Common.Registry.UserSettings.AllowSharePointIndexing)
      {
        folderSeparators.Add("Sharepoint", @"\");
      }

      folderSeparators.Add("Outlook", @"\");

      if (Common.Registry.UserSettings.AllowProjectWiseIndexing)
      {
        folderSeparators.Add("Pw", @"\");
      }

      if (Common.Registry.UserSettings.AllowViewPointIndexing)
      {
        folderSeparators.Add("Viewpoint", @"\");
      }

      if (Common.Registry.UserSettings.AllowSynergyIndexing)
      {
        folderSeparators.Add("Synergy", @"\");
      }

      if (Common.Registry.UserSettings.AllowProcoreIndexing)
      {
        folderSeparators.Add("Procore", @"\");
      }

      if (Common.Registry.UserSettings.AllowJsonLocationsIndexing)
      {
        folderSeparators.Add("Json", @"\");
      }

      if (Common.Registry.UserSettings.AllowHuddleIndexing)
      {
        folderSeparators.Add("Huddle", @"\");
      }

      // Remove any protocols that have been specifically denied use in the filing process.
      string protocols = Common.Registry.UserSettings.DisableFilingProtocols;
      if (!string.IsNullOrWhiteSpace(protocols))
      {
        char[] splitChars = new char[] { ';' };
        // The setting is a semicolon list, for example "pw; json;" gives "pw" and "json", with
        // empty entries dropped.
        string[] items = protocols.Split(splitChars, System.StringSplitOptions.RemoveEmptyEntries);
        TextInfo myTI = CultureInfo.InvariantCulture.TextInfo;
        foreach (string item in items)
        {
          // Title-casing makes "pw" match the key "Pw"; a key with inner capitals, such as one
          // written "SharePoint", would not match this way.
          string protocol = myTI.ToTitleCase(item.Trim());
          if (folderSeparators.ContainsKey(protocol))
          {
            folderSeparators.Remove(protocol);
          }
          else
          {
            // A name that is not currently in the dictionary, whether unknown or already disabled
            // by its own indexing setting, is only logged and does not fail.
            ManagedAddInLogger.Instance.Log("Invalid protocol", protocol, Pellenex.Diagnostics.ReportLevelType.Warning);
          }
        }
      }

      return folderSeparators;
    }
  }
}
