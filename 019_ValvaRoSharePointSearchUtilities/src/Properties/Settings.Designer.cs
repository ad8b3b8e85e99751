namespace ValvaRo.SharePoint.SearchUtilities.Properties
{
using System.Configuration;
using System.CodeDom.Compiler;

[GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
internal sealed partial class Settings : ApplicationSettingsBase
  {
    /// <summary>
    /// Property <c>defaultInstance</c> Represents the must recent version of settings saved.
    /// </summary>
    private static Settings defaultInstance =
      ((Settings)(Synchronized(new Settings())));

    /// <summary>
    /// Gets the default.
    /// </summary>
    /// <value>
    /// The default.
    /// </value>
    public static Settings Default
    {
      get
      {
        return defaultInstance;
      }
    }
  }
}
