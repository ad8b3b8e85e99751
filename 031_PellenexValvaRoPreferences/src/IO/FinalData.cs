/*
 * Copies named settings out of the shared ConfigData.KeyValuePairs dictionary into static
 * properties, so other code can read each setting without a key lookup. Initialize must run after
 * that dictionary is filled. It reads each entry by the string form of its ConfigFileKey member
 * and cleans up the categories list on the way. It then calls CheckForSpecialInitialisation, which
 * works out two settings that need more than a plain copy and hands them back to ConfigData
 * through AddOrUpdateConfigItem. Any failure is logged, not thrown, so callers must allow for
 * properties that are still null.
 */
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Preferences.Enums;
using Pellenex.ValvaRo.Preferences.Logger;
using System;

namespace Pellenex.ValvaRo.Preferences.IO
{
	/// <summary>
	/// Holds static state shared by the whole process, so each property keeps its value until
	/// Initialize or a setter replaces it. Nothing here guards against reads before Initialize has
	/// finished.
	/// </summary>
	public static class FinalData
	{
		/// <summary>
		/// Has a public setter, unlike most of the properties below, so code outside this class may
		/// replace the pair Initialize loaded.
		/// </summary>
		public static ConfigKeyValuePair Nowmode { get; set; }

		public static ConfigKeyValuePair EnableNowFilerDiagnostics { get; set; }

		/// <summary>
		/// Fills the properties in the order written, one dictionary lookup each. The order matters
		/// for the last step only: CheckForSpecialInitialisation runs after every plain lookup has
		/// succeeded. Calling this again reloads every property from the dictionary as it stands at
		/// that time.
		/// </summary>
		public static void Initialize()
		{
			// A single try wraps every lookup, so the first missing key ends loading there.
			// Properties assigned before that point keep their new values. Later ones keep their
			// previous values, which is null on a first run.
			try
			{
				// The second argument is an empty string because this entry carries no exception
				// or detail text.
				PreferencesLogger.Instance.Log("Started loading keys-values in Finaldata class", string.Empty, ReportLevelType.Information);
				// Each lookup uses the enum member's name as the key, so a renamed enum member
				// breaks the match with the stored key. The missing key then throws from the
				// indexer instead of yielding null.
				Nowmode = ConfigData.KeyValuePairs[ConfigFileKey.Nowmode.ToString()];
				EnableNowFilerDiagnostics = ConfigData.KeyValuePairs[ConfigFileKey.EnableNowFilerDiagnostics.ToString()];
				BestSuggestionThresholdValue = ConfigData.KeyValuePairs[ConfigFileKey.BestSuggestionThresholdValue.ToString()];
				InboxFilingMessagesOlderThan = ConfigData.KeyValuePairs[ConfigFileKey.InboxFilingMessagesOlderThan.ToString()];
				SentItemsFilingMessagesOlderThan = ConfigData.KeyValuePairs[ConfigFileKey.SentItemsFilingMessagesOlderThan.ToString()];
				EnableInboxFolderAutoFiling = ConfigData.KeyValuePairs[ConfigFileKey.EnableInboxFolderAutoFiling.ToString()];
				EnableSentItemsFolderAutoFiling = ConfigData.KeyValuePairs[ConfigFileKey.EnableSentItemsFolderAutoFiling.ToString()];
				DoubleClickFiling = ConfigData.KeyValuePairs[ConfigFileKey.DoubleClickFiling.ToString()];
				FilingPrompt = ConfigData.KeyValuePairs[ConfigFileKey.FilingPrompt.ToString()];
				FileMessageBeingRepliedTo = ConfigData.KeyValuePairs[ConfigFileKey.FileMessageBeingRepliedTo.ToString()];
				CheckForMissingAttach = ConfigData.KeyValuePairs[ConfigFileKey.CheckForMissingAttach.ToString()];
				AttCheckLookFor = ConfigData.KeyValuePairs[ConfigFileKey.AttCheckLookFor.ToString()];
				// The property name and the enum member differ here: AttCheckDoNotLookFor is
				// loaded from the AttCheckDontLookFor key.
				AttCheckDoNotLookFor = ConfigData.KeyValuePairs[ConfigFileKey.AttCheckDontLookFor.ToString()];
				MeetingRequestandResponseFilingPrompt = ConfigData.KeyValuePairs[ConfigFileKey.MeetingRequestandResponseFilingPrompt.ToString()];
				FilingPromptOnCloseInspector = ConfigData.KeyValuePairs[ConfigFileKey.FilingPromptOnCloseInspector.ToString()];
				AddFiledCategory = ConfigData.KeyValuePairs[ConfigFileKey.AddFiledCategory.ToString()];
				MarkMsgReviewed = ConfigData.KeyValuePairs[ConfigFileKey.MarkMsgReviewed.ToString()];
				NotifyParticipants = ConfigData.KeyValuePairs[ConfigFileKey.NotifyParticipants.ToString()];
				FileMessageWithAttachments = ConfigData.KeyValuePairs[ConfigFileKey.FileMessageWithAttachments.ToString()];
				FileMessageAndCopyAttachments = ConfigData.KeyValuePairs[ConfigFileKey.FileMessageAndCopyAttachments.ToString()];
				FileAttachmentsOnly = ConfigData.KeyValuePairs[ConfigFileKey.FileAttachmentsOnly.ToString()];
				FileMessageAndMoveAttachments = ConfigData.KeyValuePairs[ConfigFileKey.FileMessageAndMoveAttachments.ToString()];
				FileMessageWithOutAttachments = ConfigData.KeyValuePairs[ConfigFileKey.FileMessageWithOutAttachments.ToString()];
				DefaultAttachmentFilingOption = ConfigData.KeyValuePairs[ConfigFileKey.DefaultAttachmentFilingOption.ToString()];
				FileAttSeparate = ConfigData.KeyValuePairs[ConfigFileKey.FileAttSeparate.ToString()];
				RemoveMsgAtt = ConfigData.KeyValuePairs[ConfigFileKey.RemoveMsgAtt.ToString()];
				SendLinkFont = ConfigData.KeyValuePairs[ConfigFileKey.SendLinkFont.ToString()];
				SendLinkFontSize = ConfigData.KeyValuePairs[ConfigFileKey.SendLinkFontSize.ToString()];
				DropFoldersEnable = ConfigData.KeyValuePairs[ConfigFileKey.DropFoldersEnable.ToString()];
				DropFoldersPrefix = ConfigData.KeyValuePairs[ConfigFileKey.DropFoldersPrefix.ToString()];
				MaxDaysInboxFolderItems = ConfigData.KeyValuePairs[ConfigFileKey.MaxDaysInboxFolderItems.ToString()];
				MaxDaysSentItemsFolderItems = ConfigData.KeyValuePairs[ConfigFileKey.MaxDaysSentItemsFolderItems.ToString()];
				MaxDaysFiledItemsFolderItems = ConfigData.KeyValuePairs[ConfigFileKey.MaxDaysFiledItemsFolderItems.ToString()];
				MaxDaysFiledFolderItems = ConfigData.KeyValuePairs[ConfigFileKey.MaxDaysFiledFolderItems.ToString()];
				MoveOldInboxFolderItems = ConfigData.KeyValuePairs[ConfigFileKey.MoveOldInboxFolderItems.ToString()];
				MoveOldSentItemsFolderItems = ConfigData.KeyValuePairs[ConfigFileKey.MoveOldSentItemsFolderItems.ToString()];
				MoveOldFiledItemsFolderItems = ConfigData.KeyValuePairs[ConfigFileKey.MoveOldFiledItemsFolderItems.ToString()];
				MoveOldFiledFolderItems = ConfigData.KeyValuePairs[ConfigFileKey.MoveOldFiledFolderItems.ToString()];
				DeleteEmptyFiledFolders = ConfigData.KeyValuePairs[ConfigFileKey.DeleteEmptyFiledFolders.ToString()];
				EnableSearch = ConfigData.KeyValuePairs[ConfigFileKey.EnableSearch.ToString()];
				SearchOnlyUsedLocations = ConfigData.KeyValuePairs[ConfigFileKey.SearchOnlyUsedLocations.ToString()];
				DisableSearchDeleteOption = ConfigData.KeyValuePairs[ConfigFileKey.DisableSearchDeleteOption.ToString()];
				DisableSearchMoveToOption = ConfigData.KeyValuePairs[ConfigFileKey.DisableSearchMoveToOption.ToString()];
				// The key member is spelled AttFilenamePattern, with a lower-case n, while the
				// property uses FileName; the same holds for the two patterns below.
				AttFileNamePattern = ConfigData.KeyValuePairs[ConfigFileKey.AttFilenamePattern.ToString()];
				ReceivedFileNamePattern = ConfigData.KeyValuePairs[ConfigFileKey.ReceivedFilenamePattern.ToString()];
				SentFileNamePattern = ConfigData.KeyValuePairs[ConfigFileKey.SentFilenamePattern.ToString()];
				ReviewStampPattern = ConfigData.KeyValuePairs[ConfigFileKey.ReviewStampPattern.ToString()];
				CalendarFileNamePattern = ConfigData.KeyValuePairs[ConfigFileKey.CalendarFileNamePattern.ToString()];
				// The key member AlwaysFilewithAdvancedFilingDialog differs in case from the
				// property it fills.
				AlwaysFileWithAdvancedFilingDialog = ConfigData.KeyValuePairs[ConfigFileKey.AlwaysFilewithAdvancedFilingDialog.ToString()];
				ForceFilingOptions = ConfigData.KeyValuePairs[ConfigFileKey.ForceFilingOptions.ToString()];
				EnforceFiling = ConfigData.KeyValuePairs[ConfigFileKey.EnforceFiling.ToString()];
				// The key member is UTCFilingTime; the property is UtcFilingTime.
				UtcFilingTime = ConfigData.KeyValuePairs[ConfigFileKey.UTCFilingTime.ToString()];
				ConversationHistoryFilingPrompt = ConfigData.KeyValuePairs[ConfigFileKey.ConversationHistoryFilingPrompt.ToString()];
				ShowCollectionInQuickFileMenu = ConfigData.KeyValuePairs[ConfigFileKey.ShowCollectionInQuickFileMenu.ToString()];
				DefaultPathType = ConfigData.KeyValuePairs[ConfigFileKey.DefaultPathType.ToString()];
				EnableFileSystemReadOnlyAttribute = ConfigData.KeyValuePairs[ConfigFileKey.EnableFileSystemReadOnlyAttribute.ToString()];
				DiscoverFileSystemLocations = ConfigData.KeyValuePairs[ConfigFileKey.DiscoverFileSystemLocations.ToString()];
				// Goes through a helper instead of a plain lookup, because the stored categories
				// string is normalised and written back before it is exposed.
				FilingCategories = GetFilingCategoriesKeyValuePair();
				// The property ReleaseNetworkKeyOnExit is filled from the ReleaseNetworkKey entry.
				ReleaseNetworkKeyOnExit = ConfigData.KeyValuePairs[ConfigFileKey.ReleaseNetworkKey.ToString()];
				SharePointBrowserSites = ConfigData.KeyValuePairs[ConfigFileKey.SharePointBrowserSites.ToString()];
				AllowSharePointFiling = ConfigData.KeyValuePairs[ConfigFileKey.AllowSharePointFiling.ToString()];
				AllowSharePointIndexing = ConfigData.KeyValuePairs[ConfigFileKey.AllowSharePointIndexing.ToString()];
				DiscoverTeamsLocations = ConfigData.KeyValuePairs[ConfigFileKey.DiscoverTeamsLocations.ToString()];
				CreateTeamsEmailsFolder = ConfigData.KeyValuePairs[ConfigFileKey.CreateTeamsEmailsFolder.ToString()];
				CreateTeamsChannelFolder = ConfigData.KeyValuePairs[ConfigFileKey.CreateTeamsChannelFolder.ToString()];
				EnableCloudLocationsSync = ConfigData.KeyValuePairs[ConfigFileKey.EnableCloudLocationsSync.ToString()];
				EnableSharePointBrowser = ConfigData.KeyValuePairs[ConfigFileKey.EnableSharePointBrowser.ToString()];
				DiscoverSharePointLocations = ConfigData.KeyValuePairs[ConfigFileKey.DiscoverSharePointLocations.ToString()];
				EnableCheckForUpdates = ConfigData.KeyValuePairs[ConfigFileKey.EnableCheckForUpdates.ToString()];
				EnableUpdateSilently = ConfigData.KeyValuePairs[ConfigFileKey.EnableUpdateSilently.ToString()];
				ShowCheckForUpdates = ConfigData.KeyValuePairs[ConfigFileKey.ShowCheckForUpdates.ToString()];
				AllowUnpromptedUpdates = ConfigData.KeyValuePairs[ConfigFileKey.AllowUnpromptedUpdates.ToString()];
				EnableViewPointDescription = ConfigData.KeyValuePairs[ConfigFileKey.EnableViewPointDescription.ToString()];
				AllowViewPointIndexing = ConfigData.KeyValuePairs[ConfigFileKey.AllowViewPointIndexing.ToString()];
				DiscoverViewPointLocations = ConfigData.KeyValuePairs[ConfigFileKey.DiscoverViewPointLocations.ToString()];
				AllowViewPointFiling = ConfigData.KeyValuePairs[ConfigFileKey.AllowViewPointFiling.ToString()];
				StatusForViewPoint = ConfigData.KeyValuePairs[ConfigFileKey.StatusForViewPoint.ToString()];
				ViewPointEmailsFolderName = ConfigData.KeyValuePairs[ConfigFileKey.ViewPointEmailsFolderName.ToString()];
				ViewPointDiscoveryMaxLevel = ConfigData.KeyValuePairs[ConfigFileKey.ViewPointDiscoveryMaxLevel.ToString()];
				AllowQeepFiling = ConfigData.KeyValuePairs[ConfigFileKey.AllowQeepFiling.ToString()];
				DiscoverSynergyLocations = ConfigData.KeyValuePairs[ConfigFileKey.DiscoverSynergyLocations.ToString()];
				SynergyEmailsFolderName = ConfigData.KeyValuePairs[ConfigFileKey.SynergyEmailsFolderName.ToString()];
				AllowSynergyFiling = ConfigData.KeyValuePairs[ConfigFileKey.AllowSynergyFiling.ToString()];
				AllowSynergyIndexing = ConfigData.KeyValuePairs[ConfigFileKey.AllowSynergyIndexing.ToString()];
				DiscoverQuatatorLocations = ConfigData.KeyValuePairs[ConfigFileKey.DiscoverQuatatorLocations.ToString()];
				QuatatorEmailsFolderName = ConfigData.KeyValuePairs[ConfigFileKey.QuatatorEmailsFolderName.ToString()];
				AllowQuatatorFiling = ConfigData.KeyValuePairs[ConfigFileKey.AllowQuatatorFiling.ToString()];
				AllowQuatatorIndexing = ConfigData.KeyValuePairs[ConfigFileKey.AllowQuatatorIndexing.ToString()];
				DiscoverProcoreLocations = ConfigData.KeyValuePairs[ConfigFileKey.DiscoverProcoreLocations.ToString()];
				ProcoreEmailsFolderName = ConfigData.KeyValuePairs[ConfigFileKey.ProcoreEmailsFolderName.ToString()];
				ProcoreDiscoveryMaxLevel = ConfigData.KeyValuePairs[ConfigFileKey.ProcoreDiscoveryMaxLevel.ToString()];
				AllowProcoreFiling = ConfigData.KeyValuePairs[ConfigFileKey.AllowProcoreFiling.ToString()];
				AllowProcoreIndexing = ConfigData.KeyValuePairs[ConfigFileKey.AllowProcoreIndexing.ToString()];
				AllowProjectWiseFiling = ConfigData.KeyValuePairs[ConfigFileKey.AllowProjectWiseFiling.ToString()];
				AllowProjectWiseIndexing = ConfigData.KeyValuePairs[ConfigFileKey.AllowProjectWiseIndexing.ToString()];
				DiscoverProjectWiseLocations = ConfigData.KeyValuePairs[ConfigFileKey.DiscoverProjectWiseLocations.ToString()];
				ProjectWiseEmailsFolderName = ConfigData.KeyValuePairs[ConfigFileKey.ProjectWiseEmailsFolderName.ToString()];
				ProjectWiseDataSource = ConfigData.KeyValuePairs[ConfigFileKey.ProjectWiseDataSource.ToString()];
				DiscoverHuddleLocations = ConfigData.KeyValuePairs[ConfigFileKey.DiscoverHuddleLocations.ToString()];
				HuddleEmailsFolderName = ConfigData.KeyValuePairs[ConfigFileKey.HuddleEmailsFolderName.ToString()];
				AllowHuddleFiling = ConfigData.KeyValuePairs[ConfigFileKey.AllowHuddleFiling.ToString()];
				AllowHuddleIndexing = ConfigData.KeyValuePairs[ConfigFileKey.AllowHuddleIndexing.ToString()];
				HuddleClientId = ConfigData.KeyValuePairs[ConfigFileKey.HuddleClientId.ToString()];
				DiscoverOneDriveLocations = ConfigData.KeyValuePairs[ConfigFileKey.DiscoverOneDriveLocations.ToString()];
				CreateOneDriveEmailsFolderAndPersonalSubfolder = ConfigData.KeyValuePairs[ConfigFileKey.CreateOneDriveEmailsFolderAndPersonalSubfolder.ToString()];
				DisableEditingSharedConfigPath = ConfigData.KeyValuePairs[ConfigFileKey.DisableEditingSharedConfigPath.ToString()];
				// Runs inside the same try, so a failure here, such as an unparsable legacy value,
				// is logged by the catch below like any lookup failure.
				CheckForSpecialInitialisation();
			}
			catch (Exception ex)
			{
				// The exception is swallowed after logging. A caller only sees the failure as
				// properties that are null or left over from an earlier load.
				PreferencesLogger.Instance.Log("Problem occured while trying to load key values in Final data class", ex, ReportLevelType.Error);
			}
		}

		/// <summary>
		/// Derives AfterFilingOption and, for non-external installations,
		/// TenantSiteForSharePointBrowser. It writes each derived pair back through
		/// ConfigData.AddOrUpdateConfigItem. The after-filing step runs first, so a failure there
		/// skips the tenant step.
		/// </summary>
		private static void CheckForSpecialInitialisation()
		{
			// This is the current key for the after-filing choice. The name "DeleteOriginalMsg"
			// below is used only when this key is absent or holds an empty value.
			string afterFilingOptionOldKey = ConfigFileKey.AfterFilingOption.ToString();
			// Missing and empty are handled the same way. A key that is present but has a null or
			// empty Value still triggers the fallback path.
			if (!ConfigData.KeyValuePairs.ContainsKey(afterFilingOptionOldKey) ||
				string.IsNullOrEmpty(ConfigData.KeyValuePairs[afterFilingOptionOldKey].Value))
			{
				// A literal string, not a ConfigFileKey member, so this key is checked by
				// ContainsKey before it is read.
				string afterFilingOptionClassicKey = "DeleteOriginalMsg";
				if (!ConfigData.KeyValuePairs.ContainsKey(afterFilingOptionClassicKey))
				{
					// With neither key usable, the option defaults to "Move", not flagged for
					// update and not locked.
					AfterFilingOption = new ConfigKeyValuePair(
						ConfigFileKey.AfterFilingOption.ToString(),
						"Move",
						isUpdateNeeded: false,
						isLocked: false);
				}
				else
				{
					ConfigKeyValuePair classicKeyValuePair = ConfigData.KeyValuePairs[afterFilingOptionClassicKey];
					// int.Parse throws on a null, empty or non-numeric value. That exception
					// reaches Initialize's catch, leaving AfterFilingOption unassigned and
					// skipping the tenant-site step.
					var drFilingOptionValue = int.Parse(classicKeyValuePair.Value);
					// Only zero maps to "AddFileStamp"; every other integer maps to "Delete". For
					// example, "0" gives "AddFileStamp", while "1" or "-2" gives "Delete".
					string afterFilingOptionValue = drFilingOptionValue == 0 ? "AddFileStamp" : "Delete";
					// The new pair is stored under the current key but keeps the update and lock
					// flags of the "DeleteOriginalMsg" entry.
					AfterFilingOption= new ConfigKeyValuePair(
						afterFilingOptionOldKey,
						afterFilingOptionValue,
						classicKeyValuePair.IsUpdateNeeded,
						classicKeyValuePair.IsLocked);
				}

				// Passes the derived pair to ConfigData under the current key. This is done for
				// both the default and the converted value, but not when the current key already
				// had a value.
				ConfigData.AddOrUpdateConfigItem(ConfigFileKey.AfterFilingOption.ToString(), AfterFilingOption);
			}
			else
			{
				// A non-empty stored value is used as it is, with no check that it is one of the
				// values produced above.
				AfterFilingOption = ConfigData.KeyValuePairs[afterFilingOptionOldKey];
			}

			// The initial true is always overwritten inside the using block. If constructing
			// InstallationIdentification throws, the exception propagates to Initialize's catch
			// instead of falling back to this value.
			bool isInstallationExternal = true;
			// The using block disposes the identification object right after its one flag is read.
			using (Common.Registry.InstallationIdentification instIdent = new Common.Registry.InstallationIdentification())
			{
				isInstallationExternal = instIdent.InstallationExternal;
			}
			// External installations take the stored tenant-site entry unchanged and write nothing
			// back.
			if (isInstallationExternal)
			{
				TenantSiteForSharePointBrowser = ConfigData.KeyValuePairs[ConfigFileKey.TenantSiteForSharePointBrowser.ToString()];
			}
			else
			{
				// The stored entry must exist: a missing TenantSiteForSharePointBrowser key throws
				// here, as it would in the external branch.
				ConfigKeyValuePair cyredorOnlySharePointTenantSetting =
					ConfigData.KeyValuePairs[ConfigFileKey.TenantSiteForSharePointBrowser.ToString()];
				string cyredorOnlyTenantSiteForSharePointBrowser = cyredorOnlySharePointTenantSetting.Value;
				// The fixed tenant address that non-external installations always end up including
				// in this setting.
				string cyredorSharePointTenantUrl = "https://tenant.sharepoint.example";
				if (!string.IsNullOrEmpty(cyredorOnlyTenantSiteForSharePointBrowser))
				{
					// Case-insensitive substring search, so the address is appended only once. A
					// stored "a,b" without it becomes "a,b," followed by the address, while a
					// value already containing it in any casing is left unchanged.
					if (cyredorOnlyTenantSiteForSharePointBrowser.IndexOf(cyredorSharePointTenantUrl, StringComparison.OrdinalIgnoreCase) < 0)
					{
						// The value is treated as a comma-separated list; no space is added before
						// the appended address.
						cyredorOnlyTenantSiteForSharePointBrowser += "," + cyredorSharePointTenantUrl;
					}
				}
				else
				{
					// A null or empty stored value is replaced by the fixed address alone, with no
					// leading comma.
					cyredorOnlyTenantSiteForSharePointBrowser = cyredorSharePointTenantUrl;
				}

				// The new pair keeps the stored entry's update and lock flags, so only the value
				// changes.
				TenantSiteForSharePointBrowser =
					new ConfigKeyValuePair(
						ConfigFileKey.TenantSiteForSharePointBrowser.ToString(),
						cyredorOnlyTenantSiteForSharePointBrowser,
						cyredorOnlySharePointTenantSetting.IsUpdateNeeded,
						cyredorOnlySharePointTenantSetting.IsLocked);
				// The combined value is handed back to ConfigData under the same key, so the
				// merged list is also visible to code that reads the dictionary.
				ConfigData.AddOrUpdateConfigItem(ConfigFileKey.TenantSiteForSharePointBrowser.ToString(), TenantSiteForSharePointBrowser);
			}
		}

		/// <summary>
		/// Initialize does not assign this property or the two below it, so each is null until some
		/// caller sets it through its public setter.
		/// </summary>
		public static ConfigKeyValuePair HighRankingThresholdValue
		{
			get;
			set;
		}

		public static ConfigKeyValuePair MidRankingThresholdValue
		{
			get;
			set;
		}

		public static ConfigKeyValuePair LowRankingThresholdValue
		{
			get;
			set;
		}

		/// <summary>
		/// Loaded by Initialize, but its setter is public, so other code can replace the loaded
		/// pair.
		/// </summary>
		public static ConfigKeyValuePair BestSuggestionThresholdValue
		{
			get;
			set;
		}

		/// <summary>
		/// From here on, most setters are private, so only this class can assign these properties
		/// after loading.
		/// </summary>
		public static ConfigKeyValuePair InboxFilingMessagesOlderThan
		{ get; private set; }

		public static ConfigKeyValuePair SentItemsFilingMessagesOlderThan
		{ get; private set; }

		public static ConfigKeyValuePair EnableInboxFolderAutoFiling
		{ get; private set; }

		public static ConfigKeyValuePair EnableSentItemsFolderAutoFiling
		{ get; private set; }

		public static ConfigKeyValuePair DoubleClickFiling
		{ get; private set; }

		public static ConfigKeyValuePair FilingPrompt
		{ get; private set; }

		public static ConfigKeyValuePair FileMessageBeingRepliedTo
		{ get; private set; }

		public static ConfigKeyValuePair CheckForMissingAttach
		{ get; private set; }

		public static ConfigKeyValuePair AttCheckLookFor
		{ get; private set; }

		/// <summary>
		/// Filled from the AttCheckDontLookFor key, not from a key spelled like this property.
		/// </summary>
		public static ConfigKeyValuePair AttCheckDoNotLookFor
		{ get; private set; }

		/// <summary>
		/// Not copied directly in Initialize. CheckForSpecialInitialisation sets it from the
		/// current key, from "DeleteOriginalMsg" or to the "Move" default.
		/// </summary>
		public static ConfigKeyValuePair AfterFilingOption
		{ get; private set; }

		public static ConfigKeyValuePair AddFiledCategory
		{ get; private set; }

		public static ConfigKeyValuePair MarkMsgReviewed
		{ get; private set; }

		public static ConfigKeyValuePair FileMessageWithAttachments
		{ get; private set; }

		public static ConfigKeyValuePair FileMessageAndCopyAttachments
		{ get; private set; }

		public static ConfigKeyValuePair NotifyParticipants
		{ get; private set; }

		public static ConfigKeyValuePair FileAttachmentsOnly
		{ get; private set; }

		public static ConfigKeyValuePair FileMessageAndMoveAttachments
		{ get; private set; }

		public static ConfigKeyValuePair FileMessageWithOutAttachments
		{ get; private set; }

		public static ConfigKeyValuePair DefaultAttachmentFilingOption
		{ get; private set; }

		public static ConfigKeyValuePair FileAttSeparate
		{ get; private set; }

		public static ConfigKeyValuePair RemoveMsgAtt
		{ get; private set; }

		public static ConfigKeyValuePair SendLinkFont
		{ get; private set; }

		public static ConfigKeyValuePair SendLinkFontSize
		{ get; private set; }

		public static ConfigKeyValuePair DropFoldersEnable
		{ get; private set; }

		public static ConfigKeyValuePair DropFoldersPrefix
		{ get; private set; }

		public static ConfigKeyValuePair MaxDaysInboxFolderItems
		{ get; private set; }

		public static ConfigKeyValuePair MaxDaysSentItemsFolderItems
		{ get; private set; }

		public static ConfigKeyValuePair MaxDaysFiledItemsFolderItems
		{ get; private set; }

		public static ConfigKeyValuePair MaxDaysFiledFolderItems
		{ get; private set; }

		public static ConfigKeyValuePair MoveOldInboxFolderItems
		{ get; private set; }

		public static ConfigKeyValuePair MoveOldSentItemsFolderItems
		{ get; private set; }

		public static ConfigKeyValuePair MoveOldFiledItemsFolderItems
		{ get; private set; }

		public static ConfigKeyValuePair MoveOldFiledFolderItems
		{ get; private set; }

		public static ConfigKeyValuePair DeleteEmptyFiledFolders
		{ get; private set; }

		public static ConfigKeyValuePair EnableSearch
		{ get; private set; }

		public static ConfigKeyValuePair SearchOnlyUsedLocations
		{ get; private set; }

		public static ConfigKeyValuePair DisableSearchDeleteOption
		{ get; private set; }

		public static ConfigKeyValuePair DisableSearchMoveToOption
		{ get; private set; }

		public static ConfigKeyValuePair AttFileNamePattern
		{ get; private set; }

		public static ConfigKeyValuePair ReceivedFileNamePattern
		{ get; private set; }

		public static ConfigKeyValuePair SentFileNamePattern
		{ get; private set; }

		public static ConfigKeyValuePair CalendarFileNamePattern
		{ get; private set; }

		public static ConfigKeyValuePair ReviewStampPattern
		{ get; private set; }

		public static ConfigKeyValuePair AlwaysFileWithAdvancedFilingDialog
		{ get; private set; }

		public static ConfigKeyValuePair ForceFilingOptions
		{ get; private set; }

		public static ConfigKeyValuePair EnforceFiling
		{ get; private set; }

		public static ConfigKeyValuePair UtcFilingTime
		{ get; private set; }

		public static ConfigKeyValuePair ShowCollectionInQuickFileMenu
		{ get; private set; }

		public static ConfigKeyValuePair ConversationHistoryFilingPrompt
		{ get; private set; }

		public static ConfigKeyValuePair MeetingRequestandResponseFilingPrompt
		{ get; private set; }
		public static ConfigKeyValuePair FilingPromptOnCloseInspector
		{ get; private set; }

		public static ConfigKeyValuePair DefaultPathType
		{ get; private set; }

		public static ConfigKeyValuePair EnableFileSystemReadOnlyAttribute
		{ get; private set; }

		public static ConfigKeyValuePair DiscoverFileSystemLocations
		{ get; private set; }

		/// <summary>
		/// Returned by GetFilingCategoriesKeyValuePair, so its value is the trimmed, comma-joined
		/// form, not the raw stored text.
		/// </summary>
		public static ConfigKeyValuePair FilingCategories
		{ get; private set; }

		/// <summary>
		/// Loaded from the ReleaseNetworkKey entry despite the longer property name.
		/// </summary>
		public static ConfigKeyValuePair ReleaseNetworkKeyOnExit
		{ get; private set; }

		/// <summary>
		/// For non-external installations this holds a newly built pair whose value always includes
		/// the fixed tenant address.
		/// </summary>
		public static ConfigKeyValuePair TenantSiteForSharePointBrowser
		{ get; private set; }

		public static ConfigKeyValuePair SharePointBrowserSites
		{ get; private set; }

		public static ConfigKeyValuePair EnableCheckForUpdates
		{ get; private set; }

		public static ConfigKeyValuePair EnableUpdateSilently
		{ get; private set; }

		public static ConfigKeyValuePair ShowCheckForUpdates
		{ get; private set; }

		public static ConfigKeyValuePair AllowUnpromptedUpdates
		{ get; private set; }

		public static ConfigKeyValuePair AllowSharePointFiling
		{ get; private set; }

		public static ConfigKeyValuePair AllowSharePointIndexing
		{ get; private set; }

		public static ConfigKeyValuePair DiscoverTeamsLocations
		{ get; private set; }

		public static ConfigKeyValuePair DiscoverSharePointLocations
		{ get; private set; }

		public static ConfigKeyValuePair CreateTeamsEmailsFolder
		{ get; private set; }

		public static ConfigKeyValuePair CreateTeamsChannelFolder
		{ get; private set; }

		public static ConfigKeyValuePair EnableCloudLocationsSync
		{ get; private set; }

		public static ConfigKeyValuePair EnableSharePointBrowser
		{ get; private set; }

		public static ConfigKeyValuePair EnableViewPointDescription
		{ get; private set; }

		public static ConfigKeyValuePair AllowViewPointIndexing
		{ get; private set; }

		public static ConfigKeyValuePair DiscoverViewPointLocations
		{ get; private set; }

		public static ConfigKeyValuePair AllowViewPointFiling
		{ get; private set; }

		public static ConfigKeyValuePair StatusForViewPoint
		{ get; private set; }

		public static ConfigKeyValuePair AllowQeepFiling { get; private set; }

		public static ConfigKeyValuePair DiscoverSynergyLocations
		{ get; private set; }

		public static ConfigKeyValuePair SynergyEmailsFolderName
		{ get; private set; }

		public static ConfigKeyValuePair AllowSynergyFiling
		{ get; private set; }

		public static ConfigKeyValuePair AllowSynergyIndexing
		{ get; private set; }

		public static ConfigKeyValuePair DiscoverQuatatorLocations
		{ get; private set; }

		public static ConfigKeyValuePair QuatatorEmailsFolderName
		{ get; private set; }

		public static ConfigKeyValuePair AllowQuatatorFiling
		{ get; private set; }

		public static ConfigKeyValuePair AllowQuatatorIndexing
		{ get; private set; }

		public static ConfigKeyValuePair DiscoverProcoreLocations
		{ get; private set; }

		public static ConfigKeyValuePair ProcoreEmailsFolderName
		{ get; private set; }

		public static ConfigKeyValuePair ProcoreDiscoveryMaxLevel
		{ get; private set; }

		public static ConfigKeyValuePair AllowProcoreFiling
		{ get; private set; }

		public static ConfigKeyValuePair AllowProcoreIndexing
		{ get; private set; }

		public static ConfigKeyValuePair AllowProjectWiseFiling
		{ get; private set; }

		public static ConfigKeyValuePair AllowProjectWiseIndexing
		{ get; private set; }

		public static ConfigKeyValuePair DiscoverProjectWiseLocations
		{ get; private set; }

		public static ConfigKeyValuePair ProjectWiseEmailsFolderName
		{ get; private set; }

		public static ConfigKeyValuePair ProjectWiseDataSource
		{ get; private set; }

		public static ConfigKeyValuePair DiscoverOneDriveLocations
		{ get; private set; }

		public static ConfigKeyValuePair CreateOneDriveEmailsFolderAndPersonalSubfolder
		{ get; private set; }

		public static ConfigKeyValuePair ViewPointEmailsFolderName { get; private set; }

		/// <summary>
		/// The setter is internal, unlike its neighbours, so other code in the same assembly may
		/// replace this pair.
		/// </summary>
		public static ConfigKeyValuePair ViewPointDiscoveryMaxLevel { get; internal set; }

		public static ConfigKeyValuePair DisableEditingSharedConfigPath
		{ get; private set; }

		public static ConfigKeyValuePair DiscoverHuddleLocations
		{ get; private set; }

		public static ConfigKeyValuePair HuddleEmailsFolderName
		{ get; private set; }

		public static ConfigKeyValuePair HuddleClientId
		{ get; private set; }

		public static ConfigKeyValuePair AllowHuddleFiling
		{ get; private set; }

		public static ConfigKeyValuePair AllowHuddleIndexing
		{ get; private set; }

		/// <summary>
		/// Normalises the stored categories string in place and returns the stored entry itself.
		/// The returned pair and the dictionary's pair are therefore the same object, and later
		/// changes to one show in the other.
		/// </summary>
		private static ConfigKeyValuePair GetFilingCategoriesKeyValuePair()
		{
			// The Categories key must exist, or the indexer throws before any normalising happens.
			string filingCategoryValues = ConfigData.KeyValuePairs[ConfigFileKey.Categories.ToString()].Value;

			// Null, empty and whitespace-only values all take the else branch and are stored as an
			// empty string.
			if (!string.IsNullOrWhiteSpace(filingCategoryValues))
			{
				// RemoveEmptyEntries drops only zero-length pieces. For " a, ,b ,," it yields "
				// a", " " and "b ", so whitespace pieces still need the check after trimming.
				string[] filingCategoriesList = filingCategoryValues.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				string builderFilingCategories = string.Empty;

				foreach (string catg in filingCategoriesList)
				{
					// Trimming here lets " a" and "b " from the example above become "a" and "b".
					string cat = catg.Trim();

					// A piece that was only spaces trims to empty and is skipped. This keeps the
					// example above from producing "a,,b".
					if (!string.IsNullOrEmpty(cat))
					{
						// The first kept piece starts the string, so the result never begins with
						// a comma.
						if (string.IsNullOrEmpty(builderFilingCategories))
						{
							builderFilingCategories = cat;
						}
						else
						{
							// Later pieces are joined with a bare comma, so " a, ,b ,," ends up as
							// "a,b".
							builderFilingCategories = builderFilingCategories + "," + cat;
						}
					}
				}

				// Writes the cleaned string into the dictionary's own entry, so ConfigData also
				// sees the normalised form.
				ConfigData.KeyValuePairs[ConfigFileKey.Categories.ToString()].Value = builderFilingCategories;
			}
			else
			{
				// Stores an empty string instead of keeping null or whitespace, so readers of
				// Value do not meet null here.
				ConfigData.KeyValuePairs[ConfigFileKey.Categories.ToString()].Value = string.Empty;
			}

			// Reads the entry again by key instead of building a new pair, so its flags are kept
			// as they were stored.
			return ConfigData.KeyValuePairs[ConfigFileKey.Categories.ToString()];
		}
	}
}
