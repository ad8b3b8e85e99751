/*
 * Builds the ordered list of preference pages and lets callers fetch a page by position or by
 * SettingPage value. Generate must run before either indexer, since the list is null until then.
 * Each call rebuilds the list and rereads feature permissions and per-user registry settings, so
 * which pages exist and where they sit can change between calls. Every page is tied to one of
 * three groups: general, integrations, or admin filename patterns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Pellenex.ValvaRo.Preferences.Enums;
using Pellenex.ValvaRo.Preferences.Logger;

namespace Pellenex.ValvaRo.Preferences.Model
{
    public class SettingPages
    {
        List<PreferencePage> preferenceItems;
        public List<PreferencePage> PreferenceItems { get { return this.preferenceItems; } private set { this.preferenceItems = value; } }

        /// <summary>
        /// Positions follow insertion order, which shifts with the optional pages. For example,
        /// without the Updates feature, New Outlook Preferences sits at index 3 instead of 4. An
        /// index outside the list throws ArgumentOutOfRangeException.
        /// </summary>
        public PreferencePage this[int number]
        {
            get
            {
                return this.preferenceItems[number];
            }
        }
        public PreferencePage this[SettingPage page]
        {
            get
            {
                // The enum's description is compared with each page's DisplayName, ignoring case
                // and surrounding whitespace. Find returns the first match, or null when that page
                // was not added, for example Huddle while its integration is switched off.
                string displayName = EnumAttributes.GetDescription(page);
                return PreferenceItems.Find(p => p.DisplayName.Trim().Equals(displayName, StringComparison.OrdinalIgnoreCase));
            }
        }

        public void Generate()
        {
            this.PreferenceItems = GeneratePreferenceItems();
        }

        private List<PreferencePage> GeneratePreferenceItems()
        {
            PreferencesLogger.Instance.Log("Generating Preference pages");
            var prefItems = new List<PreferencePage>();

            /* Group individual options under various headers */
            var general = new PreferenceGroup(" General", string.Empty);
            // The same group instance is passed to every general page, so they all share one
            // header object.
            prefItems.Add(new PreferencePage("General Filing preferences", EnumAttributes.GetDescription(SettingPage.GeneralFilingPreferences), general));
            prefItems.Add(new PreferencePage("General Search", EnumAttributes.GetDescription(SettingPage.GeneralSearch), general));
            prefItems.Add(new PreferencePage("Licencing", EnumAttributes.GetDescription(SettingPage.LicencingPreferences), general));
            // Updates is listed only when that feature is allowed; when it is not, every later
            // page moves up one position.
            if (Common.Utilities.Features.IsFeatureAllowed("Updates"))
                prefItems.Add(new PreferencePage("Updates Preferences", EnumAttributes.GetDescription(SettingPage.UpdatesPreferences), general));
            prefItems.Add(new PreferencePage("New Outlook Preferences", EnumAttributes.GetDescription(SettingPage.NewOutlookPreferences), general));

            var integrations = new PreferenceGroup(" Integrations", string.Empty);
            // Huddle, Quatator and Procore depend on per-user registry flags, while ProjectWise,
            // Synergy and Viewpoint depend on feature permissions. Local & Network folders and
            // Microsoft 365 are always listed in this group.
            if (Common.Registry.UserSettings.EnableHuddleIntegration)
            {
                prefItems.Add(new PreferencePage("Huddle", EnumAttributes.GetDescription(SettingPage.HuddlePreferences), integrations));
            }

            prefItems.Add(new PreferencePage("Local & Network folders", EnumAttributes.GetDescription(SettingPage.LocalNetworkFoldersPreferences), integrations));
            prefItems.Add(new PreferencePage("Microsoft 365 preferences", EnumAttributes.GetDescription(SettingPage.Office365Preferences), integrations));

            if (Common.Registry.UserSettings.EnableQuatatorIntegration)
            {
                prefItems.Add(new PreferencePage("Quatator", EnumAttributes.GetDescription(SettingPage.QuatatorPreferences), integrations));
            }

            if (Common.Registry.UserSettings.EnableProcoreIntegration)
            {
                prefItems.Add(new PreferencePage("Procore", EnumAttributes.GetDescription(SettingPage.ProcorePreferences), integrations));
            }

            if (Common.Utilities.Features.IsFeatureAllowed("ProjectWise"))
                prefItems.Add(new PreferencePage("ProjectWise", EnumAttributes.GetDescription(SettingPage.ProjectWisePreferences), integrations));

            if (Common.Utilities.Features.IsFeatureAllowed("Synergy"))
               prefItems.Add(new PreferencePage("Synergy", EnumAttributes.GetDescription(SettingPage.SynergyPreferences), integrations));
           
            if(Common.Utilities.Features.IsFeatureAllowed("ViewPointForProjects"))
              prefItems.Add(new PreferencePage("Viewpoint for Projects", EnumAttributes.GetDescription(SettingPage.ViewPointpreferences), integrations));

            /* Add Advanced settings pages to a new group */
            if (Common.Registry.UserSettings.AllowAdminPreferencesWindow)
            {
                // This block runs only when AllowAdminPreferencesWindow is set. The five filename
                // and review pages share this group, whose first text is empty and whose header is
                // the second argument.
                var adminSettings = new PreferenceGroup("", "  Filename patterns:");
                // The four leading spaces indent these names under the "Filename patterns:"
                // header; the indexer ignores this padding when matching on the description.
                prefItems.Add(new PreferencePage("Advanced Filename Attachment", string.Format(CultureInfo.CurrentCulture, "    {0}", EnumAttributes.GetDescription(SettingPage.AdvancedAttachment)), adminSettings));
                prefItems.Add(new PreferencePage("Advanced Filename Calendar Items", string.Format(CultureInfo.CurrentCulture, "    {0}", EnumAttributes.GetDescription(SettingPage.AdvancedCalendarItems)), adminSettings));
                prefItems.Add(new PreferencePage("Advanced Filename Received messages", string.Format(CultureInfo.CurrentCulture, "    {0}", EnumAttributes.GetDescription(SettingPage.AdvancedReceivedMessages)), adminSettings));
                prefItems.Add(new PreferencePage("Advanced Filename Sent messages", string.Format(CultureInfo.CurrentCulture, "    {0}", EnumAttributes.GetDescription(SettingPage.AdvancedSentMessages)), adminSettings));
                prefItems.Add(new PreferencePage("Advanced Review", string.Format(CultureInfo.CurrentCulture, "    {0}", EnumAttributes.GetDescription(SettingPage.AdvancedReview)), adminSettings));
            }

            // The returned order is the insertion order above, which is also the order the int
            // indexer uses.
            return prefItems;
        }
    }
}
