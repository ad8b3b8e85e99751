namespace Pellenex.ValvaRo.FilingUI
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows.Interop;
    using Common.Registry;
    using Microsoft.Office.Interop.Outlook;
    using Pellenex.ValvaRo.CacheFiler;
    using Pellenex.ValvaRo.FilingUI.Model;
    using Pellenex.ValvaRo.FilingUI.Views;
    using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;

    /// <summary>
    /// What the add-in and the Now client call to file: the filing dialog openers, the checks on
    /// selected items, and the running Outlook.
    /// </summary>
    public static class Utilities
    {
        private static Application applicationObject;
        private static Action<string, string> setMmFiledByViaGraph;
        private static Action<string, string> setMmFiledByByGuidViaGraph;

        /// <summary>
        /// The Outlook the add-in runs in.
        /// </summary>
        public static Application ApplicationObject
        {
            get { return applicationObject ?? (applicationObject = new Application()); }
            set { applicationObject = value; }
        }

        /// <summary>
        /// The item with the entry id in the store; null when there is none.
        /// </summary>
        public static object GetItemByEntryId(string entryId, string storeId)
        {
            try
            {
                return ApplicationObject.Session.GetItemFromID(entryId, storeId);
            }
            catch (COMException)
            {
                return null;
            }
        }

        /// <summary>
        /// The selected items, without repeats; the flag tells whether any was selected.
        /// </summary>
        public static object GetSelectedMessages(Selection selection)
        {
            var items = new ObservableCollection<object>();
            var entryIds = new HashSet<string>();
            foreach (object item in selection)
            {
                string entryId = ((dynamic)item).EntryID;
                if (entryIds.Add(entryId))
                {
                    items.Add(item);
                }
            }
            return new Dictionary<ObservableCollection<object>, bool> { { items, items.Count > 0 } };
        }

        /// <summary>
        /// An item can be filed when it is a mail, meeting, appointment or report stored in a
        /// folder, and not a message downloaded from the vault.
        /// </summary>
        public static bool CheckIfSuitableToFile(object item)
        {
            if (!(item is MailItem || item is MeetingItem || item is AppointmentItem || item is ReportItem))
            {
                return false;
            }
            string entryId = ((dynamic)item).EntryID;
            return !string.IsNullOrEmpty(entryId) && !MessagesProcessor.IsDownloadedVaultItem(item as MailItem);
        }

        /// <summary>
        /// With AllowedMailBoxDisplayName set, only items of the store with that name may be filed.
        /// </summary>
        public static bool IsItemFromAllowedMailBox(object item)
        {
            string allowedMailBox = UserSettings.AllowedMailBoxDisplayName;
            if (string.IsNullOrWhiteSpace(allowedMailBox))
            {
                return true;
            }
            var folder = ((dynamic)item).Parent as MAPIFolder;
            return folder != null && string.Equals(folder.Store.DisplayName, allowedMailBox.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The after-filing option of the preferences (AfterFilingOption: Move, Delete or AddFileStamp).
        /// </summary>
        public static AfterFilingOptions GetDefaultAfterFilingOption()
        {
            switch (UserSettings.AfterFilingOption)
            {
                case "Delete":
                    return AfterFilingOptions.DeleteItem;
                case "AddFileStamp":
                    return AfterFilingOptions.SubjectAppend;
                default:
                    return AfterFilingOptions.MoveItem;
            }
        }

        public static bool IsDeleteOrMoveAfterFilingSelected()
        {
            var option = GetDefaultAfterFilingOption();
            return option == AfterFilingOptions.DeleteItem || option == AfterFilingOptions.MoveItem;
        }

        /// <summary>
        /// The Outlook item of the first selected message of any type; null when there is none.
        /// </summary>
        public static dynamic GetMessageByItemType(MessagesProcessor messageProcessor)
        {
            if (messageProcessor.FilingMailItems.Count > 0)
            {
                return messageProcessor.FilingMailItems[0].GetItem();
            }
            if (messageProcessor.FilingMeetingItems.Count > 0)
            {
                return messageProcessor.FilingMeetingItems[0].GetItem();
            }
            if (messageProcessor.FilingAppointmentItems.Count > 0)
            {
                return messageProcessor.FilingAppointmentItems[0].GetItem();
            }
            return messageProcessor.FilingReportItems.Count > 0 ? messageProcessor.FilingReportItems[0].GetItem() : null;
        }

        /// <summary>
        /// The properties of an email_filed event.
        /// </summary>
        public static Dictionary<string, object> BuildEmailFiledProperties(FilingMode filingMode, bool isDragAndDrop, int fileLocationCount, int suggestionsCount, bool isSuggested, int rank, string protocol)
        {
            return new Dictionary<string, object>
            {
                { global::ValvaRo.Telemetry.TelemetrySchema.EventProperties.FilingMode, filingMode.ToString() },
                { global::ValvaRo.Telemetry.TelemetrySchema.EventProperties.TriggerType, isDragAndDrop ? "drag_and_drop" : "menu" },
                { global::ValvaRo.Telemetry.TelemetrySchema.EventProperties.IsMultiLocation, fileLocationCount > 1 },
                { global::ValvaRo.Telemetry.TelemetrySchema.EventProperties.LocationsSelectedCount, fileLocationCount },
                { global::ValvaRo.Telemetry.TelemetrySchema.EventProperties.AvailableSuggestionsCount, suggestionsCount },
                { global::ValvaRo.Telemetry.TelemetrySchema.EventProperties.IsSuggestedLocation, isSuggested },
                { global::ValvaRo.Telemetry.TelemetrySchema.EventProperties.SuggestionRank, rank },
                { global::ValvaRo.Telemetry.TelemetrySchema.EventProperties.DestinationType, (protocol ?? string.Empty).ToLowerInvariant() },
            };
        }

        /// <summary>
        /// The Now client records who filed a message through Graph: by the message id, or by the
        /// sending item's guid before the message has one.
        /// </summary>
        public static void RegisterSetMmFiledByViaGraph(Action<string, string> setMmFiledBy)
        {
            setMmFiledByViaGraph = setMmFiledBy;
        }

        public static void RegisterSetMmFiledByByGuidViaGraph(Action<string, string> setMmFiledBy)
        {
            setMmFiledByByGuidViaGraph = setMmFiledBy;
        }

        public static void SetMmFiledByViaGraph(string graphMessageId, string filedByName)
        {
            setMmFiledByViaGraph?.Invoke(graphMessageId, filedByName);
        }

        public static void SetMmFiledByByGuidViaGraph(string sendingItemGuid, string filedByName)
        {
            setMmFiledByByGuidViaGraph?.Invoke(sendingItemGuid, filedByName);
        }

        public static void ShowExplorerFilingDialog(ObservableCollection<object> items, object window)
        {
            ShowFilingDialog(items, FilingMode.ExplorerFiling, window);
        }

        public static FilingDialogReturnValues ShowInspectorFilingDialog(object item, object window)
        {
            var returnValues = new FilingDialogReturnValues();
            returnValues.FilingDialogResult = ShowFilingDialog(new ObservableCollection<object> { item }, FilingMode.InspectorFiling, window);
            returnValues.AfterFilingOptionSelected = IsDeleteOrMoveAfterFilingSelected() ? AfterFilingOption.DeleteOrMoveSelected : AfterFilingOption.DeleteOrMoveNotSelected;
            return returnValues;
        }

        /// <summary>
        /// Files messages sent or read in the Now client.
        /// </summary>
        public static void NOWfilingdialog(List<NowItem> items)
        {
            ShowFilingDialog(new ObservableCollection<object>(items), FilingMode.SendAndFile, null);
        }

        /// <summary>
        /// Opens the filing dialog for the items, owned by the Outlook window; true when they were
        /// filed.
        /// </summary>
        private static bool? ShowFilingDialog(ObservableCollection<object> items, FilingMode filingMode, object window)
        {
            var communicator = new Communicator();
            var messageProcessor = new MessagesProcessor(items, communicator, true, true);
            if (messageProcessor.MessagesCount == 0)
            {
                return false;
            }
            var dialog = new FilingDialog();
            if (window != null)
            {
                new WindowInteropHelper(dialog).Owner = new global::ValvaRo.Common.Native.OfficeWin32Window(window).Handle;
            }
            using (var viewModel = new ViewModels.FilingDialogViewModel(messageProcessor, filingMode, dialog, communicator))
            {
                dialog.DataContext = viewModel;
                return dialog.ShowDialog();
            }
        }
    }
}
