/*
 * Builds the XML for Outlook ribbon dynamic menus: a quick-file menu, a filed-location menu and a
 * search menu, each returned as the OuterXml of a root menu element. Each public method first
 * reloads and clamps the menu size and text length limits from UserSettings into static fields. It
 * then wraps the selection in a MessagesProcessor and calls private builders that append
 * separators and buttons in a fixed order, so call order decides menu order. The builders share
 * one static XmlDocument as an element factory and read the static label settings through GetLabel
 * and the truncation extensions. Any COM, SQLite or other exception is caught at the public level,
 * logged, and shown as a disabled button.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Cyredor.DmLib.Clr;
using ValvaRo.Telemetry;
using Common.Registry;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.CacheFiler;
using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;
using Pellenex.ValvaRo.Locations;
using ValvaRo.Search.Utilities;
using Pellenex.ValvaRo.StoresDb;
using Pellenex.ValvaRo.Text;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Pellenex.ValvaRo.FilingUI.Model
{
    public static class QuickFileHelper
    {
        /// <summary>
        /// Serves only as the factory for every element built here; the elements are never attached
        /// to this document, and each menu is returned through its root element's OuterXml.
        /// </summary>
        private static XmlDocument xmlDoc = new XmlDocument();
        /// <summary>
        /// Caps how many Used recent locations a Recently Used group shows. This value and the
        /// string limit below are overwritten at the start of each public menu method, so their
        /// starting values hold only until the first call.
        /// </summary>
        private static int dynamicMenuGroupMaxSize = 6;
        /// <summary>
        /// Maximum characters for labels before TruncateInTheRight appends dots, and for screen
        /// tips before TruncateInTheMiddle shortens them.
        /// </summary>
        private static int dynamicMenuStringMaxLength = 120;
        /// <summary>
        /// Static value exposed through EmailsLimitforContentSuggestions; within this class it
        /// changes only through that setter.
        /// </summary>
        private static int emailsLimitforContentSuggestions = 5;
        /// <summary>
        /// Decides in GetLabel whether the collection name precedes the description; the menu
        /// methods copy it from UserSettings before building location buttons.
        /// </summary>
        private static Boolean showCollectionInQuickFileMenu = false;

        /// <summary>
        /// Static and shared by all callers; each public menu method assigns it from
        /// GetUserSettingForMenuGroupSizeLimit, so a value set from outside lasts only until the
        /// next menu is built.
        /// </summary>
        public static int DynamicMenuGroupMaxSize
        {
            get
            {
                return ((QuickFileHelper.dynamicMenuGroupMaxSize));
            }
            set
            {
                {
                    QuickFileHelper.dynamicMenuGroupMaxSize = value;
                }
            }
        }

        /// <summary>
        /// Get and set go straight to the static field, with no range check.
        /// </summary>
        public static int EmailsLimitforContentSuggestions
        {
            get
            {
                return ((QuickFileHelper.emailsLimitforContentSuggestions));
            }
            set
            {
                {
                    QuickFileHelper.emailsLimitforContentSuggestions = value;
                }
            }
        }

        /// <summary>
        /// Builds the search menu. If the processor holds no messages, the menu shows the Custom
        /// search buttons and the Recently Used search locations. Otherwise Suggested Locations
        /// come before the recent ones and the By Content buttons after them.
        /// </summary>
        public static string GetSearchDynamicMenuXml(ObservableCollection<Object> selectedItems, RibbonMode ribbonMode)
        {
            // Limits are reloaded on every call, so a changed setting takes effect the next time
            // the menu opens; GetLabel and the truncation calls in the builders read these static
            // values.
            DynamicMenuGroupMaxSize = GetUserSettingForMenuGroupSizeLimit();
            dynamicMenuStringMaxLength = GetUserSettingForMenuStringLengthLimit();

            // Create root <menu> node
            XmlElement xmlMenu = xmlDoc.CreateElement("menu");

            // Explorer and Inspector ribbons get different customUI namespace values on the root;
            // any other mode leaves the root without an xmlns attribute.
            if (ribbonMode == RibbonMode.Explorer)
            {
                xmlMenu.SetAttribute(
                    "xmlns", "http://schemas.microsoft.com/office/2009/07/customui");
            }
            else if (ribbonMode == RibbonMode.Inspector)
            {
                xmlMenu.SetAttribute(
                    "xmlns", "http://schemas.microsoft.com/office/2006/01/customui");
            }

            // Builders append straight into xmlMenu, so if one throws, whatever it and earlier
            // builders appended stays in the menu and the catch adds the disabled button after it.
            try
            {
                bool isItemFiled = false;
                bool allowedMailItemOnly = true;

                // The processor is created with isItemFiled false and mail items only; the search
                // builders then read its SearchMenuLocationManager and FilingMailItems.
                Communicator communicator = new Communicator();
                MessagesProcessor messageProcessor = new MessagesProcessor(
                    selectedItems,
                    communicator,
                    isItemFiled,
                    allowedMailItemOnly);

                // A MessagesCount of zero covers an empty selection and any selection from which
                // the processor kept no messages.
                if (messageProcessor.MessagesCount == 0)
                {
                    // Set before any builder runs because GetLabel reads it for every location
                    // label.
                    showCollectionInQuickFileMenu = UserSettings.ShowCollectionInQuickFileMenu;
                    BuildSearchWithOptionsXML(xmlMenu, ribbonMode);
                    BuildSearchLastUsedLocationsXML(messageProcessor, xmlMenu, ribbonMode);
                }
                else
                {
                    showCollectionInQuickFileMenu = UserSettings.ShowCollectionInQuickFileMenu;
                    BuildSearchWithOptionsXML(xmlMenu, ribbonMode);
                    // Call order is menu order: Custom search, Suggested, Recently Used, then By
                    // Content.
                    BuildSearchSuggestedLocationsXML(messageProcessor, xmlMenu, ribbonMode);
                    BuildSearchLastUsedLocationsXML(messageProcessor, xmlMenu, ribbonMode);
                    BuildSearchByContentLocationsXML(messageProcessor, xmlMenu, ribbonMode);
                }
            }
            catch (COMException e)
            {
                // Parsing with the hex style keeps the 32-bit pattern, so these high-bit codes
                // come out negative and compare directly with the signed ErrorCode.
                int mailItemGoneException = int.Parse("8004010A", System.Globalization.NumberStyles.HexNumber);
                int notFoundException = int.Parse("8004010F", System.Globalization.NumberStyles.HexNumber);

                // Only these two codes get the moved-or-deleted message; every other COM error
                // falls back to the generic error text.
                if (e.ErrorCode == mailItemGoneException || e.ErrorCode == notFoundException)
                {
                    // Display a grayed out button instead of the dynamic menu
                    XmlElement disabledButton = BuildDisabledButton(Properties.Resources.ItemMovedOrDeleted);
                    xmlMenu.AppendChild(disabledButton);
                }
                else
                {
                    // Display a grayed out button instead of the dynamic menu
                    XmlElement disabledButton = BuildDisabledButton(Properties.Resources.UnknownExceptionError);
                    xmlMenu.AppendChild(disabledButton);
                }

                ManagedAddInLogger.Instance.Log("COMException occurred", e, ReportLevelType.Error);
            }
            catch (SQLiteException e)
            {
                // SQLite errors are logged with their numeric error code in the message text,
                // formatted with the current culture.
                XmlElement disabledButton = BuildDisabledButton(Properties.Resources.UnknownExceptionError);
                xmlMenu.AppendChild(disabledButton);

                ManagedAddInLogger.Instance.Log(
                    "SQLiteException occurred. Error code = " + e.ErrorCode.ToString(System.Globalization.CultureInfo.CurrentCulture),
                    e,
                    ReportLevelType.Error);
            }
            catch (Exception e)
            {
                // Display a grayed out button instead of the dynamic menu
                XmlElement disabledButton = BuildDisabledButton(Properties.Resources.UnknownExceptionError);
                xmlMenu.AppendChild(disabledButton);

                ManagedAddInLogger.Instance.Log("Unhandled exception occurred.", e, ReportLevelType.Error);
            }

            // Return a string version of the valid customUI content
            return xmlMenu.OuterXml;
        }

        /// <summary>
        /// Builds the menu that shows where the selected mail is filed. With no messages it shows
        /// one of two warnings, chosen by ItemsFromAllowedMailBox. Otherwise BuildFiledLocationsXML
        /// adds at most a separator and one entry, and may add nothing, leaving an empty menu.
        /// </summary>
        public static string GetFiledLocationDynamicMenuXml(ObservableCollection<Object> selectedItems, RibbonMode ribbonMode)
        {
            DynamicMenuGroupMaxSize = GetUserSettingForMenuGroupSizeLimit();
            dynamicMenuStringMaxLength = GetUserSettingForMenuStringLengthLimit();

            // Create root <menu> node
            XmlElement xmlMenu = xmlDoc.CreateElement("menu");

            if (ribbonMode == RibbonMode.Explorer)
            {
                xmlMenu.SetAttribute(
                    "xmlns", "http://schemas.microsoft.com/office/2009/07/customui");
            }
            else if (ribbonMode == RibbonMode.Inspector)
            {
                xmlMenu.SetAttribute(
                    "xmlns", "http://schemas.microsoft.com/office/2006/01/customui");
            }
            try
            {
                // isItemFiled is true here, unlike the search menu; the processor's
                // FilingDialogLocationManager later supplies AllLocations for matching the filed
                // GUID.
                bool isItemFiled = true;
                bool allowedMailItemOnly = true;
                Communicator communicator = new Communicator();
                MessagesProcessor messageProcessor = new MessagesProcessor(
                    selectedItems,
                    communicator,
                    isItemFiled,
                    allowedMailItemOnly);

                if (messageProcessor.MessagesCount == 0)
                {
                    // True means the items came from an allowed mailbox but none qualified, so the
                    // no-selected-mails warning applies; false gives the not-allowed-mailbox
                    // warning.
                    if (messageProcessor.ItemsFromAllowedMailBox)
                    {
                        XmlElement disabledButton = BuildDisabledButton(addin.WARNING_FILING_NO_SELECTEDMAILS);
                        xmlMenu.AppendChild(disabledButton);
                    }
                    else
                    {
                        // Display a grayed out button instead of the dynamic menu
                        XmlElement disabledButton =
                            BuildDisabledButton(global::Pellenex.ValvaRo.FilingUI.Properties.Resources.WarningNotAllowedMailBoxItem);
                        xmlMenu.AppendChild(disabledButton);
                    }
                }
                else
                {
                    // Only this branch sets the flag, since the warning buttons use fixed text
                    // rather than GetLabel.
                    showCollectionInQuickFileMenu = UserSettings.ShowCollectionInQuickFileMenu;
                    BuildFiledLocationsXML(messageProcessor, xmlMenu, ribbonMode);
                }
            }
            catch (COMException e)
            {
                int mailItemGoneException = int.Parse("8004010A", System.Globalization.NumberStyles.HexNumber);
                int notFoundException = int.Parse("8004010F", System.Globalization.NumberStyles.HexNumber);

                if (e.ErrorCode == mailItemGoneException || e.ErrorCode == notFoundException)
                {
                    // Display a grayed out button instead of the dynamic menu
                    XmlElement disabledButton = BuildDisabledButton(Properties.Resources.ItemMovedOrDeleted);
                    xmlMenu.AppendChild(disabledButton);
                }
                else
                {
                    // Display a grayed out button instead of the dynamic menu
                    XmlElement disabledButton = BuildDisabledButton(Properties.Resources.UnknownExceptionError);
                    xmlMenu.AppendChild(disabledButton);
                }

                // Logged after the button is added, for both the listed and the other COM codes.
                ManagedAddInLogger.Instance.Log("COMException occurred", e, ReportLevelType.Error);
            }
            catch (SQLiteException e)
            {
                // Display error button
                XmlElement disabledButton = BuildDisabledButton(Properties.Resources.UnknownExceptionError);
                xmlMenu.AppendChild(disabledButton);

                ManagedAddInLogger.Instance.Log(
                    "SQLiteException occurred. Error code = " + e.ErrorCode.ToString(System.Globalization.CultureInfo.CurrentCulture),
                    e,
                    ReportLevelType.Error);
            }
            catch (Exception e)
            {
                // Display a grayed out button instead of the dynamic menu
                XmlElement disabledButton = BuildDisabledButton(Properties.Resources.UnknownExceptionError);
                xmlMenu.AppendChild(disabledButton);

                ManagedAddInLogger.Instance.Log("Unhandled exception occurred.", e, ReportLevelType.Error);
            }

            // Return a string version of the valid customUI content
            return xmlMenu.OuterXml;
        }

        /// <summary>
        /// Builds the quick-file menu. outlookMessagesSelected is a caller hint that only picks
        /// which warning an empty result shows. When messages are present, the menu lists
        /// Suggested, Recently Used and the sender-chosen location, then the Advanced options
        /// button.
        /// </summary>
        public static string GetDynamicMenuXml(ObservableCollection<Object> selectedItems, RibbonMode ribbonMode, bool outlookMessagesSelected)
        {
            DynamicMenuGroupMaxSize = GetUserSettingForMenuGroupSizeLimit();
            dynamicMenuStringMaxLength = GetUserSettingForMenuStringLengthLimit();

            // Create root <menu> node
            XmlElement xmlMenu = xmlDoc.CreateElement("menu");

            if (ribbonMode == RibbonMode.Explorer)
            {
                xmlMenu.SetAttribute(
                    "xmlns", "http://schemas.microsoft.com/office/2009/07/customui");
            }
            else if (ribbonMode == RibbonMode.Inspector)
            {
                xmlMenu.SetAttribute(
                    "xmlns", "http://schemas.microsoft.com/office/2006/01/customui");
            }

            try
            {
                // Same processor flags as the filed-location menu; its FilingDialogLocationManager
                // supplies the suggested, other and sender-chosen locations used below.
                bool isItemFiled = true;
                bool allowedMailItemOnly = true;

                Communicator communicator = new Communicator();
                MessagesProcessor messageProcessor = new MessagesProcessor(
                    selectedItems,
                    communicator,
                    isItemFiled,
                    allowedMailItemOnly);

                //If the selected item is not a email item, outlookMessagesSelected flag will be set to false.
                if (selectedItems.Count >= 1 && messageProcessor.MessagesCount == 0)
                {
                    // Trace: with two selected items and MessagesCount zero the flag becomes
                    // false, so the all-already-filed warning below can appear only when
                    // selectedItems is empty and the caller passed true.
                    outlookMessagesSelected = false;
                }

                if (messageProcessor.MessagesCount == 0)
                {
                    if (outlookMessagesSelected)
                    {
                        // Display a grayed out button instead of the dynamic menu
                        XmlElement disabledButton = BuildDisabledButton(addin.WARNING_ALL_CONVERSATION_MESSAGES_ALREADY_FILED);
                        xmlMenu.AppendChild(disabledButton);
                    }
                    else if (messageProcessor.ItemsFromAllowedMailBox)
                    {
                        // This warning is reached only when the hint is false and the items came
                        // from an allowed mailbox.
                        XmlElement disabledButton = BuildDisabledButton(addin.WARNING_FILING_NO_SELECTEDMAILS);
                        xmlMenu.AppendChild(disabledButton);
                    }
                    else
                    {
                        // Display a grayed out button instead of the dynamic menu
                        XmlElement disabledButton =
                            BuildDisabledButton(global::Pellenex.ValvaRo.FilingUI.Properties.Resources.WarningNotAllowedMailBoxItem);
                        xmlMenu.AppendChild(disabledButton);
                    }
                }
                else
                {
                    showCollectionInQuickFileMenu = UserSettings.ShowCollectionInQuickFileMenu;
                    // Suggested and Recently Used are appended first; BuildSenderChosenLocationXML
                    // then prepends its separator and button at the top, and the Advanced group is
                    // appended last, giving sender-chosen, suggested, recent, advanced.
                    BuildSuggestedLocationsXML(messageProcessor, xmlMenu, ribbonMode);
                    BuildLastUsedLocationsXML(messageProcessor, xmlMenu, ribbonMode);
                    BuildSenderChosenLocationXML(messageProcessor, xmlMenu, ribbonMode);
                    BuildFileWithOptionsXML(xmlMenu, ribbonMode);
                }
            }
            catch (COMException e)
            {
                int mailItemGoneException = int.Parse("8004010A", System.Globalization.NumberStyles.HexNumber);
                int notFoundException = int.Parse("8004010F", System.Globalization.NumberStyles.HexNumber);

                if (e.ErrorCode == mailItemGoneException || e.ErrorCode == notFoundException)
                {
                    // Display a grayed out button instead of the dynamic menu
                    XmlElement disabledButton = BuildDisabledButton(Properties.Resources.ItemMovedOrDeleted);
                    xmlMenu.AppendChild(disabledButton);
                }
                else
                {
                    // Display a grayed out button instead of the dynamic menu
                    XmlElement disabledButton = BuildDisabledButton(Properties.Resources.UnknownExceptionError);
                    xmlMenu.AppendChild(disabledButton);
                }

                ManagedAddInLogger.Instance.Log("COMException occurred", e, ReportLevelType.Error);
            }
            catch (SQLiteException e)
            {
                XmlElement disabledButton = BuildDisabledButton(Properties.Resources.UnknownExceptionError);
                xmlMenu.AppendChild(disabledButton);

                ManagedAddInLogger.Instance.Log(
                    "SQLiteException occurred. Error code = " + e.ErrorCode.ToString(System.Globalization.CultureInfo.CurrentCulture),
                    e,
                    ReportLevelType.Error);
            }
            catch (Exception e)
            {
                XmlElement disabledButton = BuildDisabledButton(Properties.Resources.UnknownExceptionError);
                xmlMenu.AppendChild(disabledButton);

                ManagedAddInLogger.Instance.Log("Unhandled exception occurred.", e, ReportLevelType.Error);
            }

            // Return a string version of the valid customUI content
            return xmlMenu.OuterXml;
        }

        /// <summary>
        /// Every disabled button shares the same fixed id and tag and the OnAboutValvaRo image;
        /// BuildButton still assigns the OnRibbonControlAction callback, but enabled set to false
        /// greys the button out.
        /// </summary>
        private static XmlElement BuildDisabledButton(string message)
        {
            XmlElement disabledButton = BuildButton(
                "MMDynamicRandomID",
                "MMDynamicRandomID",
                message,
                "OnAboutValvaRo",
                string.Empty,
                string.Empty);

            // Disabled button and change label to a more meaningful message
            disabledButton.SetAttribute(
                "enabled",
                "false");

            return disabledButton;
        }

        /// <summary>
        /// Returns the user's group size if it lies in 1 to 30, otherwise 6; a missing setting also
        /// yields 6. Example: a stored 0 or 40 becomes 6, a stored 12 is kept.
        /// </summary>
        private static int GetUserSettingForMenuGroupSizeLimit()
        {
            int minAcceptableValue = 1;
            int maxAcceptableValue = 30;
            int defaultValue = 6;

            int userSetting = UserSettings.DynamicMenuGroupSizeLimit.GetValueOrDefault(defaultValue);
            if (userSetting < minAcceptableValue || userSetting > maxAcceptableValue)
            {
                userSetting = defaultValue;
            }

            return userSetting;
        }

        /// <summary>
        /// Adds one filed location under a Filed Location separator for the message returned by
        /// Utilities.GetMessageByItemType. The GUID comes from the local SQLite filing record
        /// first, then the mmFiledLocationGuid header, then the mmsuggestedguid header. The source
        /// that supplied it decides the entry's kind.
        /// </summary>
        private static void BuildFiledLocationsXML(MessagesProcessor messageProcessor, XmlNode parent, RibbonMode ribbonMode)
        {
            ManagedAddInLogger.Instance.Profile();

            bool IsSenderChosenLocationFlag = false;
            bool isItemFromFiledFolder = false;
            string filedLocationGuid = string.Empty;

            // With no message, nothing is appended and the caller returns an empty menu.
            var message = Utilities.GetMessageByItemType(messageProcessor);
            if (message == null)
            {
                return;
            }
            // Check if the mail item is filed and see if there's already a local filed location set in SQLite
            using (FilerDb filerDb = new FilerDb())
            {
                // The lookup by EntryID runs inside a transaction on a FilerDb that is disposed
                // when the block ends; a GUID found here leaves both flags false.
                using (SQLiteTransaction tran = filerDb.BeginTransaction())
                {
                    QuickFilingItemData filingItemData = FilerDb.GetFilingItemDataFromEntryId(tran, message.EntryID);
                    filedLocationGuid = filingItemData.LocationGuid;
                }
            }

            if (string.IsNullOrEmpty(filedLocationGuid))
            {
                // If no local filed location was found, fall back to the locations stored in the message headers
                filedLocationGuid = OutlookMethods.Message.GetCustomHeader(message.PropertyAccessor, "mmFiledLocationGuid", false);
                // A GUID from this header marks the item as coming from a filed folder, which
                // BuildFiledLocationsSubMenu turns into a plain enabled button.
                isItemFromFiledFolder = !string.IsNullOrEmpty(filedLocationGuid);
                if (string.IsNullOrEmpty(filedLocationGuid))
                {
                    // Checked only when the filed header is empty; a GUID here marks a
                    // sender-chosen location instead.
                    filedLocationGuid = OutlookMethods.Message.GetCustomHeader(message.PropertyAccessor, "mmsuggestedguid", false);
                    IsSenderChosenLocationFlag = !string.IsNullOrEmpty(filedLocationGuid);
                }
            }

            // The GUID must match a known location exactly; if it matches none, or every source
            // was empty, nothing is appended, not even the separator.
            var filedLocation = messageProcessor
                .FilingDialogLocationManager
                .AllLocations
                .Where(x => x.Guid == filedLocationGuid)
                .FirstOrDefault();

            if (filedLocation == null)
            {
                return;
            }

            XmlElement menuSeparator = xmlDoc.CreateElement("menuSeparator");
            menuSeparator.SetAttribute("id", "MenuSeparatorDynamicFiledLocation");
            menuSeparator.SetAttribute("title", "Filed Location:");
            parent.AppendChild(menuSeparator);

            // The id is MMDynamic plus the ribbon part plus FL plus the GUID, for example
            // MMDynamicEXPLORFL followed by the GUID in Explorer; only the dynamicMenu branch uses
            // it.
            string idPrefix = GetButtonIDPrefix(ribbonMode) + "FL";
            string label = GetLabel(filedLocation.Description, filedLocation.Collection);
            XmlNode filedLocationButton = BuildFiledLocationsSubMenu(idPrefix + filedLocation.Guid, label, IsSenderChosenLocationFlag, isItemFromFiledFolder);

            parent.AppendChild(filedLocationButton);

            HashSet<string> displayedLocations = new HashSet<string>();
            displayedLocations.Add(filedLocation.Guid);
        }

        /// <summary>
        /// Picks the entry kind by precedence. A filed-folder item gets an enabled OnRating5
        /// button, and a sender-chosen item gets an enabled OnSenderChosenLocation button. A
        /// locally recorded filing gets a dynamicMenu filled by the OnMoveToButton callback. The
        /// two button kinds ignore id and use the shared fixed id.
        /// </summary>
        private static XmlElement BuildFiledLocationsSubMenu(string id, string label, bool isSenderChosenLocationGuid, bool isItemFromFiledFolder)
        {
            //If the item has been filed by "copy"
            if (isItemFromFiledFolder)
            {
                XmlElement button = BuildButton(
                    "MMDynamicRandomID",
                    "MMDynamicRandomID",
                    label,
                    "OnRating5",
                    string.Empty,
                    string.Empty);

                // Enable button
                button.SetAttribute(
                    "enabled",
                    "true");
                return button;
            }
            else if (isSenderChosenLocationGuid)
            {
                XmlElement button = BuildButton(
                    "MMDynamicRandomID",
                    "MMDynamicRandomID",
                    label,
                    "OnSenderChosenLocation",
                    string.Empty,
                    string.Empty);

                // Enable button
                button.SetAttribute(
                    "enabled",
                    "true");
                return button;
            }
            else
            {
                XmlElement dynamicMenu = xmlDoc.CreateElement("dynamicMenu");
                dynamicMenu.SetAttribute("id", id);
                dynamicMenu.SetAttribute("image", "OnRating5");
                // Ampersands are doubled here by hand because this element is not built through
                // BuildButton.
                dynamicMenu.SetAttribute("label", label.Replace("&", "&&"));
                // getContent makes Office request the submenu's XML from that callback when the
                // user opens it.
                dynamicMenu.SetAttribute("getContent", "OnMoveToButton");
                return dynamicMenu;
            }
        }

        /// <summary>
        /// Adds every suggested location, with no group size cap, under a Suggested Locations
        /// separator that appears only when there is at least one; image and telemetry rank follow
        /// list position.
        /// </summary>
        private static void BuildSuggestedLocationsXML(MessagesProcessor messageProcessor, XmlNode parent, RibbonMode ribbonMode)
        {
            ManagedAddInLogger.Instance.Profile();

            ReadOnlyCollection<FilingDialogLocation> locations =
                messageProcessor.FilingDialogLocationManager.SuggestedLocations;

            var displayedLocations = new HashSet<string>();
            if (locations.Count > 0)
            {
                // Add menuSeparator to separate the dynamic content from the Save As / Advanced Search
                XmlElement menuSeparator = xmlDoc.CreateElement("menuSeparator");
                menuSeparator.SetAttribute("id", "MenuSeparatorDynamicSuggestions");
                menuSeparator.SetAttribute("title", "Suggested Locations");
                parent.AppendChild(menuSeparator);
            }

            // Yields ids such as MMDynamicINSPECSG followed by the GUID in an Inspector.
            string idPrefix = GetButtonIDPrefix(ribbonMode) + "SG";

            for (int i = 0; i < locations.Count; ++i)
            {
                var location = locations[i];
                string label = GetLabel(location.Description, location.Collection);
                string screenTip = location.DisplayPath.TruncateInTheMiddle(dynamicMenuStringMaxLength);
                string image;
                // Images step down every two positions: i of 0 or 1 gives OnRating5, 2 or 3
                // OnRating4, 4 or 5 OnRating3, 6 or 7 OnRating2, and 8 onward OnRating1; for
                // example the fourth location, i of 3, shows OnRating4.
                switch (i)
                {
                    case 0:
                    case 1:
                        image = "OnRating5";
                        break;
                    case 2:
                    case 3:
                        image = "OnRating4";
                        break;
                    case 4:
                    case 5:
                        image = "OnRating3";
                        break;
                    case 6:
                    case 7:
                        image = "OnRating2";
                        break;
                    default:
                        image = "OnRating1";
                        break;
                }

                // The tag carries telemetry context: rank is one-based, so i of 0 is rank 1, and
                // suggestionsCount is the size of the whole suggested list.
                var tag = TelemetryHelper.EncodeQuickFileTag(
                    new QuickFileTelemetryContext(
                        location.Guid, 
                        isSuggested: true, 
                        rank: i + 1,
                        suggestionsCount: locations.Count,
                        protocol: location.Protocol));
                // The label is the description, possibly prefixed with the collection; the screen
                // tip holds the display path shortened in the middle.
                XmlElement button = BuildButton(idPrefix + location.Guid, tag, label, image, global::Pellenex.ValvaRo.FilingUI.Properties.Resources.ScreenTipSelectToFile_Default, screenTip);

                parent.AppendChild(button);
                displayedLocations.Add(location.Guid);
            }
        }

        /// <summary>
        /// Adds up to DynamicMenuGroupMaxSize Used entries from OtherLocations under a Recently
        /// Used separator. The separator is added whenever the list has entries, whether or not any
        /// entry is Used.
        /// </summary>
        private static void BuildLastUsedLocationsXML(MessagesProcessor messageProcessor, XmlNode parent, RibbonMode ribbonMode)
        {
            ManagedAddInLogger.Instance.Profile();

            ReadOnlyCollection<FilingDialogLocation> locations = messageProcessor.FilingDialogLocationManager.OtherLocations;
            if (locations.Count > 0)
            {
                // Add menuSeparator to separate the dynamic content from the Save As / Advanced Search
                XmlElement menuSeparator = xmlDoc.CreateElement("menuSeparator");
                menuSeparator.SetAttribute("id", "MenuSeparatorDynamicLastUsed");
                menuSeparator.SetAttribute("title", "Recently Used");
                parent.AppendChild(menuSeparator);
            }

            int count = 0;
            string idPrefix = GetButtonIDPrefix(ribbonMode) + "RU";
            // Passed as suggestionsCount so telemetry for a recent pick records how many
            // suggestions were on offer; rank is -1 because the entry has no suggestion rank.
            int itemsCount = messageProcessor.FilingDialogLocationManager.SuggestedLocations.Count;
            // Entries that are not Used are skipped without counting. Example with a cap of 6 and
            // ten entries where indexes 2 and 5 are not Used: buttons come from 0, 1, 3, 4, 6 and
            // 7, and the loop stops after index 7.
            for (int i = 0; i != locations.Count && count < DynamicMenuGroupMaxSize; ++i)
            {
                var location = locations[i];
                if (location.Used)
                {
                    string label = GetLabel(location.Description, location.Collection);
                    string screenTip = location.DisplayPath.TruncateInTheMiddle(dynamicMenuStringMaxLength);
                    var tag = TelemetryHelper.EncodeQuickFileTag(
                        new QuickFileTelemetryContext(
                            location.Guid, 
                            isSuggested: false,
                            rank: -1,
                            suggestionsCount: itemsCount,
                            protocol: location.Protocol));
                    XmlElement button = BuildButton(idPrefix + location.Guid, tag, label, "OnRecentlyUsedLocation", global::Pellenex.ValvaRo.FilingUI.Properties.Resources.ScreenTipSelectToFile_Default, screenTip);

                    parent.AppendChild(button);
                    ++count;
                }
            }
        }

        /// <summary>
        /// Search counterpart of the Recently Used builder, with the same Used filter and cap.
        /// Entries come from SearchMenuLocationManager and ids start with SearchButton. The tag is
        /// the plain GUID with no telemetry, and the screen tip asks to re-search.
        /// </summary>
        private static void BuildSearchLastUsedLocationsXML(MessagesProcessor messageProcessor, XmlNode parent, RibbonMode ribbonMode)
        {
            ManagedAddInLogger.Instance.Profile();

            ReadOnlyCollection<FilingDialogLocation> locations = messageProcessor.SearchMenuLocationManager.OtherLocations;
            if (locations.Count > 0)
            {
                // Add menuSeparator to separate the dynamic content from the Save As / Advanced Search
                XmlElement menuSeparator = xmlDoc.CreateElement("menuSeparator");
                menuSeparator.SetAttribute("id", "MenuSeparatorSearchDynamicLastUsed");
                menuSeparator.SetAttribute("title", "Recently Used");
                parent.AppendChild(menuSeparator);
            }

            int count = 0;
            string idPrefix = "SearchButton";
            for (int i = 0; i != locations.Count && count < DynamicMenuGroupMaxSize; ++i)
            {
                var location = locations[i];
                if (location.Used)
                {
                    string label = GetLabel(location.Description, location.Collection);
                    string screenTip = location.DisplayPath.TruncateInTheMiddle(dynamicMenuStringMaxLength);
                    XmlElement button = BuildButton(idPrefix + location.Guid, location.Guid, label, "OnRecentlyUsedLocation", global::Pellenex.ValvaRo.FilingUI.Properties.Resources.ScreenTipSelectToReSearch, screenTip);

                    parent.AppendChild(button);
                    ++count;
                }
            }
        }

        /// <summary>
        /// Search counterpart of the suggested builder, using SearchMenuLocationManager,
        /// SearchButton ids and the plain GUID as tag; it shares its separator id with the
        /// quick-file suggested group.
        /// </summary>
        private static void BuildSearchSuggestedLocationsXML(MessagesProcessor messageProcessor, XmlNode parent, RibbonMode ribbonMode)
        {
            ManagedAddInLogger.Instance.Profile();
            ReadOnlyCollection<FilingDialogLocation> locations =
                messageProcessor.SearchMenuLocationManager.SuggestedLocations;

            var displayedLocations = new HashSet<string>();
            if (locations.Count > 0)
            {
                // Add menuSeparator to separate the dynamic content from the Save As / Advanced Search
                XmlElement menuSeparator = xmlDoc.CreateElement("menuSeparator");
                menuSeparator.SetAttribute("id", "MenuSeparatorDynamicSuggestions");
                menuSeparator.SetAttribute("title", "Suggested Locations");
                parent.AppendChild(menuSeparator);
            }

            string idPrefix = "SearchButton";
            for (int i = 0; i < locations.Count; ++i)
            {
                var location = locations[i];
                string label = GetLabel(location.Description, location.Collection);
                string screenTip = location.DisplayPath.TruncateInTheMiddle(dynamicMenuStringMaxLength);

                string image;
                // Same two-per-step rating scheme as the quick-file suggestions.
                switch (i)
                {
                    case 0:
                    case 1:
                        image = "OnRating5";
                        break;
                    case 2:
                    case 3:
                        image = "OnRating4";
                        break;
                    case 4:
                    case 5:
                        image = "OnRating3";
                        break;
                    case 6:
                    case 7:
                        image = "OnRating2";
                        break;
                    default:
                        image = "OnRating1";
                        break;
                }

                XmlElement button = BuildButton(idPrefix + location.Guid, location.Guid, label, image, global::Pellenex.ValvaRo.FilingUI.Properties.Resources.ScreenTipSelectToReSearch, screenTip);

                parent.AppendChild(button);
                displayedLocations.Add(location.Guid);
            }
        }

        /// <summary>
        /// Adds the By Content group. The separator appears whenever there are messages, but the
        /// subject, sender and domain buttons are built only when FilingMailItems holds exactly one
        /// item. With two or more items, the separator has nothing under it.
        /// </summary>
        private static void BuildSearchByContentLocationsXML(MessagesProcessor messageProcessor, XmlNode parent, RibbonMode ribbonMode)
        {
            ManagedAddInLogger.Instance.Profile();

            if (messageProcessor.MessagesCount > 0)
            {
                // Add menuSeparator to separate the dynamic content from the Save As / Advanced Search
                XmlElement menuSeparator = xmlDoc.CreateElement("menuSeparator");
                menuSeparator.SetAttribute("id", "MenuSeparatorDynamicByContent");
                menuSeparator.SetAttribute("title", "By Content");
                parent.AppendChild(menuSeparator);
            }

            // Selected of more than one item are not supported in QuickSearch
            if (messageProcessor.FilingMailItems.Count == 1)
            {
                // The mail item and its property accessor are COM objects released in the finally
                // block, whether or not building the buttons throws.
                Outlook.MailItem mailItem = messageProcessor.FilingMailItems[0].GetItem();

                // Get the outlook item property accessor for retrieving MAPI message properties.
                Outlook.PropertyAccessor propertyAccessor = mailItem.PropertyAccessor;
                try
                {
                    // Tags are stripped from the normalized subject by MMUtils.StripSubjectTags
                    // before it goes into the label, tag and screen tip.
                    string subject = OutlookMethods.Message.GetNormalizedSubject(propertyAccessor);
                    subject = MMUtils.StripSubjectTags(subject);

                    // Search with "SubjectContains" setting
                    XmlElement searchSubjectElement = xmlDoc.CreateElement("button");
                    searchSubjectElement.SetAttribute("id", "QuickSearchSubject");
                    // The C# escapes leave a backslash before each quote, so a subject of Budget
                    // gives the tag Subject:\"Budget\" with the backslashes kept.
                    searchSubjectElement.SetAttribute("tag", "Subject:\\\"" + subject + "\\\"");
                    searchSubjectElement.SetAttribute("label", "With Subject: " + subject);
                    searchSubjectElement.SetAttribute("image", "OnSearchEmailSubject");
                    searchSubjectElement.SetAttribute("screentip", "Search for emails with the subject \"" + subject + "\"");
                    searchSubjectElement.SetAttribute("onAction", "OnQuickSearchButtonAction");
                    parent.AppendChild(searchSubjectElement);

                    // Search with the email "SenderName" setting
                    string senderEmailAddress = OutlookMethods.Message.GetSenderSmtpAddress(mailItem);
                    // The SMTP address is read before the name check because the domain button
                    // below needs it even when the name is missing.
                    string senderName = mailItem.SenderName;
                    if (!string.IsNullOrEmpty(senderName))
                    {
                        XmlElement searchSenderNameElement = xmlDoc.CreateElement("button");

                        //Only in test mode senderEmailAddress and senderName can be same.
                        if (senderName.Equals(senderEmailAddress))
                        {
                            // When name and address match, the search uses the address; otherwise
                            // the tag quotes the display name, escaped the same way as the
                            // subject.
                            searchSenderNameElement.SetAttribute("tag", "SenderEmailAddress:" + senderEmailAddress);
                        }
                        else
                        {
                            searchSenderNameElement.SetAttribute("tag", "From:\\\"" + senderName + "\\\"");
                        }

                        searchSenderNameElement.SetAttribute("id", "QuickSearchFrom");
                        searchSenderNameElement.SetAttribute("label", "From: " + senderName);
                        searchSenderNameElement.SetAttribute("image", "OnSenderChosenLocation");
                        searchSenderNameElement.SetAttribute("screentip", "Search for emails from \"" + senderName + "\"");
                        searchSenderNameElement.SetAttribute("onAction", "OnQuickSearchButtonAction");
                        parent.AppendChild(searchSenderNameElement);
                    }
                    else
                    {

                        // A missing name only skips the From button and logs an error; the domain
                        // button can still be added from the address.
                        ManagedAddInLogger.Instance.Log("Sender name not found for the message", string.Empty, ReportLevelType.Error);
                    }

                    // Search with the email "DomainName" setting
                    if (!string.IsNullOrEmpty(senderEmailAddress))
                    {
                        // Splitting on @ gives the domain: an address with one @ yields two parts
                        // and the text after it, while with no @ there is one part and no domain
                        // button is added.
                        string[] parts = senderEmailAddress.Split(new char[] { '@' });
                        if (parts.Length > 1)
                        {
                            // Taking the last part means an address with more than one @ still
                            // yields the text after the final one.
                            string domainName = parts[parts.Length - 1];
                            XmlElement searchDomainNameElement = xmlDoc.CreateElement("button");
                            searchDomainNameElement.SetAttribute("id", "QuickSearchDomainName");
                            searchDomainNameElement.SetAttribute("tag", "SenderEmailAddress:*" + domainName);
                            searchDomainNameElement.SetAttribute("label", "From: " + domainName);
                            searchDomainNameElement.SetAttribute("image", "OnSenderChosenLocation");
                            searchDomainNameElement.SetAttribute("screentip", "Search for emails from \"" + domainName + "\"");
                            searchDomainNameElement.SetAttribute("onAction", "OnQuickSearchButtonAction");
                            parent.AppendChild(searchDomainNameElement);
                        }
                    }
                    else
                    {
                        ManagedAddInLogger.Instance.Log("Sender address not found for the message", string.Empty, ReportLevelType.Error);
                    }
                }
                finally
                {
                    // The accessor is released before the mail item it came from, and IsComObject
                    // guards each call so ReleaseComObject is used only on COM wrappers.
                    if (System.Runtime.InteropServices.Marshal.IsComObject(propertyAccessor)) System.Runtime.InteropServices.Marshal.ReleaseComObject(propertyAccessor);
                    if (System.Runtime.InteropServices.Marshal.IsComObject(mailItem)) System.Runtime.InteropServices.Marshal.ReleaseComObject(mailItem);
                }
            }
        }

        /// <summary>
        /// Adds the sender-chosen location only when exactly one message is present and the manager
        /// has such a location. Because it prepends, the separator and button end up at the top
        /// regardless of what was appended before.
        /// </summary>
        private static void BuildSenderChosenLocationXML(MessagesProcessor messageProcessor, XmlNode parent, RibbonMode ribbonMode)
        {
            ManagedAddInLogger.Instance.Profile();

            FilingDialogLocation senderChosenLocation = messageProcessor.FilingDialogLocationManager.SenderChoosenLocation;
            if (messageProcessor.MessagesCount == 1 && senderChosenLocation != null)
            {
                // Add menuSeparator to separate the dynamic content from the Save As / Advanced Search
                XmlElement menuSeparator = xmlDoc.CreateElement("menuSeparator");
                menuSeparator.SetAttribute("id", "MenuSeparatorDynamicSenderChosen");
                menuSeparator.SetAttribute("title", "Sender Chosen Location");

                string idPrefix = GetButtonIDPrefix(ribbonMode) + "SC";
                // The label and tag are built while a Stores instance is held; it is disposed when
                // the block ends.
                using (new Stores())
                {
                    // Only the collection's file name without extension goes into the label, so a
                    // collection of Projects.db shows as Projects.
                    string collection = System.IO.Path.GetFileNameWithoutExtension(senderChosenLocation.Collection);
                    string label = GetLabel(senderChosenLocation.Description, collection);
                    string screenTip = senderChosenLocation.DisplayPath.TruncateInTheMiddle(dynamicMenuStringMaxLength);

                    int itemsCount = messageProcessor.FilingDialogLocationManager.SuggestedLocations.Count;
                    string tag = TelemetryHelper.EncodeQuickFileTag(
                        new QuickFileTelemetryContext(
                            senderChosenLocation.Guid, 
                            isSuggested: false,
                            rank: -1,
                            suggestionsCount: itemsCount,
                            protocol: senderChosenLocation.Protocol));
                    // Unlike the other quick-file buttons, this one uses the re-file screen tip
                    // text.
                    XmlElement button = BuildButton(idPrefix + senderChosenLocation.Guid, tag, label, "OnSenderChosenLocation", Pellenex.ValvaRo.FilingUI.Properties.Resources.ScreenTipSelectToReFile_Default, screenTip);

                    // Prepend the button and the separator before other locations dynamically added
                    parent.PrependChild(button);
                    // Prepending the separator after the button puts it above the button, so the
                    // menu starts with the separator and then the button.
                    parent.PrependChild(menuSeparator);
                }
            }
        }

        /// <summary>
        /// Example with a limit of 100: with the flag on, collection Work and description Inbox
        /// give Work - Inbox, and a 130-character result is cut to 100 characters plus three dots,
        /// 103 in all. With the flag off only the description is used and the collection argument
        /// is ignored.
        /// </summary>
        private static String GetLabel(string description, string collectionName)
        {
            string label;
            if (showCollectionInQuickFileMenu)
            {
                label = (collectionName + " - " + description).TruncateInTheRight(dynamicMenuStringMaxLength);
            }
            else
            {
                label = description.TruncateInTheRight(dynamicMenuStringMaxLength);
            }
            return label;
        }

        /// <summary>
        /// Adds the Custom group: a web search button and a classic search button, with a plain
        /// Open the new search button between them, built through BuildButton. The web and classic
        /// buttons get their label, enabled and visible state from callbacks each time Office asks.
        /// </summary>
        private static void BuildSearchWithOptionsXML(XmlNode parent, RibbonMode ribbonMode)
        {
            ManagedAddInLogger.Instance.Profile();

            // Add menuSeparator to separate the dynamic content from the Save As / Advanced Search
            XmlElement menuSeparator = xmlDoc.CreateElement("menuSeparator");
            menuSeparator.SetAttribute("id", "MenuSeparatorSearchAdvanced");
            menuSeparator.SetAttribute("title", "Custom");
            parent.AppendChild(menuSeparator);

            // Web Search Button
            XmlElement webSearchButton = xmlDoc.CreateElement("button");
            webSearchButton.SetAttribute("id", "MmWebSearchButton");
            webSearchButton.SetAttribute("image", "OnSearchSmall");
            webSearchButton.SetAttribute("getLabel", "OnSearchButtonGetLabel");
            webSearchButton.SetAttribute("getEnabled", "OnSearchButtonEnabled");
            webSearchButton.SetAttribute("getVisible", "OnSearchButtonVisible");
            webSearchButton.SetAttribute("onAction", "OnMmWebSearchButtonAction");
            parent.AppendChild(webSearchButton);

            // "Search" button adding to the menu
            XmlElement newSearchButton = BuildButton("SearchButton", "DummyTag", "Open the new search", "OnSearchSmall", global::Pellenex.ValvaRo.FilingUI.Properties.Resources.ScreenTipSelectToSearch, string.Empty);
            parent.AppendChild(newSearchButton);

            // Classic Search Button
            XmlElement classicSearchButton = xmlDoc.CreateElement("button");
            classicSearchButton.SetAttribute("id", "MmClassicSearchButton");
            classicSearchButton.SetAttribute("image", "OnSearchSmall");
            classicSearchButton.SetAttribute("getLabel", "OnSearchButtonGetLabel");
            classicSearchButton.SetAttribute("getEnabled", "OnSearchButtonEnabled");
            classicSearchButton.SetAttribute("getVisible", "OnSearchButtonVisible");
            classicSearchButton.SetAttribute("onAction", "OnMmClassicSearchButtonAction");
            parent.AppendChild(classicSearchButton);
        }

        /// <summary>
        /// Appends the Advanced group with one More locations and options button whose id names the
        /// ribbon; for a mode other than Inspector or Explorer the id stays empty.
        /// </summary>
        private static void BuildFileWithOptionsXML(XmlNode parent, RibbonMode ribbonMode)
        {
            ManagedAddInLogger.Instance.Profile();

            // Add menuSeparator to separate the dynamic content from the Save As / Advanced Search
            XmlElement menuSeparator = xmlDoc.CreateElement("menuSeparator");
            menuSeparator.SetAttribute("id", "MenuSeparatorAdvanced");
            menuSeparator.SetAttribute("title", "Advanced");
            parent.AppendChild(menuSeparator);

            string idPrefix = string.Empty;
            if (ribbonMode == RibbonMode.Inspector)
            {
                idPrefix = "FileEmailsInspector";
            }
            else if (ribbonMode == RibbonMode.Explorer)
            {
                idPrefix = "FileEmailsExplorer";
            }

            XmlElement button = BuildButton(idPrefix, "DummyTag", "More locations and options...", "OnFilewithOptions", global::Pellenex.ValvaRo.FilingUI.Properties.Resources.ScreenTipSelectToFile, string.Empty);

            parent.AppendChild(button);
        }

        /// <summary>
        /// Creates a button element wired to the shared OnRibbonControlAction callback; screentip
        /// and supertip attributes are written only when the text has a non-whitespace character.
        /// </summary>
        private static XmlElement BuildButton(
            string id,
            string tag,
            string label,
            string image,
            string screenTip,
            string superTip)
        {
            XmlElement button = xmlDoc.CreateElement("button");

            // Sanitize Id
            var cleanedId = System.Text.RegularExpressions.Regex.Replace(id, "[!?|:/|\\@]", string.Empty);
            // The character class removes !, ?, |, :, / and @. Removal never changes letter case,
            // so any difference means a character was removed. Example: an id ending in a/b
            // becomes ab, and a warning is logged with both forms.
            if (!cleanedId.Equals(id, StringComparison.OrdinalIgnoreCase))
            {
                ManagedAddInLogger.Instance.Log("Id contains invalid characters: " + id, cleanedId, ReportLevelType.Warning);
                id = cleanedId;
            }
            button.SetAttribute("id", id);
            // The tag is written as given, without the cleaning applied to the id.
            button.SetAttribute("tag", tag);

            // Ampersands must be doubled to be displayed in the menu label
            string escapedLabel = label.Replace("&", "&&");

            button.SetAttribute("label", escapedLabel);
            button.SetAttribute("image", image);
            // Every button made here, including disabled and search ones, shares this callback; id
            // and tag are the per-button values a ribbon control carries into it.
            button.SetAttribute("onAction", "OnRibbonControlAction");
            if (!string.IsNullOrWhiteSpace(screenTip))
            {
                button.SetAttribute("screentip", screenTip);
            }
            if (!string.IsNullOrWhiteSpace(superTip))
            {
                button.SetAttribute("supertip", superTip);
            }

            return button;
        }

        /// <summary>
        /// Returns MMDynamicINSPEC or MMDynamicEXPLOR, or plain MMDynamic for any other mode;
        /// callers append a two-letter group code and the GUID.
        /// </summary>
        private static string GetButtonIDPrefix(RibbonMode ribbonMode)
        {
            string idPrefix = "MMDynamic";
            if (ribbonMode == RibbonMode.Inspector)
            {
                idPrefix += "INSPEC";
            }
            else if (ribbonMode == RibbonMode.Explorer)
            {
                idPrefix += "EXPLOR";
            }

            return idPrefix;
        }

        #region Helpers

        /// <summary>
        /// Same clamping as the group size, with range 20 to 200 and default 100: a stored 250 or
        /// 10 becomes 100, a stored 150 is kept.
        /// </summary>
        private static int GetUserSettingForMenuStringLengthLimit()
        {
            int minAcceptableValue = 20;
            int maxAcceptableValue = 200;
            int defaultValue = 100;

            int userSetting = UserSettings.DynamicMenuStringLengthLimit.GetValueOrDefault(defaultValue);
            if (userSetting < minAcceptableValue || userSetting > maxAcceptableValue)
            {
                userSetting = defaultValue;
            }

            return userSetting;
        }

        /// <summary>
        /// Cuts to the first length characters and appends three dots, so a shortened label is
        /// three characters over the limit; labels within the limit are returned unchanged.
        /// </summary>
        private static string TruncateInTheRight(this string label, int length)
        {
            if (label.Length > length)
            {
                label = label.Substring(0, length) + "...";
            }

            return label;
        }

        /// <summary>
        /// Keeps equal head and tail parts joined by a seven-character dotted marker. Example with
        /// length 100 and a 150-character path: pathPartLength is min(50, 75) = 50, so the first 50
        /// and last 50 characters remain, 107 characters in all.
        /// </summary>
        private static string TruncateInTheMiddle(this string path, int length)
        {
            if (path.Length > length)
            {
                int pathPartLength = Math.Min(length / 2, path.Length / 2);
                path = path.Substring(0, pathPartLength) + "... ..." + path.Substring(path.Length - pathPartLength, pathPartLength);
            }

            return path;
        }

        #endregion
    }
}
