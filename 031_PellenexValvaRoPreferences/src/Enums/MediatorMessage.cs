/*
 * Names the requests passed through a mediator, such as creating child views, resetting settings
 * and shutting down.
 */
namespace Pellenex.ValvaRo.Preferences.Enums
{
    public enum MediatorMessage
    {
        AddEnteredFixedText,
        ClosePreferencesView,
        CreateFilingCategoriesView,
        CreateSharePointTenantsView,
        CreateSharePointBrowserSitesView,
        CreateReloadOrOverwriteView,
        LaunchApplication,
        ResetSettings,
        SetShutdownMode,
        ShowFixedTextWindow,
        ShutdownApplication
    }
}
