/*
 * Defines 63 named constants, numbered 0 to 62 without gaps, for messages about window and grid
 * events, location filtering and selection, filing mode, attachment options and settings read from
 * or written to the registry. Every value is explicit, so a new member needs its own unused
 * number.
 */
namespace Pellenex.ValvaRo.FilingUI.Model
{
    /// <summary>
    /// This enum is used to refer to MediatorMessages
    /// </summary>
    public enum MediatorMessages
    {
        /// <summary>
        /// Reusing an existing number for a new member would make the two equal, so a switch or
        /// comparison could not tell them apart.
        /// </summary>
        GetSettingsFromRegistry = 0,
        GetAttachmentWindowSizeFromRegistry = 1,
        InvokeCloseWindow = 2,
        InvokeDataGridGotKeyboardFocus = 3,
        InvokeDataGridLoaded = 4,
        InvokeDataGridRowDoubleClick = 5,
        InvokeExploreFolder = 6,
        InvokeFileSelectedMessages = 7,
        InvokeFilterLocations = 8,
        InvokeHelpLink = 9,
        InvokeOpenLocations = 10,
        InvokeOpenLocationsTool = 11,
        InvokeOpenSingleLocations = 12,
        InvokePreviewKeyDownCommand = 13,
        InvokePreviewMouseDownCommand = 14,
        InvokeRemoveFromSuggestedList = 15,
        InvokeRequestBringIntoView = 16,
        InvokeScrollChangedCommand = 17,
        InvokeSetFilingMode = 18,
        InvokeSetIsNowSentItem = 19,
        InvokeSetLocationUsability = 20,
        InvokeWindowSourceInitialized = 21,
        InvokeLocationCheckBoxCommand = 22,
        MultiSelectModeChanged = 23,
        InvokeRemoveLocationFromSelection = 24,
        LocationsColumnFilterChanged = 25,
        LocationsFilterChanged = 26,
        OpenReloadOrCancelWindow = 27,
        PopulateTagItems = 28,
        RaiseRefreshFilingLocations = 29,
        RaiseSetCollectionsColumnWidthInRegistry = 30,
        RaiseSetDescriptionColumnWidthInRegistry = 31,
        RaiseSetOptionsExpanded = 32,
        RaiseSetOptionsMembersStatusInRegistry = 33,
        RaiseSetRibbonMinimizedInRegistry = 34,
        RaiseSetValuesInRegistry = 35,
        RaiseSetWindowHeightInRegistry = 36,
        RaiseSetWindowWidthInRegistry = 37,
        RaiseSetDefaultAttachmentOption = 38,
        RaiseAttachmentOptionChange = 39,
        RaiseDisableFiling = 40,
        RefreshLocationsOnStatusChange = 41,
        ReloadWindowClose = 42,
        /// <summary>
        /// The FromRegistry and InRegistry members for one setting have distinct values, so a
        /// comparison against one never matches the other.
        /// </summary>
        SetAttachmentWindowSizeFromRegistry = 43,
        SetAttachmentWindowSizeInRegistry = 44,
        SetCollectionsColumnWidthFromRegistry = 45,
        SetCollectionsColumnWidthInRegistry = 46,
        SetDescriptionColumnWidthFromRegistry = 47,
        SetDescriptionColumnWidthInRegistry = 48,
        SetFileButtonText = 49,
        SetOptionsAttachmentsExpandedFromRegistry = 50,
        SetOptionsAttachmentsExpandedInRegistry = 51,
        SetOptionsExpandedFromRegistry = 52,
        SetOptionsExpandedInRegistry = 53,
        SetOptionsMessageExpandedFromRegistry = 54,
        SetOptionsMessageExpandedInRegistry = 55,
        SetRibbonMinimizedFromRegistry = 56,
        SetRibbonMinimizedInRegistry = 57,
        SetWindowHeightFromRegistry = 58,
        SetWindowHeightInRegistry = 59,
        SetWindowWidthFromRegistry = 60,
        SetWindowWidthInRegistry = 61,
        /// <summary>
        /// Last member at 62; new members continue from 63 to keep values unique.
        /// </summary>
        WindowActualWidthModified = 62
    }
}
