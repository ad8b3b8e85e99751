/*
 * Lists the preferences pages. Each page has a Description attribute holding its display caption,
 * which can differ from the member name; for example, Office365Preferences shows as "Microsoft
 * 365". Members take implicit values from 0 in declaration order, so inserting or moving a member
 * changes the numbers of every member after it.
 */
using System.ComponentModel;

namespace Pellenex.ValvaRo.Preferences.Enums
{
    public enum SettingPage
    {
        [Description("Filing")]
        GeneralFilingPreferences,

        [Description("Missing Attachment Check")]
        GeneralDropFolders,

        [Description("Search")]
        GeneralSearch,

        [Description("Licencing")]
        LicencingPreferences,

        [Description("Updates")]
        UpdatesPreferences,

        [Description("New Outlook")]
        NewOutlookPreferences,

        [Description("Other settings")]
        AdvancedFilingPreferences,

        [Description("Local & Network folders")]
        LocalNetworkFoldersPreferences,

        [Description("Huddle")]
        HuddlePreferences,

        [Description("Microsoft 365")]
        Office365Preferences,

        [Description("Procore")]
        ProcorePreferences,

        [Description("ProjectWise")]
        ProjectWisePreferences,

        [Description("Qeep")]
        QeepPreferences,

        [Description("Synergy")]
        SynergyPreferences,

        /// <summary>
        /// The position differs from HelpPage, where QuatatorPreferences comes before
        /// LocalNetworkFoldersPreferences.
        /// </summary>
        [Description("QuataTor (preview)")]
        QuatatorPreferences,

        [Description("Viewpoint for Projects")]
        ViewPointpreferences,

        [Description("Diagnostics")]
        DiagnosticsPreferences,

        /// <summary>
        /// These last five pages follow the same order as the first five members of PatternPage.
        /// </summary>
        [Description("Review")]
        AdvancedReview,

        [Description("Attachments")]
        AdvancedAttachment,

        [Description("Received messages")]
        AdvancedReceivedMessages,

        [Description("Sent messages")]
        AdvancedSentMessages,

        [Description("Calendar items")]
        AdvancedCalendarItems
    }
}
