/*
 * Maps a settings page to the help topic id opened by its help link, with a display text that
 * defaults to "More about...". The page is fixed at construction. OpenHelpPageCommand works out
 * the topic id only when the command runs, picking the administrator or user variant from
 * ExeMode.IsAdmin at that moment.
 */
namespace Pellenex.ValvaRo.Preferences.Model
{
    using System;
    using System.Globalization;
    using System.Windows.Input;
    using Common.Menu;
    using Pellenex.Diagnostics;
    using Pellenex.ValvaRo.Preferences.Enums;
    using Pellenex.ValvaRo.Preferences.Logger;

    public class Help
    {
        /// <summary>
        /// Set once in the constructor; it decides which case of GetHelpTopicId applies.
        /// </summary>
        private readonly HelpPage helpPage;
        
        private string helpText;

        public Help(HelpPage helpPage)
        {
            this.helpPage = helpPage;
            this.helpText = "More about...";
        }

        public ICommand OpenHelpPageCommand
        {
            get
            {
                // A new command is built on each read, with no can-execute predicate passed. The
                // topic id is computed inside the action rather than when the command is created.
                return new RelayCommand<object>(
                    action =>
                    {
                        Invoke.OpenHelpTopicLink(this.GetHelpTopicId());
                    });
            }
        }

        public string HelpText
        {
            get
            {
                return this.helpText;
            }

            // Plain setter with no change notification, so a bound view does not see a later
            // change unless it re-reads.
            set
            {
                this.helpText = value;
            }
        }

        public string PageName()
        {
            // Constant for every instance; it does not depend on helpPage.
            return "preferences";
        }

        /// <summary>
        /// Most pages return a pair of ids, the first for administrators and the second for users.
        /// The ids are returned exactly as written, mixed upper and lower case included, and passed
        /// unchanged to Invoke.OpenHelpTopicLink.
        /// </summary>
        private string GetHelpTopicId()
        {
            // The log line is written before the switch, so it appears even for a page that then
            // throws.
            PreferencesLogger.Instance.Log(string.Format(CultureInfo.InvariantCulture, "Generating Help document link for {0}", this.helpPage), string.Empty, Diagnostics.ReportLevelType.Normal);
            bool isAdmin = ExeMode.IsAdmin;

            switch (this.helpPage)
            {
                case HelpPage.GeneralFilingPreferences:
                    return isAdmin ? "H_ADMIN_PREF_Filing" : "H_USER_PREF_Filing";
                case HelpPage.GeneralDropFolders:
                    return isAdmin ? "h_admin_pref_drop_folders" : "h_user_pref_drop_folders";
                case HelpPage.GeneralSearch:
                    return isAdmin ? "H_ADMIN_PREF_Search" : "H_USER_PREF_Search";
                case HelpPage.LicencePreferences:
                    return isAdmin ? "H_ADMIN_PREF_Licencing" : "H_USER_PREF_Licencing";
                case HelpPage.UpdatesPreferences:
                    return isAdmin ? "H_ADMIN_PREF_Updates" : "H_USER_PREF_Updates";
                // The only page whose id does not depend on the administrator flag.
                case HelpPage.NewOutlookPreferences:
                    return "learn_more_about_now_mode";
                case HelpPage.AdvancedFilingPreferences:
                    return isAdmin ? "h_admin_pref_items_to_file" : "h_user_pref_items_to_file";
                case HelpPage.LocalNetworkFoldersPreferences:
                    return isAdmin ? "H_ADMIN_PREF_Local_network_folders" : "H_USER_PREF_Local_network_folders";
                case HelpPage.HuddlePreferences:
                    return isAdmin ? "H_ADMIN_PREF_Huddle" : "H_USER_PREF_Huddle";
                case HelpPage.Office365Preferences:
                    return isAdmin ? "H_ADMIN_PREF_Microsoft_365" : "H_USER_PREF_Microsoft_365";
                case HelpPage.QuatatorPreferences:
                    return isAdmin ? "H_ADMIN_PREF_Quatator" : "H_USER_PREF_Quatator";
                case HelpPage.ProcorePreferences:
                    return isAdmin ? "H_ADMIN_PREF_Procore" : "H_USER_PREF_Procore";
                case HelpPage.ProjectWisePreferences:
                    return isAdmin ? "H_ADMIN_PREF_ProjectWise" : "H_USER_PREF_ProjectWise";
                case HelpPage.QeepPreferences:
                    return isAdmin ? "H_ADMIN_PREF_Qeep" : "H_USER_PREF_Qeep";
                case HelpPage.SynergyPreferences:
                    return isAdmin ? "H_ADMIN_PREF_Synergy" : "H_USER_PREF_Synergy";
                case HelpPage.ViewPointPreferences:
                    return isAdmin ? "H_ADMIN_PREF_Viewpoint_for_Projects" : "H_USER_PREF_Viewpoint_for_Projects";
                case HelpPage.DiagnosticsPreferences:
                    return isAdmin ? "h_admin_pref_diagnostics" : "H_USER_PREF_Diagnostics";
                case HelpPage.AdvancedReview:
                    return isAdmin ? "H_ADMIN_PREF_Review" : "h_user_pref_review";
                case HelpPage.FileNameAttachments:
                    return isAdmin ? "H_ADMIN_PREF_Attachments" : "h_user_pref_attachments";
                case HelpPage.FileNameReceivedMessages:
                    return isAdmin ? "H_ADMIN_PREF_Received_messages" : "h_user_pref_rec_messages";
                case HelpPage.FileNameSentMessages:
                    return isAdmin ? "H_ADMIN_PREF_Sent_messages" : "h_user_pref_sent_messages";
                case HelpPage.FileNameCalendarItems:
                    return isAdmin ? "H_ADMIN_PREF_Calendar_items" : "h_user_pref_calendar_items";
                // A HelpPage value with no case here throws InvalidOperationException when the
                // help command runs, so each new page needs its own case.
                default:
                    throw new InvalidOperationException("Unknown help page");
            }
        }
    }
}
