/*
 * Fills ConfigData.KeyValuePairs with a fallback value for each ConfigFileKey member except
 * AfterFilingOption. The first DefaultData instance builds a static dictionary of defaults keyed
 * by enum member name, and later instances reuse it. BuildConfigKeysWithDefaultData then walks the
 * enum and adds a copy of each default only where ConfigData has no entry yet, so values already
 * present are kept. The enum, the exclusion in IsSpecialSetting and the entries in
 * BuildDefaultData must stay in step, or the lookup for a key with no default throws.
 */
using Pellenex.ValvaRo.Preferences.Enums;
using Pellenex.ValvaRo.Preferences.Logger;
using System;
using System.Collections.Generic;

namespace Pellenex.ValvaRo.Preferences.IO
{
    /// <summary>
    /// The defaults live in a static field, so once the first construction has filled it,
    /// constructing more instances neither rebuilds nor duplicates them.
    /// </summary>
    public class DefaultData
    {
        /// <summary>
        /// BuildConfigKeysWithDefaultData only reads the shared dictionary and never fills it.
        /// Constructing an instance is therefore what makes the defaults available before that
        /// method runs.
        /// </summary>
        public DefaultData()
        {
            // An empty dictionary means no instance has built the defaults yet. A second build
            // would call Add with keys already present and throw ArgumentException, so this check
            // is what lets later constructions succeed.
            if (defaultKeyValuepairs.Count == 0)
            {
                // Builds straight into the static field, so every instance created afterwards sees
                // the same entries.
                BuildDefaultData();
            }
            // Preload this info to dictionary
        }

        #region Private Members
        /// <summary>
        /// Static, so every instance shares it; it maps an enum member name to its default pair.
        /// Callers only ever get copies, so in this class the stored pairs keep the values
        /// BuildDefaultData gave them.
        /// </summary>
        private static Dictionary<string, ConfigKeyValuePair> defaultKeyValuepairs = new Dictionary<string, ConfigKeyValuePair>();
        /// <summary>
        /// The pattern fields are instance state read only inside BuildDefaultData. That method
        /// runs only while the shared dictionary is empty, so on later instances these fields are
        /// not read at all.
        /// </summary>
        private string defaultAttachmentPattern = @"%Sent_Y%-%Sent_m%-%Sent_d%_%Sent_H%%Sent_M%%Sent_S%_%AttName%";
        private string defaultReviewPattern = @"[Reviewed by %ReviewerInitial% %Reviewed_d%-%Reviewed_m%-%Reviewed_Y%]";
        /// <summary>
        /// The sent, received and calendar patterns hold identical text in separate fields. Editing
        /// one changes the default of only the key that uses it.
        /// </summary>
        private string defaultSentMessagesPattern = @"%Sent_Y%-%Sent_m%-%Sent_d%_%Sent_H%%Sent_M%%Sent_S%_%SenderName%_%Subject%";
        private string defaultRecievedMessagesPattern = @"%Sent_Y%-%Sent_m%-%Sent_d%_%Sent_H%%Sent_M%%Sent_S%_%SenderName%_%Subject%";
        private string defaultCalendarItemsPattern = @"%Sent_Y%-%Sent_m%-%Sent_d%_%Sent_H%%Sent_M%%Sent_S%_%SenderName%_%Subject%";
        #endregion

        #region Public Methods
        /// <summary>
        /// Merges defaults into ConfigData.KeyValuePairs without overwriting. A key already present
        /// keeps its value, so running this after values are in ConfigData fills only the gaps.
        /// Running it a second time adds nothing.
        /// </summary>
        public void BuildConfigKeysWithDefaultData()
        {
            // Enum.GetValues yields the defined members, so a member added to ConfigFileKey is
            // reached here with no change to this loop. It then needs a default in
            // BuildDefaultData.
            foreach (ConfigFileKey key in Enum.GetValues(typeof(ConfigFileKey)))
            {
                // The member name is the key in both dictionaries; BuildDefaultData registers its
                // entries under the same ToString form.
                var currentConfigKey = key.ToString();
                // AfterFilingOption is skipped before the lookup. It has no entry in
                // BuildDefaultData, so reaching the indexer with it would throw.
                if (IsSpecialSetting(currentConfigKey: currentConfigKey)) continue;
                // The copy is made before the presence check, so the lookup runs for every key
                // that is not skipped, including keys ConfigData already holds. A missing default
                // therefore throws even when the existing value would have been kept.
                var configKeyValuePair = GetConfigItemWithDefaultData(key: currentConfigKey);
                // Only absent keys are added. For example, if ConfigData already holds
                // EnableSearch with value "0", the default "1" is copied but discarded, and "0"
                // stays.
                if (!ConfigData.KeyValuePairs.ContainsKey(key: currentConfigKey))
                {
                    // The copy made above goes in, so ConfigData holds an object distinct from the
                    // one kept in defaultKeyValuepairs.
                    ConfigData.KeyValuePairs.Add(key: currentConfigKey, value: configKeyValuePair);
                }
            }
        }

        /// <summary>
        /// Returns true only for AfterFilingOption; any other string, including names not in the
        /// enum, gives false. A key that returns true here is skipped entirely by
        /// BuildConfigKeysWithDefaultData, so it needs no entry in BuildDefaultData.
        /// </summary>
        private bool IsSpecialSetting(string currentConfigKey)
        {
            bool isSpecialSetting = false;

            // An exact, case-sensitive string comparison against the enum member's name.
            isSpecialSetting = currentConfigKey == ConfigFileKey.AfterFilingOption.ToString();
            return isSpecialSetting;
        }

        /// <summary>
        /// Called only from BuildConfigKeysWithDefaultData, with a key string made from a
        /// ConfigFileKey member.
        /// </summary>
        private ConfigKeyValuePair GetConfigItemWithDefaultData(string key)
        {
            // The indexer throws KeyNotFoundException when no default was registered for the key.
            // Every ConfigFileKey member that IsSpecialSetting does not exclude must therefore get
            // an entry in BuildDefaultData.
            // A fresh pair each time: the shared default must not take the edits made to a
            // loaded setting, or a later Load would show them as the default.
            var result = defaultKeyValuepairs[key];
            // Only Key, Value, IsUpdateNeeded and IsLocked are carried into the copy, passed
            // positionally in that order.
            return new ConfigKeyValuePair(result.Key, result.Value, result.IsUpdateNeeded, result.IsLocked);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Registers one default per ConfigFileKey member except AfterFilingOption. Each entry is
        /// keyed by the member's ToString name and also carries that name, from Enum.GetName, as
        /// its own Key, so the dictionary key and the pair's Key agree. All values are strings,
        /// including numeric ones, so readers of ConfigData must parse them.
        /// </summary>
        private void BuildDefaultData()
        {
            // Logged once per build, and the constructor's empty check limits building to the
            // first instance.
            PreferencesLogger.Instance.Log("Started building default keys-values in Defaultdata class", string.Empty);
            // Filing 
            defaultKeyValuepairs.Add(ConfigFileKey.DoubleClickFiling.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DoubleClickFiling), "0", false));

            // Add throws ArgumentException on a duplicate key, so listing a member twice makes the
            // first construction fail. Each member must appear exactly once in this method.
            defaultKeyValuepairs.Add(ConfigFileKey.FilingPrompt.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.FilingPrompt), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.FileMessageBeingRepliedTo.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.FileMessageBeingRepliedTo), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.AlwaysFilewithAdvancedFilingDialog.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AlwaysFilewithAdvancedFilingDialog), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.ForceFilingOptions.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.ForceFilingOptions), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.EnforceFiling.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.EnforceFiling), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.UTCFilingTime.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.UTCFilingTime), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.DefaultPathType.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DefaultPathType), "UNC", false));

            // Browser
            defaultKeyValuepairs.Add(ConfigFileKey.EnableFileSystemReadOnlyAttribute.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.EnableFileSystemReadOnlyAttribute), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.DiscoverFileSystemLocations.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DiscoverFileSystemLocations), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.ShowCollectionInQuickFileMenu.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.ShowCollectionInQuickFileMenu), "0", false));

            // Filing confirmations 
            defaultKeyValuepairs.Add(ConfigFileKey.ConversationHistoryFilingPrompt.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.ConversationHistoryFilingPrompt), "0", false));

            defaultKeyValuepairs.Add(ConfigFileKey.FilingPromptOnCloseInspector.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.FilingPromptOnCloseInspector), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.MeetingRequestandResponseFilingPrompt.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.MeetingRequestandResponseFilingPrompt), "0", false));

            // Warnings
            defaultKeyValuepairs.Add(ConfigFileKey.CheckForMissingAttach.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.CheckForMissingAttach), "1", false));
            // Text defaults such as this one are stored exactly as written, with their spaces and
            // case. Nothing in this class trims or normalises them.
            defaultKeyValuepairs.Add(ConfigFileKey.AttCheckLookFor.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AttCheckLookFor), "attach", false));
            defaultKeyValuepairs.Add(ConfigFileKey.AttCheckDontLookFor.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AttCheckDontLookFor), "attachments are scanned for acceptability", false));
            defaultKeyValuepairs.Add(ConfigFileKey.NotifyParticipants.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.NotifyParticipants), "0", false));

            // Best Suggestions
            defaultKeyValuepairs.Add(ConfigFileKey.AddFiledCategory.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AddFiledCategory), "1", false));
            // Numeric settings are stored as decimal text, so this value reaches ConfigData as the
            // string "12", not as an integer.
            defaultKeyValuepairs.Add(ConfigFileKey.BestSuggestionThresholdValue.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.BestSuggestionThresholdValue), "12", false));

            // Cleanup Saves and File Remove 
            defaultKeyValuepairs.Add(ConfigFileKey.EnableInboxFolderAutoFiling.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.EnableInboxFolderAutoFiling), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.EnableSentItemsFolderAutoFiling.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.EnableSentItemsFolderAutoFiling), "0", false));
            // The inbox and sent-items entries in this group pair up and share the value "5", but
            // each is a separate key and can be changed alone.
            defaultKeyValuepairs.Add(ConfigFileKey.InboxFilingMessagesOlderThan.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.InboxFilingMessagesOlderThan), "5", false));
            defaultKeyValuepairs.Add(ConfigFileKey.SentItemsFilingMessagesOlderThan.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.SentItemsFilingMessagesOlderThan), "5", false));

            // File link options
            defaultKeyValuepairs.Add(ConfigFileKey.MarkMsgReviewed.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.MarkMsgReviewed), "0", false));

            // Font name and size are separate keys; the size is text like the other numbers.
            defaultKeyValuepairs.Add(ConfigFileKey.SendLinkFont.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.SendLinkFont), "Times New Roman", false));
            defaultKeyValuepairs.Add(ConfigFileKey.SendLinkFontSize.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.SendLinkFontSize), "10", false));


            defaultKeyValuepairs.Add(ConfigFileKey.FileMessageWithAttachments.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.FileMessageWithAttachments), "1", false));
            defaultKeyValuepairs.Add(ConfigFileKey.FileMessageAndCopyAttachments.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.FileMessageAndCopyAttachments), "1", false));
            defaultKeyValuepairs.Add(ConfigFileKey.FileAttachmentsOnly.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.FileAttachmentsOnly), "1", false));
            defaultKeyValuepairs.Add(ConfigFileKey.FileMessageAndMoveAttachments.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.FileMessageAndMoveAttachments), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.FileMessageWithOutAttachments.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.FileMessageWithOutAttachments), "0", false));
            // Apart from the five pattern entries below, this is the only default built with true
            // as its third argument; every other entry passes false there.
            defaultKeyValuepairs.Add(ConfigFileKey.DefaultAttachmentFilingOption.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DefaultAttachmentFilingOption), "File message with attachments", true));
            defaultKeyValuepairs.Add(ConfigFileKey.FileAttSeparate.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.FileAttSeparate), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.RemoveMsgAtt.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.RemoveMsgAtt), "0", false));

            // These five entries use the four-argument form, the same shape the copy in
            // GetConfigItemWithDefaultData uses, with true in both trailing positions. They take
            // their values from the pattern fields rather than literals.
            defaultKeyValuepairs.Add(ConfigFileKey.AttFilenamePattern.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AttFilenamePattern), defaultAttachmentPattern, true, true));
            // Uses the field spelled defaultRecievedMessagesPattern; its text matches the sent and
            // calendar patterns.
            defaultKeyValuepairs.Add(ConfigFileKey.ReceivedFilenamePattern.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.ReceivedFilenamePattern), defaultRecievedMessagesPattern, true, true));
            defaultKeyValuepairs.Add(ConfigFileKey.SentFilenamePattern.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.SentFilenamePattern), defaultSentMessagesPattern, true, true));
            // The review stamp pattern is the only one wrapped in square brackets, and the
            // brackets are part of the stored value.
            defaultKeyValuepairs.Add(ConfigFileKey.ReviewStampPattern.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.ReviewStampPattern), defaultReviewPattern, true, true));
            defaultKeyValuepairs.Add(ConfigFileKey.CalendarFileNamePattern.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.CalendarFileNamePattern), defaultCalendarItemsPattern, true, true));


            // Drop Folders 
            defaultKeyValuepairs.Add(ConfigFileKey.DropFoldersEnable.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DropFoldersEnable), "0", false));
            // The trailing space after the asterisk is part of the stored value.
            defaultKeyValuepairs.Add(ConfigFileKey.DropFoldersPrefix.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DropFoldersPrefix), "* ", false));

            // Old Items Cleanup
            defaultKeyValuepairs.Add(ConfigFileKey.MaxDaysInboxFolderItems.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.MaxDaysInboxFolderItems), "60", false));
            defaultKeyValuepairs.Add(ConfigFileKey.MaxDaysSentItemsFolderItems.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.MaxDaysSentItemsFolderItems), "60", false));
            defaultKeyValuepairs.Add(ConfigFileKey.MaxDaysFiledItemsFolderItems.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.MaxDaysFiledItemsFolderItems), "30", false));
            // MaxDaysFiledItemsFolderItems and MaxDaysFiledFolderItems are distinct keys with
            // separate entries; both default to "30".
            defaultKeyValuepairs.Add(ConfigFileKey.MaxDaysFiledFolderItems.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.MaxDaysFiledFolderItems), "30", false));
            defaultKeyValuepairs.Add(ConfigFileKey.MoveOldInboxFolderItems.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.MoveOldInboxFolderItems), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.MoveOldSentItemsFolderItems.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.MoveOldSentItemsFolderItems), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.MoveOldFiledItemsFolderItems.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.MoveOldFiledItemsFolderItems), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.MoveOldFiledFolderItems.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.MoveOldFiledFolderItems), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.DeleteEmptyFiledFolders.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DeleteEmptyFiledFolders), "0", false));

            // Search 
            defaultKeyValuepairs.Add(ConfigFileKey.EnableSearch.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.EnableSearch), "1", false));
            defaultKeyValuepairs.Add(ConfigFileKey.SearchOnlyUsedLocations.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.SearchOnlyUsedLocations), "1", false));
            defaultKeyValuepairs.Add(ConfigFileKey.DisableSearchDeleteOption.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DisableSearchDeleteOption), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.DisableSearchMoveToOption.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DisableSearchMoveToOption), "0", false));

            // Other
            defaultKeyValuepairs.Add(ConfigFileKey.AdminUpdateDateTime.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AdminUpdateDateTime), "0", false));
            // An empty string is a real stored default, not a missing entry. The key still exists
            // in both dictionaries, so lookups succeed and return empty text.
            defaultKeyValuepairs.Add(ConfigFileKey.Categories.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.Categories), "", false));
            defaultKeyValuepairs.Add(ConfigFileKey.ReleaseNetworkKey.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.ReleaseNetworkKey), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.TenantSiteForSharePointBrowser.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.TenantSiteForSharePointBrowser), "", false));
            defaultKeyValuepairs.Add(ConfigFileKey.SharePointBrowserSites.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.SharePointBrowserSites), "", false));
            defaultKeyValuepairs.Add(ConfigFileKey.AllowSharePointFiling.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AllowSharePointFiling), "1", false));
            defaultKeyValuepairs.Add(ConfigFileKey.AllowSharePointIndexing.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AllowSharePointIndexing), "1", false));
            defaultKeyValuepairs.Add(ConfigFileKey.DiscoverTeamsLocations.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DiscoverTeamsLocations), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.CreateTeamsEmailsFolder.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.CreateTeamsEmailsFolder), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.CreateTeamsChannelFolder.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.CreateTeamsChannelFolder), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.EnableCloudLocationsSync.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.EnableCloudLocationsSync), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.EnableSharePointBrowser.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.EnableSharePointBrowser), "1", false));
            defaultKeyValuepairs.Add(ConfigFileKey.DiscoverSharePointLocations.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DiscoverSharePointLocations), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.EnableViewPointDescription.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.EnableViewPointDescription), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.AllowViewPointIndexing.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AllowViewPointIndexing), "1", false));
            defaultKeyValuepairs.Add(ConfigFileKey.DiscoverViewPointLocations.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DiscoverViewPointLocations), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.AllowViewPointFiling.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AllowViewPointFiling), "1", false));
            defaultKeyValuepairs.Add(ConfigFileKey.StatusForViewPoint.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.StatusForViewPoint), "", false));
            defaultKeyValuepairs.Add(ConfigFileKey.ViewPointEmailsFolderName.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.ViewPointEmailsFolderName), "Emails", false));
            // Discovery depth defaults differ per source: this one is "1", while
            // ProcoreDiscoveryMaxLevel below is "3".
            defaultKeyValuepairs.Add(ConfigFileKey.ViewPointDiscoveryMaxLevel.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.ViewPointDiscoveryMaxLevel), "1", false));

            defaultKeyValuepairs.Add(ConfigFileKey.AllowQeepFiling.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AllowQeepFiling), "1", false));

            defaultKeyValuepairs.Add(ConfigFileKey.AllowProjectWiseIndexing.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AllowProjectWiseIndexing), "1", false));
            defaultKeyValuepairs.Add(ConfigFileKey.AllowProjectWiseFiling.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AllowProjectWiseFiling), "1", false));
            defaultKeyValuepairs.Add(ConfigFileKey.DiscoverProjectWiseLocations.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DiscoverProjectWiseLocations), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.ProjectWiseDataSource.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.ProjectWiseDataSource), "", false));
            defaultKeyValuepairs.Add(ConfigFileKey.ProjectWiseEmailsFolderName.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.ProjectWiseEmailsFolderName), "", false));

            defaultKeyValuepairs.Add(ConfigFileKey.AllowSynergyFiling.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AllowSynergyFiling), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.AllowSynergyIndexing.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AllowSynergyIndexing), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.DiscoverSynergyLocations.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DiscoverSynergyLocations), "0", false));
            // This folder-name default contains spaces and a slash and is stored as one string.
            defaultKeyValuepairs.Add(ConfigFileKey.SynergyEmailsFolderName.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.SynergyEmailsFolderName), "02 Emails in / out", false));

            defaultKeyValuepairs.Add(ConfigFileKey.AllowQuatatorFiling.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AllowQuatatorFiling), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.AllowQuatatorIndexing.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AllowQuatatorIndexing), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.DiscoverQuatatorLocations.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DiscoverQuatatorLocations), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.QuatatorEmailsFolderName.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.QuatatorEmailsFolderName), "Email", false));

            defaultKeyValuepairs.Add(ConfigFileKey.AllowProcoreFiling.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AllowProcoreFiling), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.AllowProcoreIndexing.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AllowProcoreIndexing), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.DiscoverProcoreLocations.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DiscoverProcoreLocations), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.ProcoreEmailsFolderName.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.ProcoreEmailsFolderName), "Emails", false));
            defaultKeyValuepairs.Add(ConfigFileKey.ProcoreDiscoveryMaxLevel.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.ProcoreDiscoveryMaxLevel), "3", false));

            defaultKeyValuepairs.Add(ConfigFileKey.AllowHuddleFiling.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AllowHuddleFiling), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.AllowHuddleIndexing.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AllowHuddleIndexing), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.DiscoverHuddleLocations.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DiscoverHuddleLocations), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.HuddleEmailsFolderName.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.HuddleEmailsFolderName), "Emails", false));
            defaultKeyValuepairs.Add(ConfigFileKey.HuddleClientId.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.HuddleClientId), "", false));

            // Each update-related entry in this group defaults to "1", stored as text like the
            // other values.
            defaultKeyValuepairs.Add(ConfigFileKey.EnableCheckForUpdates.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.EnableCheckForUpdates), "1", false));
            defaultKeyValuepairs.Add(ConfigFileKey.EnableUpdateSilently.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.EnableUpdateSilently), "1", false));
            defaultKeyValuepairs.Add(ConfigFileKey.ShowCheckForUpdates.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.ShowCheckForUpdates), "1", false));
            defaultKeyValuepairs.Add(ConfigFileKey.AllowUnpromptedUpdates.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.AllowUnpromptedUpdates), "1", false));
            // The only entry that uses the four-argument form with false then true; the pattern
            // entries pass true in both positions.
            defaultKeyValuepairs.Add(ConfigFileKey.DisableEditingSharedConfigPath.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DisableEditingSharedConfigPath), "0", false, true));

            defaultKeyValuepairs.Add(ConfigFileKey.DiscoverOneDriveLocations.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.DiscoverOneDriveLocations), "0", false));
            defaultKeyValuepairs.Add(ConfigFileKey.CreateOneDriveEmailsFolderAndPersonalSubfolder.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.CreateOneDriveEmailsFolderAndPersonalSubfolder), "0", false));

            //Nowmode settings
            defaultKeyValuepairs.Add(ConfigFileKey.Nowmode.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.Nowmode), "0", false));

            // Last entry. A new ConfigFileKey member needs its own line in this method unless
            // IsSpecialSetting excludes it; otherwise BuildConfigKeysWithDefaultData throws when
            // it reaches that member.
            defaultKeyValuepairs.Add(ConfigFileKey.EnableNowFilerDiagnostics.ToString(), new ConfigKeyValuePair(Enum.GetName(typeof(ConfigFileKey), ConfigFileKey.EnableNowFilerDiagnostics), "0", false));
        }
        #endregion

    }
}
