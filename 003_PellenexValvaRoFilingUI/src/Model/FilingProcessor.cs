/*
 * Queues Outlook mail, meeting, appointment and report items, plus FilingNowItem entries, into the
 * filer and item-data SQLite databases for filing to one or more locations. Each public batch
 * method walks one collection and hands every entry to a per-type method. That method can first
 * rewrite the item's subject, comment, categories and review stamp from the shared
 * messageProcessor. It then calls FileItem, which records who filed it, picks an item GUID and
 * queues one entry per location through Processor.QueueForFiling. Batch callers own both
 * transactions and commit them; each non-empty batch pins every location store in a finally block.
 * FileMessagesWithDefaultSettings runs the whole flow itself: it opens and commits the
 * transactions, updates recipient suggestions, broadcasts a cache refresh and emits telemetry.
 */
using Cyredor.DmLib.Clr;
using Common.Registry;
using ValvaRo.Telemetry;
using Microsoft.Office.Interop.Outlook;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.CacheFiler;
using Pellenex.ValvaRo.FilingUI.OutlookMethods;
using Pellenex.ValvaRo.FilingUI.Properties;
using Pellenex.ValvaRo.FilingUI.WPFNativeMethods;
using ValvaRo.LocationsStatus.Utilities;
using Pellenex.ValvaRo.StoresDb;
using Stores = Pellenex.ValvaRo.StoresDb.Stores;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Globalization;
using System.Runtime.InteropServices;


namespace Pellenex.ValvaRo.FilingUI.Model
{
    /// <summary>
    /// Instance state is only the optional messageProcessor; RepliedToItemEntryID is static and so
    /// shared by every instance in the process.
    /// </summary>
    public class FilingProcessor
    {
        /// <summary>
        /// When this is null, the per-type methods skip every subject, comment, category and
        /// review-stamp edit and only queue. SetSubject, SetComment and SetCategories read it
        /// without a null check, so they rely on their callers having tested it first.
        /// </summary>
        MessagesProcessor messageProcessor;

        #region Public Constructors

        /// <summary>
        /// Omitting the argument gives a processor that queues items without editing them, as
        /// FileMessagesWithDefaultSettings does through its own instance.
        /// </summary>
        public FilingProcessor(MessagesProcessor messageProcessor = null)
        {
            this.messageProcessor = messageProcessor;
        }

        #endregion Public Constructors

        #region Properties

        /// <summary>
        /// Starts empty and is overwritten only by FileRepliedToItem with the EntryID of the last
        /// replied-to message it queued; the value persists for the life of the process.
        /// </summary>
        private static string repliedToItemEntryID = string.Empty;

        public static string RepliedToItemEntryID
        {
            get { return repliedToItemEntryID; }
            set { repliedToItemEntryID = value; }
        }
        #endregion

        #region Public Methods

        #region Review Tag and Review Stamp

        /// <summary>
        /// Appends the stamp to the existing subject and saves at once, so each call adds another
        /// stamp. COM errors from the assignment or Save propagate to the caller, unlike in
        /// ApplyPendingStamptoSubject. This overload does not set FilingChangesItem; the private
        /// overload below adds that flag.
        /// </summary>
        public static void SetReviewTag(dynamic item)
        {
            // Custom review stamp: Add to subject instead of using Tag (category)
            item.Subject += BuildReviewStamp();
            item.Save();
        }

        #endregion

        public void FileNowItems(SQLiteTransaction filerTransaction, SQLiteTransaction itemTransaction, ObservableCollection<FilingNowItem> filingMailItems, List<string> locationGuids, FilingOptions filingOptions, Processor processor, bool repliedToMessage)
        {
            // An empty collection logs and returns before the try block, so no stores are pinned
            // and the completion message is not logged.
            int itemsCount = filingMailItems.Count;
            if (itemsCount == 0)
            {
                ManagedAddInLogger.Instance.Log("No mail items selected for queueing", string.Empty, ReportLevelType.Info);
                return;
            }

            ManagedAddInLogger.Instance.Log("Queue the mailItems for filing", "Item Count = " + itemsCount.ToString(CultureInfo.InvariantCulture), ReportLevelType.Info);

            try
            {
                foreach (FilingNowItem filingMailItem in filingMailItems)
                {
                    // Both transactions are shared by every item and left uncommitted here; the
                    // caller decides whether the whole set of queued rows persists.
                    FileNowItem(filerTransaction, itemTransaction, filingMailItem, locationGuids, filingOptions, processor, repliedToMessage);
                }
            }
            finally
            {
                // The finally block runs even if an item throws, so every location is still pinned
                // before the exception reaches the caller. The success log after it is reached
                // only when no item threw.
                using (Stores db = new Stores())
                {
                    foreach (string locationGuid in locationGuids)
                    {
                        db.PinStore(locationGuid);
                    }
                }
            }

            ManagedAddInLogger.Instance.Log("Queueing the mailItems for filing completed successfully", string.Empty, ReportLevelType.Info);
        }

        /// <summary>
        /// Same shape as FileNowItems. A mail item that cannot be fetched returns early inside
        /// FileMailItem without throwing, so the loop carries on with the rest. isFilingOnSend and
        /// repliedToMessage are forwarded unchanged to every item.
        /// </summary>
        public void FileMailItems(SQLiteTransaction filerTransaction, SQLiteTransaction itemTransaction, ObservableCollection<FilingMailItem> filingMailItems, List<string> locationGuids, FilingOptions filingOptions, Processor processor, bool isFilingOnSend, bool repliedToMessage)
        {
            int itemsCount = filingMailItems.Count;
            if (itemsCount == 0)
            {
                ManagedAddInLogger.Instance.Log("No mail items selected for queueing", string.Empty, ReportLevelType.Info);
                return;
            }

            ManagedAddInLogger.Instance.Log("Queue the mailItems for filing", "Item Count = " + itemsCount.ToString(CultureInfo.InvariantCulture), ReportLevelType.Info);

            try
            {
                foreach (FilingMailItem filingMailItem in filingMailItems)
                {
                    FileMailItem(filerTransaction, itemTransaction, filingMailItem, locationGuids, filingOptions, processor, isFilingOnSend, repliedToMessage);
                }
            }
            finally
            {
                using (Stores db = new Stores())
                {
                    foreach (string locationGuid in locationGuids)
                    {
                        db.PinStore(locationGuid);
                    }
                }
            }

            ManagedAddInLogger.Instance.Log("Queueing the mailItems for filing completed successfully", string.Empty, ReportLevelType.Info);
        }

        /// <summary>
        /// Same shape as FileMailItems for meeting items; there is no replied-to handling for this
        /// type.
        /// </summary>
        public void FileMeetingItems(SQLiteTransaction filerTransaction, SQLiteTransaction itemTransaction, ObservableCollection<FilingMeetingItem> filingMeetingItems, List<string> locationGuids, FilingOptions filingOptions, Processor processor, bool isFilingOnSend)
        {
            int itemsCount = filingMeetingItems.Count;
            if (itemsCount == 0)
            {
                ManagedAddInLogger.Instance.Log("No meeting items selected for queueing", string.Empty, ReportLevelType.Info);
                return;
            }

            ManagedAddInLogger.Instance.Log("Queue the meeting Items for filing", "Item Count = " + itemsCount.ToString(CultureInfo.InvariantCulture), ReportLevelType.Info);

            try
            {
                foreach (FilingMeetingItem filingMailItem in filingMeetingItems)
                {
                    FileMeetingItem(filerTransaction, itemTransaction, locationGuids, filingOptions, processor, isFilingOnSend, filingMailItem);
                }
            }
            finally
            {
                using (Stores db = new Stores())
                {
                    foreach (string locationGuid in locationGuids)
                    {
                        db.PinStore(locationGuid);
                    }
                }
            }

            ManagedAddInLogger.Instance.Log("Queueing the meeting items for filing completed successfully", string.Empty, ReportLevelType.Info);
        }

        /// <summary>
        /// Same shape as FileMeetingItems; each appointment goes through FileAppointmentItem, which
        /// never writes a comment or review stamp.
        /// </summary>
        public void FileAppointmentItems(SQLiteTransaction filerTransaction, SQLiteTransaction itemTransaction, ObservableCollection<FilingAppointmentItem> filingAppointmentItems, List<string> locationGuids, FilingOptions filingOptions, Processor processor, bool isFilingOnSend)
        {
            int itemsCount = filingAppointmentItems.Count;
            if (itemsCount == 0)
            {
                ManagedAddInLogger.Instance.Log("No appointment items selected for queueing", string.Empty, ReportLevelType.Info);
                return;
            }

            ManagedAddInLogger.Instance.Log("Queue the appointment Items for filing", "Item Count = " + itemsCount.ToString(CultureInfo.InvariantCulture), ReportLevelType.Info);

            try
            {
                foreach (FilingAppointmentItem filingAppointmentItem in filingAppointmentItems)
                {
                    FileAppointmentItem(filerTransaction, itemTransaction, locationGuids, filingOptions, processor, isFilingOnSend, filingAppointmentItem);
                }
            }
            finally
            {
                using (Stores db = new Stores())
                {
                    foreach (string locationGuid in locationGuids)
                    {
                        db.PinStore(locationGuid);
                    }
                }
            }

            ManagedAddInLogger.Instance.Log("Queueing the appointment items for filing completed successfully", string.Empty, ReportLevelType.Info);
        }

        /// <summary>
        /// Same shape as the other batches; report items are fetched and queued through
        /// FileReportItem.
        /// </summary>
        public void FileReportItems(SQLiteTransaction filerTransaction, SQLiteTransaction itemTransaction, ObservableCollection<FilingReportItem> filingReportItems, List<string> locationGuids, FilingOptions filingOptions, Processor processor, bool isFilingOnSend)
        {
            int itemsCount = filingReportItems.Count;
            if (itemsCount == 0)
            {
                ManagedAddInLogger.Instance.Log("No report items selected for queueing", string.Empty, ReportLevelType.Info);
                return;
            }

            ManagedAddInLogger.Instance.Log("Queue the report items for filing", "Item Count = " + itemsCount.ToString(CultureInfo.InvariantCulture), ReportLevelType.Info);

            try
            {
                foreach (FilingReportItem reportItem in filingReportItems)
                {
                    FileReportItem(filerTransaction, itemTransaction, locationGuids, filingOptions, processor, isFilingOnSend, reportItem);
                }
            }
            finally
            {
                using (Stores db = new Stores())
                {
                    foreach (string locationGuid in locationGuids)
                    {
                        db.PinStore(locationGuid);
                    }
                }
            }

            ManagedAddInLogger.Instance.Log("Queueing the appointment items for filing completed successfully", string.Empty, ReportLevelType.Info);
        }

        /// <summary>
        /// Files a collection of items to a single location using the default filing options.
        /// </summary>
        public void FileMessagesWithDefaultSettings(ObservableCollection<object> items, string locationGuid, FilingMode filingMode,
            QuickFileTelemetryContext? quickFileContext = null)
        {
            // Files every item to the single locationGuid using default options and commits both
            // databases here. When filingMode is InspectorFiling, a single-item check may first
            // stop the run or swap the item. After queueing it links recipients to the location,
            // posts a cache-refresh message and emits telemetry.
            ManagedAddInLogger.Instance.Log("Filing messages with default settings to the location", locationGuid, ReportLevelType.Info);

            // Segregate the messages into respective types
            MessagesProcessor.SeggregateMessages(items, out var filingMailItems, out var filingMeetingItems, out var filingReportItems, out var filingAppointmentItems);

            // Outside inspector mode this stays true, so filing always proceeds. In inspector mode
            // only the first list with exactly one entry is checked, in the order mail, meeting,
            // appointment, report. If none has exactly one entry, the value stays true.
            bool allowDiscloseRecipients = true;
            if (filingMode == FilingMode.InspectorFiling)
            {
                if (filingMailItems.Count == 1)
                {
                    // items[0] is taken to be that single mail item, because in inspector mode
                    // only the opened item is passed in.
                    if (FilingHelper.CheckIfDownloadedMCItem(items[0]))
                    {
                        ManagedAddInLogger.Instance.Log("Case of downloaded item from stub opened in inspector", string.Empty, ReportLevelType.Info);

                        // The opened item is set aside and a copy made in an Outlook folder is
                        // filed in its place. The copy, not the original, also goes through
                        // CanProceedToFile.
                        MailItem filingMailItemObj = FilingHelper.CreateCopyofItemInOutlookFolder(items[0] as MailItem);
                        filingMailItems.Clear();
                        filingMailItems.Add(new FilingMailItem(filingMailItemObj, new Communicator(), false));
                        allowDiscloseRecipients = FilingHelper.CanProceedToFile(filingMailItems[0]);
                    }
                    else if (MessagesProcessor.IsDownloadedVaultItem(items[0] as MailItem))
                    {
                        // This is the case of vault item which is downloaded
                        PropertyAccessor propertyAccessor = (items[0] as MailItem).PropertyAccessor;

                        try
                        {
                            // The downloaded item's custom headers carry the parent's entry ID and
                            // store ID. The parent message fetched with them replaces the
                            // downloaded copy in the list.
                            string parentEntryId = Message.GetCustomHeader(propertyAccessor, "mmparentitementryid", true);
                            string parentStoreId = Message.GetCustomHeader(propertyAccessor, "mmparentitemstoreentryid", true);

                            object oParentMsg = Utilities.GetItemByEntryId(parentEntryId, parentStoreId);

                            MailItem parentMailItem = oParentMsg as MailItem;
                            filingMailItems.Clear();
                            filingMailItems.Add(new FilingMailItem(parentMailItem, new Communicator(), false));
                            allowDiscloseRecipients = FilingHelper.CanProceedToFile(filingMailItems[0]);
                        }
                        finally
                        {
                            // The accessor is released even when a header read or the lookup
                            // throws.
                            if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
                        }
                    }
                    else
                    {
                        allowDiscloseRecipients = FilingHelper.CanProceedToFile(filingMailItems[0]);
                    }
                }
                else if (filingMeetingItems.Count == 1)
                {
                    allowDiscloseRecipients = FilingHelper.CanProceedToFile(filingMeetingItems[0]);
                }
                else if (filingAppointmentItems.Count == 1)
                {
                    allowDiscloseRecipients = FilingHelper.CanProceedToFile(filingAppointmentItems[0]);
                }
                else if (filingReportItems.Count == 1)
                {
                    allowDiscloseRecipients = FilingHelper.CanProceedToFile(filingReportItems[0]);
                }

            }

            // When false, nothing is queued and no suggestions, broadcast or telemetry follow; the
            // method returns without a message.
            if (allowDiscloseRecipients)
            {
                // Determine if appointment options should be used
                bool appointmentOption = false;
                // A single appointment anywhere in the selection switches the whole run to
                // appointment defaults, and the mail, meeting and report items in the same run use
                // them too.
                if (filingAppointmentItems.Count > 0)
                {
                    appointmentOption = true;
                }

                FilingOptions filingOptions = FilingHelper.GetDefaultFilingOptions(appointmentOption);

                // Flags are computed once before any item is queued. Per-item edits later OR
                // FilingChangesItem into the same options object.
                FilingHelper.CalculateExtraOptionsFlags(filingOptions);

                try
                {
                    // One Processor instance is passed to all four batches.
                    Processor processor = new Processor();

                    // The filer transaction is opened first and the item-data one nested inside.
                    // The item-data commit runs first, then the filer commit once the inner block
                    // is left. If any batch throws, neither Commit line is reached and the usings
                    // dispose the transactions without committing.
                    using (FilerDb filerDb = new FilerDb())
                    using (SQLiteTransaction filerTransaction = filerDb.BeginTransaction())
                    {
                        using (ItemDataDb itemData = new ItemDataDb())
                        using (SQLiteTransaction itemTransaction = itemData.BeginTransaction())
                        {
                            // A one-element list means each item is queued exactly once, and it
                            // satisfies FileItem's read of locationGuids[0].
                            System.Collections.Generic.List<string> locationGuids = new System.Collections.Generic.List<string>() { locationGuid };

                            // Passing false for filing-on-send means no sending-item headers are
                            // written, no replied-to message is filed, and the pending stamp may
                            // be applied.
                            FileMailItems(filerTransaction, itemTransaction, filingMailItems, locationGuids, filingOptions, processor, false, false);
                            FileMeetingItems(filerTransaction, itemTransaction, filingMeetingItems, locationGuids, filingOptions, processor, false);
                            FileAppointmentItems(filerTransaction, itemTransaction, filingAppointmentItems, locationGuids, filingOptions, processor, false);
                            FileReportItems(filerTransaction, itemTransaction, filingReportItems, locationGuids, filingOptions, processor, false);

                            itemTransaction.Commit();
                        }

                        filerTransaction.Commit();
                    }
                }
                catch (SQLiteException exception)
                {
                    // On Busy the user is warned and the error is logged, but execution continues.
                    // The success log, suggestion update, broadcast and telemetry below all still
                    // run although nothing was committed. Any other SQLite error is rethrown and
                    // skips all of that, as does any non-SQLite exception.
                    if (exception.ResultCode == SQLiteErrorCode.Busy)
                    {
                        CustomMessageBox.Show(Resources.WarningFileMessageDatabaseBusy, "ValvaRo", MessageBoxIcon.Warning);

                        ManagedAddInLogger.Instance.Log("Unable to file messages (database busy).", exception, ReportLevelType.Warning);
                    }
                    else
                    {
                        ManagedAddInLogger.Instance.Log("Unable to file messages (Unknown SQLiteException).", exception, ReportLevelType.Warning);
                        throw;
                    }
                }
                ManagedAddInLogger.Instance.Log("Queued all items successfuly", string.Empty, ReportLevelType.Info);

                // Update suggested locations for all recipients since we're filing to this specific location
                try
                {
                    using (Stores db = new Stores())
                    {
                        // Recipients come from the mail, meeting and appointment lists only;
                        // report items add none. The HashSet means each address is updated once,
                        // and all updates share one transaction committed at the end.
                        System.Collections.Generic.HashSet<string> recipients = FilingHelper.GetRecipientsForSuggestedLocations(filingMailItems, filingMeetingItems, filingAppointmentItems);
                        using (System.Data.SQLite.SQLiteTransaction tr = db.BeginTransaction())
                        {
                            foreach (string emailAddress in recipients)
                            {
                                Stores.UpdateContactEmailStoresLink(tr, emailAddress, string.Empty, locationGuid);
                            }
                            tr.Commit();
                        }
                    }
                }
                catch (System.Data.SQLite.SQLiteException exception)
                {
                    // Unlike the queueing step, Busy here is only logged with no message box, and
                    // the broadcast and telemetry below still run.
                    if (exception.ResultCode == SQLiteErrorCode.Busy)
                    {
                        ManagedAddInLogger.Instance.Log("Unable to update suggested locations (database busy).", exception, ReportLevelType.Warning);
                    }
                    else
                    {
                        ManagedAddInLogger.Instance.Log("Unable to update suggested locations (Unknown SQLiteException).", exception, ReportLevelType.Warning);
                        throw;
                    }
                }

                // Trigger cache refresh
                global::ValvaRo.Common.Native.Wrappers.BroadcastRegisteredMessage("Pellenex-ValvaRo-Filer-CacheItems");
                // The message is posted once per run, after both database phases, whether or not
                // the suggestion update succeeded with Busy.
                ManagedAddInLogger.Instance.Log("posted Pellenex-ValvaRo-Filer-CacheItems", string.Empty, ReportLevelType.Info);

                // Emit email_filed_quickmenu telemetry
                try
                {
                    System.Collections.Generic.Dictionary<string, object> filedProps;
                    // With a context, the properties record a non-drag filing to one location plus
                    // the suggestion count, whether the location was suggested, its rank and the
                    // protocol. Without one, only the mode name is sent, such as "InspectorFiling"
                    // from FilingMode.InspectorFiling.ToString().
                    if (quickFileContext.HasValue)
                    {
                        QuickFileTelemetryContext ctx = quickFileContext.Value;
                        filedProps = Utilities.BuildEmailFiledProperties(filingMode, isDragAndDrop: false, fileLocationCount: 1, ctx.SuggestionsCount, ctx.IsSuggested, ctx.Rank, ctx.Protocol);
                    }
                    else
                    {
                        filedProps = new System.Collections.Generic.Dictionary<string, object> { { "filing_mode", filingMode.ToString() } };
                    }
                    global::ValvaRo.Telemetry.TelemetryClientFactory.Instance.Track("email_filed_quickmenu", filedProps);
                }
                catch (System.Exception telemEx)
                {
                    // Every telemetry failure is swallowed here so it can never undo or abort the
                    // filing that has already run; it is recorded through the separate
                    // TelemetryLogger at Error level.
                    TelemetryLogger.Instance.Log("Quick File email_filed_quickmenu telemetry failed", telemEx, ReportLevelType.Error);
                }
            }
        }
        #endregion

        #region Private Methods


        /// <summary>
        /// Sets the subject to "[pending]" followed directly, with no space, by the subject left
        /// after StripSubjectTags, then saves. For example, a subject "Budget" that
        /// StripSubjectTags leaves unchanged becomes "[pending]Budget". Callers invoke it only
        /// after the item is queued, so a failed stamp cannot stop queueing.
        /// </summary>
        private static void ApplyPendingStamptoSubject(dynamic item)
        {
            try
            {
                // Prefix the subject with [pending]
                item.Subject = "[pending]" + MMUtils.StripSubjectTags(item.Subject);
                item.Save();
            }
            catch (COMException exception)
            {
                // With HexNumber, the eight hex digits fill all 32 bits, so the parsed int is
                // negative and can equal the signed COMException.ErrorCode. A match is logged at
                // Error, any other COM error at Warning, and neither is rethrown. Non-COM
                // exceptions propagate to the caller.
                int accessDeniedExceptionErrorCode = int.Parse("80020009", System.Globalization.NumberStyles.HexNumber);
                if (exception.ErrorCode == accessDeniedExceptionErrorCode)
                {
                    ManagedAddInLogger.Instance.Log("Failed to add pending tag to the subject", exception, ReportLevelType.Error);
                }
                else
                {
                    ManagedAddInLogger.Instance.Log("Unknown error while adding pending tag to the subject", exception, ReportLevelType.Warning);
                }
            }
        }

        /// <summary>
        /// Picks at most one delegate. An empty filer name does nothing. A non-empty graphMessageId
        /// always wins and calls legacyViaGraph, if set, then returns even when the GUID is also
        /// present. Otherwise byGuidViaGraph runs only when both the GUID and the delegate are
        /// present. For example, ("", "Name", "g1", a, b) calls b("g1", "Name").
        /// </summary>
        internal static void ApplyMmFiledBy(
            string graphMessageId,
            string filedByName,
            string sendingItemGuid,
            Action<string, string> legacyViaGraph,
            Action<string, string> byGuidViaGraph)
        {
            if (string.IsNullOrEmpty(filedByName))
            {
                return;
            }

            if (!string.IsNullOrEmpty(graphMessageId))
            {
                legacyViaGraph?.Invoke(graphMessageId, filedByName);
                return;
            }

            if (!string.IsNullOrEmpty(sendingItemGuid) && byGuidViaGraph != null)
            {
                byGuidViaGraph(sendingItemGuid, filedByName);
            }
        }

        /// <summary>
        /// Shared tail of every per-type method: records the filer, chooses an item GUID, writes
        /// on-send headers when needed, gathers attachment information once and queues one entry
        /// per location. Both transactions belong to the caller, and nothing here commits.
        /// </summary>
        private static void FileItem(SQLiteTransaction filerTransaction, SQLiteTransaction itemTransaction, List<string> locationGuids, FilingOptions filingOptions, bool isFilingOnSend, Processor processor, FilingOutlookItem filingOutlookItem, MailItemFilingInformation filingItemInformation, string presetitemguid = null)
        {
            try
            {
                FilingNowItem filingNowItem = filingOutlookItem as FilingNowItem;
                if (filingNowItem != null)
                {
                    // Record who filed the item through Graph
                    ApplyMmFiledBy(
                        filingNowItem.GraphMessageId,
                        filingNowItem.FiledByName,
                        filingNowItem.SendingItemGuid,
                        Utilities.SetMmFiledByViaGraph,
                        Utilities.SetMmFiledByByGuidViaGraph);
                }
                else
                {
                    // Outlook items get the filer written as a custom header
                    string fileBy = OutlookUserInformation.UserName;
                    // Non-FilingNowItem entries get the current Outlook user name written to the
                    // mmfiledby header.
                    Message.SetCustomHeader(filingOutlookItem, "mmfiledby", fileBy, true);
                }

                string itemguid;
                // Only FileNowItem passes a preset, its SendingItemGuid; every other caller passes
                // null, so those items get a fresh GUID on each call.
                if (string.IsNullOrEmpty(presetitemguid))
                {
                    itemguid = System.Guid.NewGuid().ToString();
                }
                else
                {
                    itemguid = presetitemguid;
                }

                // On send, the item GUID and the first location are written as headers. This needs
                // at least one location; an empty list throws at locationGuids[0], and the general
                // catch below logs and rethrows it.
                if (isFilingOnSend)
                {
                    Message.SetCustomHeader(filingOutlookItem, "mmsendingitemguid", itemguid, false);
                    Message.SetCustomHeader(filingOutlookItem, "mmsuggestedguid", locationGuids[0], true);
                }

                // Attachment information is built once from filingOptions and the same read-only
                // view is passed for every location.
                List<AttachmentFilingInformation> attachmentsInformation = FilingHelper.GetAttachmentsInformation(filingOutlookItem, filingOptions);

                ManagedAddInLogger.Instance.Log("QueueForFiling - Start", itemguid, ReportLevelType.Info);
                var staticroute1StartTime = System.DateTime.Now;
                // Each location gets its own queue entry, all with the same item GUID and always
                // FilingMethod.Drag, whatever the filing mode; three locations give three calls.
                foreach (string guid in locationGuids)
                {
                    // Queue for filing
                    Processor.QueueForFiling(filerTransaction, itemTransaction, filingItemInformation, itemguid, guid, attachmentsInformation.AsReadOnly(), filingOptions, FilingMethod.Drag);
                }

                // Elapsed wall-clock time is logged in seconds using invariant formatting, for
                // example "0.25".
                var timeDifference = System.DateTime.Now - staticroute1StartTime;
                ManagedAddInLogger.Instance.Log("QueueForFiling - End  (delay s)", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", timeDifference.TotalSeconds), ReportLevelType.Info);
            }
            catch (COMException exception)
            {
                // Both handlers log at Warning and rethrow. The exception ends the calling batch
                // loop and reaches the transaction owner. The COM handler must come first because
                // COMException is also a System.Exception.
                ManagedAddInLogger.Instance.Log("COMException occurred", exception, ReportLevelType.Warning);
                throw;
            }
            catch (System.Exception exception)
            {
                ManagedAddInLogger.Instance.Log("Unhandled exception occurred", exception, ReportLevelType.Warning);
                throw;
            }
        }

        /// <summary>
        /// No Outlook COM object is fetched, edited, stamped pending or released here. The
        /// filing-on-send flag comes from the entry's own information rather than a batch argument,
        /// and SendingItemGuid becomes the item GUID, or a fresh one when empty.
        /// </summary>
        private void FileNowItem(SQLiteTransaction filerTransaction, SQLiteTransaction itemTransaction, FilingNowItem filingMailItem, List<string> locationGuids, FilingOptions filingOptions, Processor processor, bool repliedToMessage)
        {
            MailItemFilingInformation filingItemInformation = FilingHelper.GetNowItemInformation(filingMailItem);

            FileItem(filerTransaction, itemTransaction, locationGuids, filingOptions, filingItemInformation.FilingOnSend, processor, filingMailItem, filingItemInformation, filingMailItem.SendingItemGuid);
        }

        /// <summary>
        /// Order per mail item: fetch it, optionally edit it, build its filing information, queue
        /// it, stamp it pending, then file the message it replied to when sending. Every COM object
        /// it obtains is released in a finally block.
        /// </summary>
        private void FileMailItem(SQLiteTransaction filerTransaction, SQLiteTransaction itemTransaction, FilingMailItem filingMailItem, List<string> locationGuids, FilingOptions filingOptions, Processor processor, bool isFilingOnSend, bool repliedToMessage)
        {
            // A null item shows an error box and returns without throwing, so the batch continues
            // and the finally block below is never entered.
            MailItem mailItem = filingMailItem.GetItem();
            if (mailItem == null)
            {
                ManagedAddInLogger.Instance.Log("GetMailItemInformation mailItem == null", string.Empty, ReportLevelType.Info);
                CustomMessageBox.Show("ValvaRo error, item will not be filed. (mailItem is null)", "ValvaRo", MessageBoxIcon.Error);
                return;
            }

            try
            {
                // Set subject, comment and categories
                if (messageProcessor != null && !filingMailItem.IsEnterpriseVaultItem)
                {
                    // Edits need a messageProcessor and are skipped for Enterprise Vault items.
                    // They run before the filing information is built and before FileItem queues
                    // the item, so any FilingChangesItem flag they add is already on filingOptions
                    // when the item is queued.
                    SetSubject(mailItem);
                    SetComment(mailItem, filingOptions);
                    SetCategories(mailItem, filingOptions);

                    // Set reviewed flag
                    if (filingOptions.MarkReviewed)
                    {
                        // The stamp is appended after SetSubject, so a subject replaced from the
                        // dialog gets the stamp on its new text.
                        SetReviewTag(mailItem, filingOptions);
                    }
                }

                // Get the extra filing information for this mail item
                MailItemFilingInformation filingItemInformation = FilingHelper.GetMailItemInformation(filingMailItem, mailItem, isFilingOnSend);

                // A null preset gives this item a fresh GUID.
                FileItem(filerTransaction, itemTransaction, locationGuids, filingOptions, isFilingOnSend, processor, filingMailItem, filingItemInformation, null);

                // The pending stamp is applied only after queueing, and never when filing on send
                // or for Enterprise Vault items.
                if (FilingHelper.DerivedSubjectChangesAllowed && !isFilingOnSend && !filingMailItem.IsEnterpriseVaultItem)
                {
                    ApplyPendingStamptoSubject(mailItem);
                }

                // Also file the message being replied to
                if (isFilingOnSend & repliedToMessage)
                {
                    // The header value is expected to be "entryId|storeId"; for example, "A1|S9"
                    // looks up entry "A1" in store "S9". An empty header, or one that splits into
                    // any number of parts other than two, is skipped without a log entry.
                    PropertyAccessor propertyAccessor = mailItem.PropertyAccessor;

                    try
                    {
                        string repliedToItemEntryIDString = Message.GetCustomHeader(propertyAccessor, "mmRepliedToItem", true);
                        if (!string.IsNullOrEmpty(repliedToItemEntryIDString))
                        {
                            string[] repliedToItemEntryIDArray = repliedToItemEntryIDString.Split(new char[] { '|' });
                            if (repliedToItemEntryIDArray.Length == 2)
                            {
                                object oSavedMsg = null;

                                try
                                {
                                    oSavedMsg = Utilities.GetItemByEntryId(repliedToItemEntryIDArray[0], repliedToItemEntryIDArray[1]);

                                    FileRepliedToItem(filerTransaction, itemTransaction, locationGuids, filingOptions, processor, oSavedMsg);
                                }
                                catch (System.Exception exception1)
                                {
                                    // Any failure while fetching or filing the replied-to message
                                    // is logged at Warning and swallowed, so the sent message's
                                    // own queue entry stands.
                                    ManagedAddInLogger.Instance.Log("Error in filing the replied to message", exception1, ReportLevelType.Warning);
                                }
                                finally
                                {
                                    if (oSavedMsg != null)
                                    {
                                        // The fetched object is released even when filing it
                                        // throws; FileRepliedToItem reads its EntryID before this
                                        // point.
                                        if (Marshal.IsComObject(oSavedMsg)) Marshal.ReleaseComObject(oSavedMsg);
                                    }
                                }
                            }

                        }
                    }
                    finally
                    {
                        // The accessor is released whether or not the header read or the
                        // replied-to filing succeeds.
                        if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
                    }
                }
            }
            finally
            {
                // Runs for every item that was fetched, including when queueing throws, so the COM
                // reference is always dropped before the exception moves on.
                if (Marshal.IsComObject(mailItem)) Marshal.ReleaseComObject(mailItem);
            }
        }

        /// <summary>
        /// Same sequence as FileMailItem, except that the item is not checked for null, there is no
        /// Enterprise Vault exception, and no replied-to message is filed. The filing information
        /// is built from the report item alone, without its wrapper.
        /// </summary>
        private void FileReportItem(SQLiteTransaction filerTransaction, SQLiteTransaction itemTransaction, List<string> locationGuids, FilingOptions filingOptions, Processor processor, bool isFilingOnSend, FilingReportItem filingReportItem)
        {
            ReportItem reportItem = filingReportItem.GetItem();
            try
            {
                // Set subject, comment and categories
                if (messageProcessor != null)
                {
                    SetSubject(reportItem);
                    SetComment(reportItem, filingOptions);
                    SetCategories(reportItem, filingOptions);

                    // Set reviewed flag
                    if (filingOptions.MarkReviewed)
                    {
                        SetReviewTag(reportItem, filingOptions);
                    }
                }

                // Get the extra filing information for this mail item
                MailItemFilingInformation filingItemInformation = FilingHelper.GetReportItemInformation(reportItem, isFilingOnSend);

                FileItem(filerTransaction, itemTransaction, locationGuids, filingOptions, isFilingOnSend, processor, filingReportItem, filingItemInformation, null);

                if (FilingHelper.DerivedSubjectChangesAllowed && !isFilingOnSend)
                {
                    ApplyPendingStamptoSubject(reportItem);
                }
            }
            finally
            {
                if (Marshal.IsComObject(reportItem)) Marshal.ReleaseComObject(reportItem);
            }
        }

        /// <summary>
        /// Same sequence as FileReportItem; meeting items get subject, comment, categories and
        /// optional review stamp, then are queued and stamped pending unless filing on send.
        /// </summary>
        private void FileMeetingItem(SQLiteTransaction filerTransaction, SQLiteTransaction itemTransaction, List<string> locationGuids, FilingOptions filingOptions, Processor processor, bool isFilingOnSend, FilingMeetingItem filingMeetingItem)
        {
            MeetingItem meetingItem = filingMeetingItem.GetItem();
            try
            {
                // Set subject, comment and categories
                if (messageProcessor != null)
                {
                    SetSubject(meetingItem);
                    SetComment(meetingItem, filingOptions);
                    SetCategories(meetingItem, filingOptions);

                    // Set reviewed flag
                    if (filingOptions.MarkReviewed)
                    {
                        SetReviewTag(meetingItem, filingOptions);
                    }
                }

                // Get the extra filing information for this mail item
                MailItemFilingInformation filingItemInformation = FilingHelper.GetMeetingItemInformation(filingMeetingItem, meetingItem, isFilingOnSend);

                FileItem(filerTransaction, itemTransaction, locationGuids, filingOptions, isFilingOnSend, processor, filingMeetingItem, filingItemInformation, null);

                if (FilingHelper.DerivedSubjectChangesAllowed && !isFilingOnSend)
                {
                    ApplyPendingStamptoSubject(meetingItem);
                }
            }
            finally
            {
                if (Marshal.IsComObject(meetingItem)) Marshal.ReleaseComObject(meetingItem);
            }
        }

        /// <summary>
        /// Appointments only get subject and categories from the dialog. No comment is written and
        /// no review stamp is added, even when MarkReviewed is set.
        /// </summary>
        private void FileAppointmentItem(SQLiteTransaction filerTransaction, SQLiteTransaction itemTransaction, List<string> locationGuids, FilingOptions filingOptions, Processor processor, bool isFilingOnSend, FilingAppointmentItem filingAppointmentItem)
        {
            AppointmentItem appointmentItem = filingAppointmentItem.GetItem();
            try
            {
                // Set subject and categories
                if (messageProcessor != null)
                {
                    SetSubject(appointmentItem);
                    SetCategories(appointmentItem, filingOptions);
                }

                // Get the extra filing information for this filing item
                MailItemFilingInformation filingItemInformation = FilingHelper.GetAppointmentItemInformation(filingAppointmentItem, appointmentItem, isFilingOnSend);

                FileItem(filerTransaction, itemTransaction, locationGuids, filingOptions, isFilingOnSend, processor, filingAppointmentItem, filingItemInformation, null);

                if (FilingHelper.DerivedSubjectChangesAllowed && !isFilingOnSend)
                {
                    ApplyPendingStamptoSubject(appointmentItem);
                }
            }
            finally
            {
                if (Marshal.IsComObject(appointmentItem)) Marshal.ReleaseComObject(appointmentItem);
            }
        }

        /// <summary>
        /// Files the message a sent reply answers, to the same locations, and records its EntryID.
        /// No subject, comment, category or review edits are applied to it.
        /// </summary>
        private void FileRepliedToItem(SQLiteTransaction filerTransaction, SQLiteTransaction itemTransaction, List<string> locationGuids, FilingOptions filingOptions, Processor processor, object outlookObject)
        {
            MailItem replyToItem = outlookObject as MailItem;
            if (replyToItem != null)
            {
                ManagedAddInLogger.Instance.Log("Filing the message being replied to", string.Empty, ReportLevelType.Info);
                FilingMailItem filingMailItem = new FilingMailItem(replyToItem, new Communicator(), false);
                // The reply keeps the caller's after-filing choice but never files attachments;
                // the other two constructor arguments are fixed at false.
                FilingOptions replyFilingOptions = new FilingOptions(false, false, filingOptions.AfterFilingOption, FileAttachmentOptions.NotToFileAnyAttachment);
                MailItemFilingInformation replyFilingMailItem = FilingHelper.GetMailItemInformation(filingMailItem, replyToItem, false);

                // Filing-on-send is false here, so no sending headers are written, a fresh GUID is
                // chosen, and the pending stamp below may apply.
                FileItem(filerTransaction, itemTransaction, locationGuids, replyFilingOptions, false, processor, filingMailItem, replyFilingMailItem);

                if (FilingHelper.DerivedSubjectChangesAllowed && !filingMailItem.IsEnterpriseVaultItem)
                {
                    ApplyPendingStamptoSubject(replyToItem);
                }

                // EntryID is read while the COM object is still alive; the caller releases it
                // after this method returns.
                RepliedToItemEntryID = replyToItem.EntryID;
            }
            else
            {
                ManagedAddInLogger.Instance.Log("Not a mail item, skipping filing the message being replied to", string.Empty, ReportLevelType.Info);
            }
        }

        /// <summary>
        /// Only acts when the dialog covers exactly one message. The current subject, passed
        /// through StripSubjectTags, is compared culture-sensitively with the dialog subject, and
        /// the item is written and saved only when they differ. Unlike the comment and category
        /// edits, this does not add FilingChangesItem.
        /// </summary>
        private void SetSubject(dynamic item)
        {
            if (messageProcessor.MessagesCount == 1)
            {
                if (((string)MMUtils.StripSubjectTags(item.Subject)).Equals(messageProcessor.Subject, StringComparison.CurrentCulture) == false)
                {
                    try
                    {
                        item.Subject = messageProcessor.Subject;
                        item.Save();
                    }
                    catch (COMException exception)
                    {
                        // Same error-code handling as ApplyPendingStamptoSubject: COM errors are
                        // logged, never rethrown, so filing continues with the old subject.
                        int accessDeniedExceptionErrorCode = int.Parse("80020009", System.Globalization.NumberStyles.HexNumber);
                        if (exception.ErrorCode == accessDeniedExceptionErrorCode)
                        {
                            ManagedAddInLogger.Instance.Log("Failed to update the subject", exception, ReportLevelType.Error);
                        }
                        else
                        {
                            ManagedAddInLogger.Instance.Log("Unknown error while adding updating the subject", exception, ReportLevelType.Warning);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An empty dialog comment leaves the item untouched. Otherwise the stored comment is read
        /// through the accessor and, only if it differs under current-culture comparison, replaced
        /// and FilingChangesItem added to the shared options.
        /// </summary>
        private void SetComment(dynamic item, FilingOptions filingOptions)
        {
            if (!string.IsNullOrEmpty(messageProcessor.Comment))
            {
                dynamic propertyAccessor = item.PropertyAccessor;

                try
                {
                    // Check the existing comments
                    if (((string)Message.GetComment(propertyAccessor)).Equals(messageProcessor.Comment, StringComparison.CurrentCulture) == false)
                    {
                        // Set the new comments
                        Message.SetComment(item, messageProcessor.Comment);

                        filingOptions.ExtraOptionsFlags = filingOptions.ExtraOptionsFlags | ExtraOptions.FilingChangesItem;
                    }
                }
                finally
                {
                    if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
                }
            }
        }

        /// <summary>
        /// Comparison ignores case, so "Red" already on the item with "red" requested causes no
        /// write. After writing, the categories are read back; the flag is added only when the
        /// read-back differs from the value before the write. For example, "A" replaced by "B"
        /// reads back "B" and sets the flag, while a read-back still equal to "A" leaves it unset.
        /// </summary>
        private void SetCategories(dynamic item, FilingOptions filingOptions)
        {
            if (!string.IsNullOrEmpty(messageProcessor.CategoryTags))
            {
                dynamic propertyAccessor = item.PropertyAccessor;

                try
                {
                    // Check the existing categories
                    string existingCategories = Message.GetCategories(propertyAccessor);
                    if (existingCategories.Equals(messageProcessor.CategoryTags, StringComparison.OrdinalIgnoreCase) == false)
                    {
                        // Set the new categories
                        Message.SetCategories(item, messageProcessor.CategoryTags);

                        // Check if Outlook is modifying the categories automatically
                        if (((string)Message.GetCategories(propertyAccessor)).Equals(existingCategories, StringComparison.OrdinalIgnoreCase) == false)
                        {
                            // Yes it is, set the flag as a backup (don't overwrite categories later)
                            filingOptions.ExtraOptionsFlags = filingOptions.ExtraOptionsFlags | ExtraOptions.FilingChangesItem;
                        }
                    }
                }
                finally
                {
                    // The accessor is released even if reading or writing categories throws.
                    if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
                }
            }
        }

        /// <summary>
        /// Appends the review stamp through the public overload, then adds FilingChangesItem so the
        /// queued entry records that filing changed the item.
        /// </summary>
        private static void SetReviewTag(dynamic item, FilingOptions filingOptions)
        {
            FilingProcessor.SetReviewTag(item);
            filingOptions.ExtraOptionsFlags = filingOptions.ExtraOptionsFlags | ExtraOptions.FilingChangesItem;
        }

        /// <summary>
        /// Builds the review stamp string using current date/time, reviewer name, and reviewer initials.
        /// </summary>
        /// <returns>The formatted review stamp string.</returns>
        private static string BuildReviewStamp()
        {
            // Values come from UTC time, and each %…% token in the user's pattern becomes a
            // numbered format slot. Day, month, hour, minute and second are padded to two digits,
            // the short year is year % 100 padded to two and the long year padded to four. For
            // example, "%ReviewerInitial% %Reviewed_d%/%Reviewed_m%" with initials "AB", day 7 and
            // month 3 gives "AB 07/03". Because the result goes through string.Format, any literal
            // brace in the pattern must be doubled or formatting throws.
            DateTime now = DateTime.UtcNow;
            int day = now.Day;
            int month = now.Month;
            int year = now.Year;
            int hour = now.Hour;
            int minute = now.Minute;
            int second = now.Second;
            string username = OutlookUserInformation.UserName;
            string initials = OutlookUserInformation.UserInitials;
            string reviewStamp = string.Format(
                UserSettings.ReviewStampPattern
                    .Replace("%ReviewerName%", "{0}")
                    .Replace("%ReviewerInitial%", "{1}")
                    .Replace("%Reviewed_d%", "{2:D2}")
                    .Replace("%Reviewed_m%", "{3:D2}")
                    .Replace("%Reviewed_y%", "{4:D2}")
                    .Replace("%Reviewed_Y%", "{5:D4}")
                    .Replace("%Reviewed_H%", "{6:D2}")
                    .Replace("%Reviewed_M%", "{7:D2}")
                    .Replace("%Reviewed_S%", "{8:D2}")
                , username, initials, day, month, (year % 100), year, hour, minute, second
            );
            return reviewStamp;
        }

        #endregion
    }
}
