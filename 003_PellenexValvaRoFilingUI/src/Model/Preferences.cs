namespace Pellenex.ValvaRo.FilingUI.Model
{
  using System.Windows;

  using Pellenex.ValvaRo.Preferences;

  /// <summary>
  ///   A static class intended as a convenience class for showing the preferences window
  ///   to the user from another assembly.
  /// </summary>
  public static class Preferences
  {
    /// <summary>
    ///   Show the preferences window to the user.
    /// </summary>
    /// <param name="parentWindow">
    ///   The owner of the preferences window.
    /// </param>
    public static void Show(Window parentWindow)
    {
      // This always opens on the default settings page; false is passed as Manager.Show's first
      // argument.
      Manager.Show(false, parentWindow, Pellenex.ValvaRo.Preferences.Enums.SettingPage.GeneralFilingPreferences);
    }
  }
}
