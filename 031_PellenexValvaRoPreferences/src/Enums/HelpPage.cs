/*
 * Names the help pages. Members are numbered implicitly from 0 and do not line up with SettingPage
 * by name or by number; for example, QuatatorPreferences is 7 here, where 7 in SettingPage is
 * LocalNetworkFoldersPreferences.
 */
namespace Pellenex.ValvaRo.Preferences.Enums
{
    public enum HelpPage
    {
        GeneralFilingPreferences,
        GeneralDropFolders,
        GeneralSearch,
        LicencePreferences,
        UpdatesPreferences,
        NewOutlookPreferences,
        AdvancedFilingPreferences,
        QuatatorPreferences,
        LocalNetworkFoldersPreferences,
        HuddlePreferences,
        Office365Preferences,
        ProcorePreferences,
        ProjectWisePreferences,
        OneDrivePreferences,
        QeepPreferences,
        SynergyPreferences,
        ViewPointPreferences,
        DiagnosticsPreferences,
        AdvancedReview,
        FileNameAttachments,
        FileNameReceivedMessages,
        FileNameSentMessages,
        FileNameCalendarItems
    }
}
