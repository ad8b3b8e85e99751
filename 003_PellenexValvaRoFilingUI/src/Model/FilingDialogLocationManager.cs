namespace Pellenex.ValvaRo.FilingUI.Model
{
  using System.Collections.Generic;
  using System.Globalization;
  using Common.Registry;

  /// <summary>
  ///   The locations offered for filing (the filing dialog and the quick-file menus): those of the
  ///   protocols filing is allowed to, less the protocols denied by DisableFilingProtocols.
  /// </summary>
  public class FilingDialogLocationManager : MenuLocationManager
  {
    private static volatile FilingDialogLocationManager uniqueFilingDialogLocationManager;

    private static object syncRoot = new object();

    private FilingDialogLocationManager(IDictionary<string, string> folderSeparators, bool filing)
      : base(folderSeparators, filing)
    {
    }

    public static FilingDialogLocationManager Instance
    {
      get
      {
        if (uniqueFilingDialogLocationManager == null)
        {
          lock (syncRoot)
          {
            if (uniqueFilingDialogLocationManager == null)
            {
              uniqueFilingDialogLocationManager = new FilingDialogLocationManager(GetFolderSeparators(), true);
            }
          }
        }

        return uniqueFilingDialogLocationManager;
      }
    }

    private static Dictionary<string, string> GetFolderSeparators()
    {
      var folderSeparators = new Dictionary<string, string> { { "File", @"\" }, { "Outlook", @"\" } };
      var allowed = new Dictionary<string, bool>
      {
        { "Sharepoint", UserSettings.AllowSharePointFiling || UserSettings.AllowLegacySharePointFiling },
        { "Pw", UserSettings.AllowProjectWiseFiling },
        { "Viewpoint", UserSettings.AllowViewPointFiling },
        { "Synergy", UserSettings.AllowSynergyFiling },
        { "Quatator", UserSettings.AllowQuatatorFiling },
        { "Procore", UserSettings.AllowProcoreFiling },
        { "Json", UserSettings.AllowJsonLocationsFiling },
        { "Huddle", UserSettings.AllowHuddleFiling },
      };
      foreach (var protocol in allowed)
      {
        if (protocol.Value)
        {
          folderSeparators.Add(protocol.Key, @"\");
        }
      }

      string protocols = UserSettings.DisableFilingProtocols;
      if (!string.IsNullOrWhiteSpace(protocols))
      {
        TextInfo textInfo = CultureInfo.InvariantCulture.TextInfo;
        foreach (string item in protocols.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
        {
          folderSeparators.Remove(textInfo.ToTitleCase(item.Trim()));
        }
      }

      return folderSeparators;
    }
  }
}
