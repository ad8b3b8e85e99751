using Pellenex.ValvaRo.Preferences.Logger;

namespace Pellenex.ValvaRo.Preferences.Model
{
    /// <summary>
    /// Preferences model for the Diagnostics page. The page holds no settings file keys, so
    /// loading only records the reload.
    /// </summary>
    public class DiagnosticsPreferencesModel : NotifyChange
    {
        public void LoadSettings()
        {
            PreferencesLogger.Instance.Log("Loading DiagnosticsPreferencesModel Settings", string.Empty, Diagnostics.ReportLevelType.Debug);
        }
    }
}
