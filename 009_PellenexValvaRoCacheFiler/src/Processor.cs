/*
 * Moves queued mail items through the filing pipeline and out to their storage locations.
 * QueueForFiling writes an item as "Marked", or "SendQueued" when filed on send, into the filer
 * and item-data databases. CacheItems saves each "Marked" message from Outlook to the cache folder
 * and sets it to "Cached". FileItems then uploads each cached message through UploadMessage, which
 * picks a branch from the prefix of the location's store path and sets the item to "Uploaded" on
 * success or flags an error. Upload is a separate entry point that copies a file to a location
 * given by protocol, without touching the databases.
 */
using Cyredor.DmLib.Clr;
using ValvaRo.SharePoint.REST;
using Microsoft.Win32;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Attachment;
using Pellenex.ValvaRo.Locations;
using Pellenex.ValvaRo.StoresDb;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using static Pellenex.ValvaRo.CacheFiler.Logger;
using static Pellenex.ValvaRo.Attachment.Filer;

namespace Pellenex.ValvaRo.CacheFiler
{
    /// <summary>
    /// This class deals with pulling the items out of the database 
    /// and interacting with the locations.
    /// </summary>
    public class Processor : IDisposable, IReporter
    {
        /// <summary>
        /// Static, so every Processor shares it, and each constructor run overwrites it from user
        /// settings. UploadMessage reads it to choose between the legacy SharePoint uploader and
        /// the REST uploader.
        /// </summary>
        private static bool allowLegacySharePointFiling;
        /// <summary>
        /// Set only by Dispose(true). CheckDisposed tests it before database work and throws
        /// ObjectDisposedException.
        /// </summary>
        private bool disposed;
        private string valvarodatafolder;
        /// <summary>
        /// Holds the per-item message data (sender, recipients, subject, body) that QueueForFiling
        /// stores next to the filer record, and that RetrieveFilingDetails joins back in.
        /// </summary>
        private ItemDataDb sqlItemDataDb;
        /// <summary>
        /// Maps location guids to store paths, descriptions and collections. UploadMessage and
        /// CheckandFileAttachments use it to turn an item's LocationGuid into a target path.
        /// </summary>
        private Stores stores;
        /// <summary>
        /// Filer database holding each item's status, key, filename, flags and attachment queue.
        /// Every status change in this class goes through it.
        /// </summary>
        private FilerDb filingDb;
        private Pellenex.ValvaRo.Attachment.StartupController attachmentController;
        private Cyredor.DmLib.Clr.StartupController dmlibStartupController;
        private string fullUploadedPath = string.Empty;

        /// <summary>
        /// Opens both databases and the store table, starts the two startup controllers, and caches
        /// the legacy SharePoint setting. All of these are disposed together in Dispose(bool).
        /// </summary>
        public Processor()
        {
            logger.Profile();
            stores = new Stores();
            filingDb = new FilerDb();
            valvarodatafolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                    "\\Pellenex\\ValvaRo\\";
            sqlItemDataDb = new ItemDataDb();
            logger.Profile();
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string appName = "ValvaRo";
            attachmentController = new Pellenex.ValvaRo.Attachment.StartupController();
            dmlibStartupController = new Cyredor.DmLib.Clr.StartupController(appName, executingAssembly);
            logger.Profile();
            // The value is read once here, so a change to the setting reaches UploadMessage only
            // after a new Processor is constructed.
            allowLegacySharePointFiling = Common.Registry.UserSettings.AllowLegacySharePointFiling;
            logger.Profile();
        }

        /// <summary>
        /// Raised with the path or URL of a filed copy. It fires for the file-system copy path, a
        /// SharePoint display-form URL, the ViewPoint document URL, and the ProjectWise URL when a
        /// new document was created.
        /// </summary>
        public event EventHandler<MessageEventArgs> MessageUploaded;

        /// <summary>
        /// Fires when the filer should announce something
        /// </summary>
        public event EventHandler<ReportEventArgs> Announce;

        /// <summary>
        /// Release resources used in the class that won't be released by GC.
        /// </summary>
        public void Dispose()
        {
            // SuppressFinalize follows the standard dispose pattern; Dispose(false) releases
            // nothing anyway.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Marks every filing row for this item guid as "Cancel". The row is cancelled by its guid;
        /// the next method cancels a single row by its item id.
        /// </summary>
        public void CancelItemFiling(string itemguid) { filingDb.UpdateStatus(itemguid, "Cancel"); }

        public void CancelItemFilingWithItemId(string itemId)
        {
            filingDb.UpdateStatusWithItemId(itemId, "Cancel");
        }

        /// <summary>
        /// Keeps usage counters for a feature under the current user's registry key. featurename_t
        /// holds the time of the last use as whole seconds since 1970 UTC, and featurename_c counts
        /// the uses. On the first call for "fi", "fi_c" goes from the default 0 to 1. "fcs" is
        /// written only when it is absent, so it keeps the time of the first counted use of any
        /// feature.
        /// </summary>
        public static void UpdateFeatureCounter(string featurename)
        {
            try
            {
                // Seconds since the Unix epoch, truncated to an int. This keeps the value stored
                // as a registry DWORD.
                int unixTimestamp = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
                RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(@"Software\brineLix\ValvaRo\feature");
                registryKey.SetValue(featurename + "_t", unixTimestamp);
                // A missing value defaults to 0. The cast assumes the stored value is a DWORD,
                // which this method is the one to write.
                int counter = (int)registryKey.GetValue(featurename + "_c", 0);
                registryKey.SetValue(featurename + "_c", ++counter);
                if (registryKey.GetValue("fcs") == null)
                {
                    registryKey.SetValue("fcs", unixTimestamp);
                }
            }
            catch (Exception e)
            {
                logger.Log("unable to update feature _c _t ", e, ReportLevelType.success);
            }
        }

        /// <summary>
        /// Uploads every item in the "Cached" state; retryErrored and retryPending are passed to
        /// RetrieveItems to widen the selection. For each item, attachments are filed first, then
        /// the message is uploaded, then the item is set to "Uploaded". A failure is caught per
        /// item and recorded with FlagErrorWithItemId, so one bad item does not stop the loop.
        /// </summary>
        public void FileItems(bool retryErrored, bool retryPending)
        {
            CheckDisposed();
            IEnumerable<FilingItem> items = filingDb.RetrieveItems("Cached", retryErrored, retryPending);
            foreach (FilingItem item in items)
            {
                logger.Log("item.ItemGuid", item.ItemGuid, ReportLevelType.success);
                logger.Log("item.ItemId", item.ItemId, ReportLevelType.success);
                // The cache copy is written by CacheItems as the item guid plus ".msg". An item
                // that was never cached has no file here, and the upload later fails on it.
                string fileToFile = GetSourceMessagePath(item.ItemGuid);
                bool success = false;
                try
                {
                    try
                    {
                        ExtraOptions flags = GetExtraOptionsFlags(item.ItemGuid);
                        List<string> attachmentLinks = new List<string>();
                        // With FileAttachmentsOnly set, only the queued attachments are filed and
                        // the item goes straight to "Uploaded". success stays false, so the
                        // "Filed" announcement and the "fi" counter below are skipped for this
                        // case.
                        if (flags.HasFlag(ExtraOptions.FileAttachmentsOnly))
                        {
                            logger.Profile();
                            attachmentLinks = CheckandFileAttachments(item.ItemGuid, item.LocationGuid);
                            OnAnnounce(
                                new Report(
                                    ReportLevelType.success,
                                    this,
                                    "Filed attachments only",
                                    item.ItemGuid));
                            filingDb.UpdateStatusWithItemId(item.ItemId, "Uploaded");
                        }
                        else
                        {
                            logger.Profile();
                            // Attachments are filed before the message so their target paths are
                            // known. The HTML link list built from them can then travel inside the
                            // attachment-free copy.
                            attachmentLinks = CheckandFileAttachments(item.ItemGuid, item.LocationGuid);
                            if (flags.HasFlag(ExtraOptions.RemoveAttachments))
                            {
                                // GetTempFileName creates an empty file.
                                // FileMessageWithoutAttachments fills it with the message minus
                                // its attachments, so the cached original is left untouched.
                                string tmpfilenameToFile = Path.GetTempFileName();
                                try
                                {
                                    FileMessageWithoutAttachments(fileToFile, tmpfilenameToFile);
                                    // The link page is added only when at least one attachment was
                                    // filed; with none, the stripped message is uploaded bare.
                                    if (attachmentLinks.Count > 0)
                                    {
                                        string attachmentLinksString = MMUtils.GetHTMLAttachmentLinks(attachmentLinks.AsReadOnly());
                                        CreateHTMLAttachment(tmpfilenameToFile, "ValvaRo Filed Attachments.htm", attachmentLinksString);
                                    }

                                    success = UploadMessage(item, tmpfilenameToFile);
                                }
                                finally
                                {
                                    // The file-system branch of UploadMessage marks its source
                                    // read-only, and File.Delete fails on a read-only file. The
                                    // attributes are therefore reset before deleting, even when
                                    // the upload threw.
                                    File.SetAttributes(tmpfilenameToFile, FileAttributes.Normal);
                                    File.Delete(tmpfilenameToFile);
                                }
                            }
                            else
                            {
                                success = UploadMessage(item, fileToFile);
                            }
                        }

                        // UploadMessage can return false without throwing, for example on an IO
                        // error or a throttled Huddle upload. In that case the item keeps its
                        // status and only the error message that UploadMessage recorded.
                        if (success)
                        {
                            logger.Profile();
                            filingDb.UpdateStatusWithItemId(item.ItemId, "Uploaded");
                            // The filename is read back from the database because UploadMessage
                            // may have changed it. It may carry a sequence number, an Outlook
                            // display name, or a ".eml" ending.
                            string actualfilename = filingDb.GetItemFilename(item.ItemGuid);
                            logger.Log("Filed", actualfilename, ReportLevelType.success);
                            OnAnnounce(
                                new Report(ReportLevelType.success, this, "Filed " + actualfilename, item.ItemGuid));
                            UpdateFeatureCounter("fi");
                        }
                    } catch (SQLiteException ex)
                    {
                        SQLiteErrorCode errorCode = ex.ResultCode;
                        // A busy database leaves the item's status unchanged and only warns. The
                        // item is still "Cached" and is picked up again on a later pass.
                        if (errorCode == SQLiteErrorCode.Busy)
                        {
                            OnAnnounce(
                                new Report(
                                    ReportLevelType.warning,
                                    this,
                                    "Database is busy, skipped",
                                    item.ItemGuid));
                        }
                        else
                        {
                            // Any other SQLite error falls to the general handler below, which
                            // flags the item as errored.
                            throw;
                        }
                    }
                }
                catch (OnDialogCancelException ex)
                {
                    logger.Profile();
                    filingDb.FlagErrorWithItemId(item.ItemId, ex.Message);
                    OnAnnounce(new Report(ReportLevelType.error, this, ex.Message, item.ItemGuid));
                }
                catch (Exception ex)
                {
                    logger.Profile();
                    filingDb.FlagErrorWithItemId(item.ItemId, ex.Message);
                    OnAnnounce(new Report(ReportLevelType.error, this, ex.Message, item.ItemGuid));
                }
            }
        }

        /// <summary>
        /// Caches every "Marked" item for FileItems: saves its message from the running Outlook as
        /// the item guid's .msg, keys it by its subject and moves it to "Cached". An item Outlook
        /// no longer finds is flagged with the error, so it is not tried again.
        /// </summary>
        public void CacheItems()
        {
            CheckDisposed();
            Directory.CreateDirectory(FilerDb.CacheDirectory);
            // Starts or attaches to Outlook through COM interop. The session is used to reopen
            // each marked message by its stored entry ids.
            var session = new Microsoft.Office.Interop.Outlook.Application().Session;
            foreach (FilingItem item in filingDb.RetrieveItems("Marked", false, false))
            {
                dynamic message = null;
                try
                {
                    // The key, filename and "Cached" status are written in one transaction. If the
                    // save or any update throws, the transaction is disposed without Commit and
                    // rolled back, so the item is never left half cached.
                    using (SQLiteTransaction transaction = filingDb.BeginTransaction())
                    {
                        // Both the message entry id and its store entry id are needed to reopen
                        // the message. RecordStoreInformation wrote them at queue time.
                        message = session.GetItemFromID(FilerDb.GetMapiEntryId(transaction, item.ItemGuid), FilerDb.GetMapiStoreEntryId(transaction, item.ItemGuid));
                        message.SaveAs(GetSourceMessagePath(item.ItemGuid), Microsoft.Office.Interop.Outlook.OlSaveAsType.olMSG);
                        // The item key becomes the base of the filed filename. For a stripped
                        // subject "Plan: Q3/Q4", the ':' and '/' are invalid in Windows file
                        // names, so the key becomes "Plan_ Q3_Q4" and the filename "Plan_
                        // Q3_Q4.msg".
                        string key = MMUtils.StripSubjectTags((string)message.Subject).Trim();
                        foreach (char invalidChar in Path.GetInvalidFileNameChars())
                        {
                            key = key.Replace(invalidChar, '_');
                        }

                        FilerDb.SetItemKey(transaction, item.ItemGuid, key);
                        FilerDb.UpdateItemFilename(transaction, item.ItemGuid, key + ".msg");
                        FilerDb.UpdateStatusWithItemId(transaction, item.ItemId, "Cached");
                        transaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                    // This runs outside the rolled-back transaction, so the error flag persists
                    // even though the other updates were undone.
                    filingDb.FlagErrorWithItemId(item.ItemId, ex.Message);
                    OnAnnounce(new Report(ReportLevelType.error, this, ex.Message, item.ItemGuid));
                }
                finally
                {
                    // The COM reference is released even on failure, so Outlook is not left
                    // holding one message object per item in the loop.
                    if (message != null && System.Runtime.InteropServices.Marshal.IsComObject(message))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(message);
                }
            }
        }

        /// <summary>
        /// Queues a batch with the same location and after-filing option. mailItemInformations[i]
        /// is paired with itemGuids[i], so the two lists must have the same length. An empty batch
        /// returns before any transaction is opened.
        /// </summary>
        public void QueueForFiling(
            List<MailItemFilingInformation> mailItemInformations,
            List<string> itemGuids,
            string locationGUID,
            AfterFilingOptions afterFilingOption,
            FilingMethod filingMethod)
        {
            CheckDisposed();

            if (mailItemInformations.Count != itemGuids.Count) 
                throw new ArgumentException("Invalid inputs");
            if (itemGuids.Count == 0) return;

            FilingOptions filingOptions = new FilingOptions(false, false, afterFilingOption, FileAttachmentOptions.FA_MessageWithAttachments);
            // Both transactions wrap the whole loop. If any item throws, neither is committed and
            // the entire batch is rolled back. The item-data transaction is committed first,
            // inside the filer transaction.
            using (SQLiteTransaction filerTransaction = filingDb.BeginTransaction())
            {
                using (SQLiteTransaction itemTransaction = sqlItemDataDb.BeginTransaction())
                {
                    for (int i = 0; i < mailItemInformations.Count; i++)
                        QueueForFiling(filerTransaction, itemTransaction, mailItemInformations[i], itemGuids[i], locationGUID, null, filingOptions, filingMethod);
                    itemTransaction.Commit();
                }
                filerTransaction.Commit();
            }
        }

        public void QueueForFiling(MailItemFilingInformation mailItemInformation, string itemGuid, string locationGUID, AfterFilingOptions afterFilingOption, FilingMethod filingMethod)
        {
            QueueForFiling(
                mailItemInformation,
                itemGuid,
                locationGUID,
                null,
                new FilingOptions(
                    false,
                    false,
                    afterFilingOption, 
                    FileAttachmentOptions.FA_MessageWithAttachments),
                filingMethod);
        }

        /// <summary>
        /// Reads the after-filing choice from the mirrored registry settings. Only a value equal to
        /// "Move", in any letter case, selects moving; a missing value or any other text keeps the
        /// default of deleting after filing.
        /// </summary>
        public void QueueForFiling(MailItemFilingInformation mailItemInformation, string itemGuid, string locationGUID, FilingMethod filingMethod)
        {
            AfterFilingOptions afterFilingOption = AfterFilingOptions.AF_DeleteAfterFiling;
            using (Common.Registry.MirroredSettings registry = new Common.Registry.MirroredSettings())
            {
                string afterFilingSetting = registry.ReadString("AfterFilingOption");
                if (afterFilingSetting != null)
                {
                    if (string.Equals(
                            "Move",
                            afterFilingSetting,
                            StringComparison.OrdinalIgnoreCase))
                    {
                        afterFilingOption = AfterFilingOptions.AF_MoveAfterFiling;
                    }
                }
            }

            QueueForFiling(
                mailItemInformation,
                itemGuid,
                locationGUID,
                null,
                new FilingOptions(
                    false,
                    false,
                    afterFilingOption,
                    FileAttachmentOptions.FA_MessageWithAttachments),
                filingMethod);
        }

        /// <summary>
        /// Adds the item to the queue for filing
        /// </summary>
        /// <param name="mailItemInformation"></param>
        /// <param name="itemGuid"></param>
        /// <param name="locationGUID"></param>
        /// <param name="attachmentsInformation"></param>
        public void QueueForFiling(
            MailItemFilingInformation mailItemInformation,
            string itemGuid,
            string locationGUID,
            ReadOnlyCollection<AttachmentFilingInformation> attachmentsInformation,
            FilingOptions filingOptions,
            FilingMethod filingMethod)
        {
            // Opens the two transactions and commits them only if the static overload completes. A
            // failure in it leaves both databases unchanged.
            CheckDisposed();
            using (SQLiteTransaction AFilerTransaction = filingDb.BeginTransaction())
            {
                using (SQLiteTransaction AItemTransaction = sqlItemDataDb.BeginTransaction())
                {
                    QueueForFiling(AFilerTransaction, AItemTransaction, mailItemInformation, itemGuid, locationGUID, attachmentsInformation, filingOptions, filingMethod);
                    AItemTransaction.Commit();
                }
                AFilerTransaction.Commit();
            }
        }

        /// <summary>
        /// Writes one item into the filer and item-data databases inside the caller's transactions,
        /// and commits nothing itself. The state starts as "Marked", or as "SendQueued" when the
        /// item is filed on send. The after-filing option becomes a mode string, and the message
        /// fields, any queued attachments and the store ids are stored alongside.
        /// </summary>
        public static void QueueForFiling(
            SQLiteTransaction filerTransaction,
            SQLiteTransaction itemTransaction,
            MailItemFilingInformation mailItemInformation,
            string itemGuid,
            string locationGUID,
            ReadOnlyCollection<AttachmentFilingInformation> attachmentsInformation,
            FilingOptions filingOptions,
            FilingMethod filingMethod)
        {
            logger.Profile();
            string state = string.Empty;
            string entryid = string.Empty;
            // Items filed on send are queued without an entry id, so they skip the lookup of
            // earlier rows and the store-id record below.
            if (mailItemInformation.FilingOnSend)
            {
                state = "SendQueued";
                logger.Profile();
            }
            else
            {
                state = "Marked";
                entryid = mailItemInformation.EntryID;
                logger.Profile();
                List<string> itemIds = new List<string>();
                List<string> statusList = new List<string>();
                // Collects the existing rows for this item guid into the two lists.
                FilerDb.RetrieveItemIdsAndStatuses(filerTransaction, itemGuid, itemIds, statusList);
                // When this guid has no rows yet, CancelByMapiEntryId is called with the message's
                // entry id before the new row is inserted.
                if (statusList.Count < 1)
                {
                    FilerDb.CancelByMapiEntryId(filerTransaction, entryid);
                }

                logger.Profile();
            }

            string mode = string.Empty;
            // Maps the after-filing option to the mode string stored with the item. Any option not
            // listed here stores an empty mode.
            if (filingOptions.AfterFilingOption == AfterFilingOptions.AF_DeleteAfterFiling)
            {
                mode = "*DELETE";
            }
            else if (filingOptions.AfterFilingOption == AfterFilingOptions.AF_MoveAfterFiling)
            {
                mode = "*MOVE";
            }
            else if (filingOptions.AfterFilingOption == AfterFilingOptions.AF_MoveToFiledFolders)
            {
                mode = "*FILEDFOLDERS";
            }

            // Only MobileFiling and AutoFiling are recorded by name; every other filing method
            // stores an empty string.
            string filingMethodStr = filingMethod switch
            {
                FilingMethod.MobileFiling => "MobileFiling",
                FilingMethod.AutoFiling => "AutoFiling",
                _ => string.Empty
            };

            logger.Profile();
            FilerDb.InsertItem(
                filerTransaction,
                itemGuid,
                locationGUID,
                state,
                entryid,
                mailItemInformation.Source,
                mode,
                filingOptions.ExtraOptionsFlags,
                filingMethodStr);

            logger.Profile();
            var filingItemData = new FilingItemData();
            filingItemData.From = mailItemInformation.From;
            filingItemData.To = mailItemInformation.To;
            filingItemData.Cc = mailItemInformation.Cc;
            filingItemData.Bcc = mailItemInformation.Bcc;
            filingItemData.Body = mailItemInformation.Body;
            filingItemData.TransportHeaders = mailItemInformation.TransportHeaders;
            filingItemData.Subject = MMUtils.StripSubjectTags(mailItemInformation.Subject);
            filingItemData.MessageClass = mailItemInformation.MessageClass;
            // Item data is written only once per guid. Queuing the same guid again keeps the first
            // stored snapshot of sender, subject and body.
            var alreadyAddedToItemsDataDb = ItemDataDb.getFilingItemData(itemTransaction, itemGuid);
            if (alreadyAddedToItemsDataDb == null)
            {
                logger.Profile();
                ItemDataDb.setFilingItemData(itemTransaction, itemGuid, filingItemData);
                logger.Profile();
            }
            else
            {
                logger.Log(
                    "Filing item data for this guid already exists. Skipping adding in ItemdataDb again",
                    string.Empty,
                    ReportLevelType.success);
            }

            // A null or empty attachment list queues no attachments, so CheckandFileAttachments
            // later finds none for this item.
            if (attachmentsInformation != null && attachmentsInformation.Count > 0)
            {
                Common.Statistics.ValvaRo.Logger.AddFeatureUsage("QueueForFiling-Attachments");
                FilerDb.QueueAttachments(filerTransaction, attachmentsInformation, itemGuid);
            }

            if (!mailItemInformation.FilingOnSend)
            {
                // The store entry id is recorded next to the message entry id. CacheItems needs
                // both to reopen the message in Outlook.
                FilerDb.RecordStoreInformation(filerTransaction, mailItemInformation.EntryID, mailItemInformation.StoreEntryID);
            }
            else
            {
                Common.Statistics.ValvaRo.Logger.AddFeatureUsage("QueueForFiling-File-On-Send");
            }

            Common.Statistics.ValvaRo.Logger.AddFeatureUsage("QueuedForFiling");
        }

        /// <summary>
        /// Returns the filing history for the time range, with item data pulled from the item-data
        /// database.
        /// </summary>
        public IEnumerable<FilingItem> RetrieveFilingDetails(string timerange)
        {
            CheckDisposed();

            return filingDb.RetrieveFilingDetails(timerange, sqlItemDataDb);
        }

        public IEnumerable<FilingItem> RetrieveFilingDetails<T>(
            FilingLocationManager<T> locationManager,
            string timerange) where T : FilingLocation
        {
            CheckDisposed();

            return filingDb.RetrieveFilingDetails(locationManager, timerange, sqlItemDataDb);
        }

        /// <summary>
        /// Releases both databases, the stores object and both startup controllers, once. A second
        /// call, or a call with disposing false, does nothing, and disposed is set only on the
        /// disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                if (sqlItemDataDb != null)
                {
                    sqlItemDataDb.Dispose();
                }

                if (filingDb != null)
                {
                    filingDb.Dispose();
                }

                if (stores != null)
                {
                    stores.Dispose();
                }

                if (dmlibStartupController != null)
                {
                    dmlibStartupController.Dispose();
                }

                if (attachmentController != null)
                {
                    attachmentController.Dispose();
                }

                disposed = true;
            }
        }

        protected virtual void OnMessageUploaded(string message)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a NullReferenceException.
            EventHandler<MessageEventArgs> handler = MessageUploaded;

            if (handler != null)
            {
                handler(this, new MessageEventArgs(message));
            }
        }

        protected virtual void OnAnnounce(Report message)
        {
            EventHandler<ReportEventArgs> handler = Announce;

            if (handler != null)
            {
                handler(this, new ReportEventArgs(message));
            }
        }


        /// <summary>
        /// Copies a file to a target folder chosen by protocol. It returns null when the target
        /// already has the file, and otherwise the uploader's result or true. A gated protocol
        /// whose user setting is off, or any unknown protocol, falls through to the plain
        /// file-system copy at the end.
        /// </summary>
        public object Upload(string sourceFilePath, string targetFolderPath, string fileName, string protocol, bool cachedCurrentFolder = false, String subfolder = "")
        {
            if (string.Equals(protocol, "SharePoint", StringComparison.OrdinalIgnoreCase))
            {
                Regex spRegex = new Regex("Sharepoint:", RegexOptions.IgnoreCase);
                // Removes every "Sharepoint:" occurrence, in any letter case, so the folder parser
                // receives a bare site-and-folder path.
                targetFolderPath = spRegex.Replace(targetFolderPath, string.Empty);
                Utilities.RetrieveSharePointFolderDetails(targetFolderPath, out var siteAddress, out var folder, out var subFolder);

                // The '%' check covers the parsed folder, the parsed sub-folder and the caller's
                // subfolder argument before anything is created remotely.
                if (folder.Contains("%") || subFolder.Contains("%") || subfolder.Contains("%"))
                    throw new Exception("Folder names cannot contain the '%' symbol. Try removing or replacing it.");

                if (!string.IsNullOrEmpty(subfolder))
                {
                    if (!cachedCurrentFolder)
                        Uploader.EnsureSharePointFolderExist(targetFolderPath, subfolder);

                    // Rebuilds the target from its parts with the new subfolder appended. With
                    // folder "Docs", an empty parsed sub-folder and subfolder "Jobs", the result
                    // is the site address followed by "/Docs/Jobs". With parsed sub-folder "In",
                    // it becomes the site address followed by "/Docs/In/Jobs".
                    targetFolderPath = string.IsNullOrEmpty(subFolder) ? (siteAddress + "/" + folder + "/" +subfolder ) : (siteAddress + "/" + folder + "/"+ subFolder + "/" + subfolder);
                }
                // An existing file counts as already filed. Its metadata is updated with an empty
                // set, and null tells the caller nothing was uploaded.
                if (Uploader.CheckFileExistsAndUpdateMetadata(targetFolderPath, fileName, new Dictionary<string, string>(), out var displayFormUrl))
                    return null;
                Dictionary<string, string> metadataFields = new Dictionary<string, string>();
                return Uploader.Upload(targetFolderPath, sourceFilePath, fileName, metadataFields);
            }
            if (string.Equals(protocol, "Outlook", StringComparison.OrdinalIgnoreCase))
            {
                Pellenex.Mapi.Message message = new Pellenex.Mapi.Message(sourceFilePath);
                return message.FiletoOutlook(targetFolderPath);
            }
            if (string.Equals(protocol, "ViewPoint", StringComparison.OrdinalIgnoreCase))
            {
                Guid newlyCreatedDocId;
                global::ValvaRo.Viewpoint.Uploader.Upload(targetFolderPath, sourceFilePath, fileName, out newlyCreatedDocId);
                return true;
            }
            if (string.Equals(protocol, "Synergy", StringComparison.OrdinalIgnoreCase)
                 && Common.Registry.UserSettings.EnableSynergyIntegration)
            {
                return global::ValvaRo.Synergy.Uploader.Upload(targetFolderPath, sourceFilePath, fileName);
            }
            if (string.Equals(protocol, "Procore", StringComparison.OrdinalIgnoreCase)
                 && Common.Registry.UserSettings.AllowProcoreFiling)
            {
                return global::ValvaRo.Procore.Uploader.Upload(targetFolderPath, sourceFilePath, fileName);
            }
            if (string.Equals(protocol, "Huddle", StringComparison.OrdinalIgnoreCase)
                 && Common.Registry.UserSettings.EnableHuddleIntegration)
            {
                // The Huddle store is looked up by the full location string, with any trailing
                // backslash removed. For example, "Huddle" plus a folder "Ws\\Docs\\" gives
                // "Huddle:Ws\\Docs".
                var location = protocol + ":" + targetFolderPath.TrimEnd('\\');
                var guid = stores.GetStoreGuidByLocation(location);
                var response = global::ValvaRo.Huddle.Uploader.Upload(guid, targetFolderPath, sourceFilePath, fileName);
                return response == global::ValvaRo.Huddle.Uploader.HuddleUploadResponse.Success;
            }
            if (string.Equals(protocol, "Quatator", StringComparison.OrdinalIgnoreCase)
                && Common.Registry.UserSettings.AllowQuatatorFiling)
            {
                return global::ValvaRo.Quatator.Uploader.Upload(targetFolderPath, sourceFilePath, fileName);
            }
            if (string.Equals(protocol, "Pw", StringComparison.OrdinalIgnoreCase))
            {
                int maximumCharacterLength = 127;
                // File names over 127 characters are shortened before upload. This also renames
                // the source file on disk, and both ref arguments are updated to match.
                if (fileName.Length > maximumCharacterLength)
                    TrimFileNameToLimit(maximumCharacterLength, ref sourceFilePath, ref fileName);
                string remoteFilePath = protocol + ":" + Path.Combine(targetFolderPath, fileName);
                var uploader = new ProjectWise.Uploader();
                uploader.LoginToProjectWise(remoteFilePath);
                // A document already at the remote path is not uploaded again, and null signals
                // that to the caller.
                if (uploader.DoesDocumentExists(remoteFilePath))
                    return null;
                try
                {
                    string pwWSEFolderPath = protocol + ":" + targetFolderPath;
                    var projectWiseItem = uploader.UploadDocument(sourceFilePath, fileName, pwWSEFolderPath);
                }
                catch (Exception ex)
                {
                    // Only an error whose message contains both "Not found" and "Error code:50000"
                    // is reported as a missing ProjectWise folder. Any other error is rethrown as
                    // a new Exception carrying the same message.
                    if (ex.Message.Contains("Not found") && ex.Message.Contains("Error code:50000"))
                    {
                        throw new Exception("The ProjectWise folder could not be found.");
                    }
                    else
                        throw new Exception(ex.Message);
                }
                return true;
            }

            // subfolder is joined to targetFolderPath by plain concatenation, so targetFolderPath
            // needs a trailing separator for subfolder to become a child. For example,
            // "C:\\Jobs\\" + "Q1" gives "C:\\Jobs\\Q1".
            string pathToWrite = Path.Combine(targetFolderPath + subfolder, fileName);

            if (!string.IsNullOrEmpty(subfolder))
                Directory.CreateDirectory(targetFolderPath + subfolder);

            // An existing target is left untouched and null is returned, even though the copy
            // below could overwrite.
            if (File.Exists(pathToWrite))
                return null;

            if (!Directory.Exists(targetFolderPath))
                throw new Exception("The directory \"" + targetFolderPath + "\" does not exist.");
            // Paths of 260 characters or more are rejected before copying, so the call fails with
            // this message rather than inside File.Copy.
            if (pathToWrite.Length > 259)
                throw new PathTooLongException("The specified path exceeds the maximum allowed length of 260 characters.");

            File.Copy(sourceFilePath, pathToWrite, true);
            return true;
        }

        /// <summary>
        /// Shortens the source file's own name, not the fileName argument, to fit the limit while
        /// keeping its extension. With a limit of 127 and the extension ".msg", the base name is
        /// cut to 123 characters. The file is then moved to the new name in the same folder, and
        /// both ref arguments are updated to it.
        /// </summary>
        private void TrimFileNameToLimit(int maximumCharacterLength, ref string sourceFilePath, ref string fileName)
        {
            string? directory = Path.GetDirectoryName(sourceFilePath) ?? string.Empty;
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(sourceFilePath);
            string extension = Path.GetExtension(sourceFilePath);
            int maxNameLength = maximumCharacterLength - extension.Length;
            if (fileNameWithoutExtension.Length > maxNameLength)
            {
                fileNameWithoutExtension = fileNameWithoutExtension.Substring(0, maxNameLength);
            }
            fileName = fileNameWithoutExtension + extension;
            string newFilePath = Path.Combine(directory, fileName);
            FileInfo file = new FileInfo(sourceFilePath);
            file.MoveTo(newFilePath);
            sourceFilePath = newFilePath;
        }

        /// <summary>
        /// Sends one message file to the item's location, choosing the branch by the store path's
        /// prefix. On success it records the final filename in the filer database, bumps the "fi."
        /// counter for the branch's location code, and records the filed action. It returns false
        /// for soft failures, such as copy errors or throttling, where an error message is stored
        /// without throwing.
        /// </summary>
        private bool UploadMessage(FilingItem item, string source)
        {
            logger.Profile();
            bool success = false;
            string itemLocationType = "un";
            string storepath = stores.GetStorePath(item.LocationGuid);
            // The item key may hold the "__SEQUENTIAL_NUMBER__" placeholder. Every branch except
            // the file system drops it: key "Report__SEQUENTIAL_NUMBER__" becomes "Report.msg",
            // while the file-system branch turns it into, for example, "Report0007.msg".
            string filenameWithSequenceNumber = item.Key + ".msg";
            string newfilename = filenameWithSequenceNumber.Replace("__SEQUENTIAL_NUMBER__", string.Empty);
            string htmlDisplayFormUrl = string.Empty;
            // A blank location guid is announced and thrown as an error. FileItems catches it and
            // flags the item.
            if (string.IsNullOrWhiteSpace(item.LocationGuid))
            {
                logger.Profile();
                OnAnnounce(
                    new Report(
                        ReportLevelType.error,
                        this,
                        item.LocationGuid + " not in store database"));
                throw new InvalidOperationException(item.LocationGuid + " not in store database");
            }

            if (storepath.StartsWith("SharePoint:", StringComparison.OrdinalIgnoreCase))
            {
                Common.Statistics.ValvaRo.Logger.AddFeatureUsage("UploadMessage::Sharepoint");
                logger.Profile();
                // The legacy path uploads with the legacy metadata fields. Any failure is logged
                // as a warning and rethrown, which makes FileItems flag the item.
                if (allowLegacySharePointFiling)
                {
                    try
                    {
                        Pellenex.Mapi.Message message = new Pellenex.Mapi.Message(source);
                        System.Collections.Generic.Dictionary<string, string> legacyMetadata =
                            message.GetLegacyFieldsforSharePointUpload();
                        logger.Log("Legacy SharePoint.Uploader", string.Empty, ReportLevelType.success);
                        Pellenex.ValvaRo.SharePoint.Uploader.UploadDocument(
                            source,
                            newfilename,
                            storepath,
                            legacyMetadata);

                        success = true;
                    }
                    catch (Exception ex)
                    {
                        logger.Log("Failed to upload using LegacySharePointFiling", ex, ReportLevelType.warning);
                        throw;
                    }
                }
                else
                {
                    Pellenex.Mapi.Message message = new Pellenex.Mapi.Message(source);
                    var metadataFields = new Dictionary<string, string>();

                    // Metadata is sent only when SharePoint metadata is enabled. Otherwise the
                    // dictionary stays empty, and the upload and the existence check both run
                    // without fields.
                    if (Common.Registry.UserSettings.EnableSharePointMetaData)
                    {
                        if (Common.Registry.UserSettings.UseLegacySharepointMetadataColumns)
                        {
                            metadataFields = message.GetLegacyFieldsforSharePointUpload();
                        }
                        else
                        {
                            metadataFields = message.GetMetadataFieldsofMessage();
                            var storeDescription = stores.GetStoreDescription(item.LocationGuid);
                            // The store description is cut to at most 255 characters before being
                            // added as the "EmLocation" field.
                            metadataFields.Add("EmLocation", storeDescription.Substring(0, Math.Min(storeDescription.Length, 255)));
                        }
                    }

                    try
                    {
                        // Unless overwriting is enabled, an existing file counts as filed.
                        // CheckFileExistsAndUpdateMetadata refreshes its metadata and returns the
                        // display-form URL used for the event below.
                        if (!Common.Registry.UserSettings.OverwriteFiledSharePointMessage
                                && Uploader.CheckFileExistsAndUpdateMetadata(storepath, newfilename, metadataFields, out htmlDisplayFormUrl))
                        {
                            success = true;
                            logger.Log("File already exists. Skipping sharepoint filing", newfilename, ReportLevelType.success);
                        }
                        else
                        {
                            // Everything before the first ':' is dropped and the rest trimmed, so
                            // the parser receives the path without its protocol prefix.
                            int index = storepath.IndexOf(':');
                            string newstorepath = string.Empty;

                            if (index >= 0)
                                newstorepath = storepath.Substring(index + 1).Trim();

                            Utilities.RetrieveSharePointFolderDetails(newstorepath, out string storeSiteAddress, out string storeFolderPath);
                            if (storeFolderPath.Contains("%"))
                                throw new Exception("Folder and sub-folder names cannot contain the '%' symbol. Try removing or replacing it.");

                            htmlDisplayFormUrl = string.Empty;
                            logger.Log("REST SharePoint.Uploader", string.Empty, ReportLevelType.success);
                            success = Uploader.Upload(storepath, source, newfilename, metadataFields, out htmlDisplayFormUrl);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Log("Failed to upload using RESTUploader", ex, ReportLevelType.warning);
                        throw;
                    }
                }

                if (success)
                {
                    // The location code used in the counter name is chosen here. It is "ta" when
                    // the store collection's protocol is "Teams", "od" when the path contains
                    // "-my.sharepoint.com" after its first character, and "sp" otherwise.
                    if (stores.GetStoreJsonCollectionProtocol(item.LocationGuid) == "Teams")
                    {
                        itemLocationType = "ta";
                    }
                    else if (storepath.IndexOf("-my.sharepoint.com", StringComparison.OrdinalIgnoreCase) > 0)
                    {
                        itemLocationType = "od";
                    }
                    else
                    {
                        itemLocationType = "sp";
                    }

                    filingDb.UpdateItemFilename(item.ItemGuid, newfilename);
                    // MessageUploaded fires only when the uploader or the existence check produced
                    // a display-form URL.
                    if (!string.IsNullOrEmpty(htmlDisplayFormUrl))
                    {
                        logger.Log("About to raise event for uploaded sharepoint item", htmlDisplayFormUrl, ReportLevelType.success);
                        OnMessageUploaded(htmlDisplayFormUrl);
                    }
                }
            }
            else if (storepath.StartsWith("Json:", StringComparison.OrdinalIgnoreCase) && Common.Registry.UserSettings.AllowJsonLocationsFiling)
            {
                logger.Profile();
                // The cloud filer works from the item's MAPI entry id and after-filing option, not
                // from the cached file.
                if (Common.Registry.UserSettings.EnableCloudFilerForJsonLocations)
                {
                    CloudFiler cloudFiler = new CloudFiler();
                    var afterFilingOption = filingDb.GetAfterFilingOption(item.ItemGuid);
                    var mapiEntryId = filingDb.GetMapiEntryId(item.ItemGuid);

                    success = cloudFiler.FileItem(storepath, mapiEntryId, afterFilingOption);
                    if (success)
                    {
                        itemLocationType = "sp";
                        // The cloud filer's result is recorded with an ".eml" ending, so
                        // "Report.msg" is stored as "Report.eml".
                        if (newfilename.EndsWith(".msg", StringComparison.OrdinalIgnoreCase))
                        {
                            newfilename = newfilename.Substring(0, newfilename.Length - 4) + ".eml";
                        }
                        filingDb.UpdateItemFilename(item.ItemGuid, newfilename);
                    }
                }
                else
                {
                    Pellenex.Mapi.Message message = new Pellenex.Mapi.Message(source);
                    Dictionary<string, string> metadataFields;
                    if (Common.Registry.UserSettings.UseLegacySharepointMetadataColumns)
                    {
                        metadataFields = message.GetLegacyFieldsforSharePointUpload();
                    }
                    else
                    {
                        metadataFields = message.GetMetadataFieldsofMessage();
                        metadataFields.Add("EmLocation", stores.GetStoreDescription(item.LocationGuid));
                    }

                    Regex spRegex = new Regex("Json:", RegexOptions.IgnoreCase);
                    string jsonLocationAsString = spRegex.Replace(storepath, string.Empty);
                    // The store path after "Json:" is parsed as a JSON location. Only the
                    // SharePoint protocol is uploaded here; any other protocol leaves success
                    // false without an error.
                    var jsonLocation = Newtonsoft.Json.JsonConvert.DeserializeObject<Common.Utilities.JsonLocation>(jsonLocationAsString);

                    if (jsonLocation.Protocol == Common.Utilities.Protocol.SharePoint)
                    {
                        string storeSiteAddress = jsonLocation.Site;
                        string libraryUrn = jsonLocation.Library_urn;
                        string folder = jsonLocation.Folder;
                        // The library urn and folder are merged into the folder path, and the site
                        // is merged in front of that, to form the full target for the existence
                        // check.
                        string storeFolderPath = Common.Utilities.JsonLocation.MergeStrings(libraryUrn, folder);
                        string targetFolderPath = Common.Utilities.JsonLocation.MergeStrings(storeSiteAddress, storeFolderPath);

                        if (!Common.Registry.UserSettings.OverwriteFiledSharePointMessage
                                && Uploader.CheckFileExistsAndUpdateMetadata(targetFolderPath, newfilename, metadataFields, out htmlDisplayFormUrl))
                        {
                            success = true;
                            logger.Log("File already exists. Skipping Json sharepoint filing", newfilename, ReportLevelType.success);
                        }
                        else
                        {
                            htmlDisplayFormUrl = string.Empty;
                            logger.Log("REST Json SharePoint.Uploader", string.Empty, ReportLevelType.success);
                            success = Uploader.Upload(storeSiteAddress, storeFolderPath, source, newfilename, metadataFields);
                        }
                    }

                    if (success)
                    {
                        itemLocationType = "sp";
                        filingDb.UpdateItemFilename(item.ItemGuid, newfilename);
                    }
                }
            }
            else if (storepath.StartsWith("Outlook:", StringComparison.OrdinalIgnoreCase))
            {
                logger.Profile();
                Common.Statistics.ValvaRo.Logger.AddFeatureUsage("UploadMessage::Outlook");
                Common.Statistics.ValvaRo.Logger.AddFeatureUsage("FiledEmail::OutlookFolder");
                Pellenex.Mapi.Message message = new Pellenex.Mapi.Message(source);
                // The filename recorded for an Outlook location is the display name returned by
                // FiletoOutlook, not the key-based name.
                string displayName = message.FiletoOutlook(storepath);
                filingDb.UpdateItemFilename(item.ItemGuid, displayName);
                success = true;
                itemLocationType = "ou";
            }
            else if (storepath.StartsWith("ViewPoint:", StringComparison.OrdinalIgnoreCase))
            {
                Guid newlyCreatedDocId = Guid.Empty;
                global::ValvaRo.Viewpoint.Uploader.Upload(storepath, source, newfilename, out newlyCreatedDocId);
                success = true;
                itemLocationType = "vp";

                filingDb.UpdateItemFilename(item.ItemGuid, newfilename);

                Regex vpRegex = new Regex("Viewpoint:", RegexOptions.IgnoreCase);
                string viewpointPath = vpRegex.Replace(storepath, string.Empty);
                // The URL passed to MessageUploaded is the store path without its "Viewpoint:"
                // prefix, plus the new document id and the filename as query values.
                viewpointPath = viewpointPath + "?viewPointDocId=" + newlyCreatedDocId + "&fileName=" + newfilename;

                logger.Log("About to upload document", viewpointPath, ReportLevelType.success);
                OnMessageUploaded(viewpointPath);
            }
            else if (storepath.StartsWith("Synergy", StringComparison.OrdinalIgnoreCase)
                        && Common.Registry.UserSettings.EnableSynergyIntegration)
            {
                success = global::ValvaRo.Synergy.Uploader.Upload(storepath, source, newfilename);
                itemLocationType = "sy";
                logger.Log("Uploaded document", storepath + "\\" + newfilename, ReportLevelType.success);
                filingDb.UpdateItemFilename(item.ItemGuid, newfilename);
            }
            else if (storepath.StartsWith("Huddle", StringComparison.OrdinalIgnoreCase)
                        && Common.Registry.UserSettings.EnableHuddleIntegration)
            {
                // The Huddle result has three outcomes: Success, Throttled, or another failure.
                // Only Success records the filename.
                var response = global::ValvaRo.Huddle.Uploader.Upload(item.LocationGuid, storepath, source, newfilename);
                success = response == global::ValvaRo.Huddle.Uploader.HuddleUploadResponse.Success;
                itemLocationType = "hu";
                logger.Log("Uploading document" + (success ? "Success" : "Failed"), storepath + "\\" + newfilename, ReportLevelType.success);
                if (success)
                {
                    filingDb.UpdateItemFilename(item.ItemGuid, newfilename);
                }
                else if (response == global::ValvaRo.Huddle.Uploader.HuddleUploadResponse.Throttled)
                {
                    logger.Log("Huddle Api throttled", string.Empty, ReportLevelType.success);
                    filingDb.SetErrorMessageWithItemId(item.ItemId, "Huddle Api throttled. Will be retried again");
                    success = false;
                }
            }
            else if (storepath.StartsWith("Procore", StringComparison.OrdinalIgnoreCase)
                       && Common.Registry.UserSettings.AllowProcoreFiling)
            {
                success = global::ValvaRo.Procore.Uploader.Upload(storepath, source, newfilename);
                itemLocationType = "pr";
                logger.Log("Uploading document" + (success ? "Success" : "Failed"), storepath + "\\" + newfilename, ReportLevelType.success);
                if (success)
                {
                    filingDb.UpdateItemFilename(item.ItemGuid, newfilename);
                }
            }
            else if (storepath.StartsWith("Quatator", StringComparison.OrdinalIgnoreCase)
                  && Common.Registry.UserSettings.AllowQuatatorFiling)
            {
                Pellenex.Mapi.Message message = new Pellenex.Mapi.Message(source);
                Dictionary<string, string> metadataFields = message.GetMetadataFieldsofMessage();
                success = global::ValvaRo.Quatator.Uploader.Upload(storepath, source, newfilename, metadataFields);
                itemLocationType = "ot";
                logger.Log("Uploading document" + (success ? "Success" : "Failed"), storepath + "\\" + newfilename, ReportLevelType.success);
                if (success)
                {
                    filingDb.UpdateItemFilename(item.ItemGuid, newfilename);
                }
            }
            else if (storepath.StartsWith("Pw:", StringComparison.OrdinalIgnoreCase))
            {
                Common.Statistics.ValvaRo.Logger.AddFeatureUsage("UploadMessage::ProjectWise");
                logger.Profile();
                // The remote path is the store path with the bare filename appended, and it is
                // used for both the login and the existence check.
                string remoteFilePath = Path.Combine(storepath, Path.GetFileName(newfilename));
                ProjectWise.ProjectWiseItem projectWiseItem = null;
                var uploader = new ProjectWise.Uploader();
                uploader.LoginToProjectWise(remoteFilePath);
                if (!uploader.DoesDocumentExists(remoteFilePath))
                {
                    projectWiseItem = uploader.UploadDocument(source, newfilename, storepath);
                }

                // The item counts as filed whether it was uploaded now or already existed. Only a
                // newly created document produces a projectWiseItem and raises MessageUploaded.
                success = true;
                itemLocationType = "pw";

                filingDb.UpdateItemFilename(item.ItemGuid, newfilename);

                if (projectWiseItem != null)
                {
                    // The indexing URL carries the folder and document ids as query values. The
                    // "Pw:" prefix is removed with a case-insensitive regex.
                    string pWUrlForMetadataIndexing = storepath + "\\" + newfilename + "?projectId=" + projectWiseItem.ProjectWiseFolderId + "&projectWiseDocumentId=" + projectWiseItem.ProjectWiseId;
                    Regex regEx = new Regex("Pw:", RegexOptions.IgnoreCase);
                    pWUrlForMetadataIndexing = regEx.Replace(pWUrlForMetadataIndexing, string.Empty);
                    logger.Log("About to send document for indexing", pWUrlForMetadataIndexing, ReportLevelType.success);
                    OnMessageUploaded(pWUrlForMetadataIndexing);
                }
            }
            else if (StoresDb.Stores.IsQeepGuid(item.LocationGuid))
            {
                logger.Profile();
                Common.Statistics.ValvaRo.Logger.AddFeatureUsage("UploadMessage::Qeep");
                var collectionName = stores.GetStoreCollection(item.LocationGuid);

                // A Qeep location with no collection name stores "invalid Qeep server" and returns
                // false. No upload is attempted.
                if (string.IsNullOrWhiteSpace(collectionName))
                {
                    filingDb.SetErrorMessageWithItemId(item.ItemId, "invalid Qeep server");
                    logger.Log("invalid Qeep server", "IsNullOrWhiteSpace", ReportLevelType.success);
                    success = false;
                }
                else
                {
                    // LocationGuid must match this fixed pattern, or an exception is thrown. The
                    // four-hex and twelve-hex groups are parsed as base-16 numbers; for example, a
                    // last group of "00000000002a" gives a collection key of 42.
                    var pattern = @"ed510000-0000-1111-([a-fA-F0-9]{4})-([a-fA-F0-9]{12})";
                    Regex regex = new Regex(pattern);
                    var m = regex.Match(item.LocationGuid);

                    if (!m.Success)
                    {
                        throw new Exception("invalid Qeep guid: " + item.LocationGuid);
                    }
                    
                    Int64 clientKey = Convert.ToInt32(m.Groups[1].Value, 16);
                    Int64 collectionKey = Convert.ToInt64(m.Groups[2].Value, 16);

                    logger.Profile();
                    success = global::ValvaRo.Qeep.Uploader.Upload(source, collectionKey, newfilename);
                    logger.Log("Uploading document " + (success ? "Success" : "Failed"), storepath + "\\" + newfilename, ReportLevelType.success);
                    if (!success)
                    {
                        // A failed upload returns at once; only a successful one records the
                        // filename below.
                        return false;
                    }

                    itemLocationType = "qp";
                    logger.Profile();

                    filingDb.UpdateItemFilename(item.ItemGuid, newfilename);
                    logger.Profile();
                    success = true;
                }
            }
            else
            {
                try
                {
                    // The file-system branch keeps the placeholder-bearing name, so the sequence
                    // number can be substituted into it.
                    newfilename = filenameWithSequenceNumber;
                    string newpath;
                    if (newfilename.Contains("__SEQUENTIAL_NUMBER__"))
                    {
                        logger.Profile();
                        Common.Statistics.ValvaRo.Logger.AddFeatureUsage("UploadMessage::Filesystem::SequencialNumber");
                        string filenumberpath = Path.Combine(storepath, "FileCount");
                        using FileStream fstreamfilenum = new FileStream(filenumberpath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                        BinaryReader bin = new BinaryReader(fstreamfilenum);
                        BinaryWriter bout = new BinaryWriter(fstreamfilenum);
                        // An empty or new counter file is seeded with 1, so the first file in a
                        // folder gets "0001".
                        if (fstreamfilenum.Length == 0)
                        {
                            bout.Write(1);
                        }

                        fstreamfilenum.Seek(0, SeekOrigin.Begin);

                        int filenumber = bin.ReadInt32();
                        // The number is padded to at least four digits, so 7 gives "0007" and
                        // 12345 stays "12345".
                        newfilename = newfilename.Replace("__SEQUENTIAL_NUMBER__", string.Format(CultureInfo.InvariantCulture, "{0:0000}", filenumber));
                        newpath = Path.Combine(storepath, newfilename);
                        logger.Log("Copy (FileCount)", newpath, ReportLevelType.success);
                        logger.Profile();
                        File.Copy(source, newpath, true);
                        logger.Profile();
                        fstreamfilenum.Seek(0, SeekOrigin.Begin);
                        // The counter is advanced only after the copy succeeded. A failed copy
                        // leaves the same number for the next attempt.
                        bout.Write(filenumber + 1);
                        bout.Close();
                        bin.Close();
                        fstreamfilenum.Close();
                    }
                    else
                    {
                        Common.Statistics.ValvaRo.Logger.AddFeatureUsage("UploadMessage::Filesystem");
                        Common.Statistics.ValvaRo.Logger.AddFeatureUsage("FiledEmail::Filesystem");
                        newpath = Path.Combine(storepath, newfilename);
                        logger.Profile();
                        // The source's read-only bit is set or cleared to follow the user setting
                        // before the copy.
                        if (Common.Registry.UserSettings.EnableFileSystemReadOnlyAttribute)
                        {
                            logger.Log("Read only attribute set", source, ReportLevelType.success);
                            File.SetAttributes(source, File.GetAttributes(source) | FileAttributes.ReadOnly);
                        }
                        else
                        {
                            File.SetAttributes(source, File.GetAttributes(source) & ~FileAttributes.ReadOnly);
                        }

                        bool fileExists = File.Exists(newpath);
                        // With overwriting off, an existing target is kept and the item is still
                        // treated as filed.
                        if (fileExists && !Common.Registry.UserSettings.OverwriteFiledNetworkMessage)
                        {
                            logger.Log("File already exists. Skipping uploading and marking it as Filed", newpath, ReportLevelType.success);
                        }
                        else
                        {
                            if (fileExists)
                            {
                                // File.Copy with overwrite fails on a read-only target, so the
                                // existing file's read-only bit is cleared first.
                                File.SetAttributes(newpath, File.GetAttributes(newpath) & ~FileAttributes.ReadOnly);
                            }
                            logger.Log("Copy", newpath, ReportLevelType.success);
                            File.Copy(source, newpath, true);
                            logger.Profile();
                        }
                    }

                    itemLocationType = "fs";
                    // The source is made read-only after every file-system filing. This is why
                    // FileItems resets the attributes before deleting its temporary copy.
                    File.SetAttributes(source, File.GetAttributes(source) | FileAttributes.ReadOnly);
                    filingDb.UpdateItemFilename(item.ItemGuid, newfilename);
                    logger.Profile();
                    OnMessageUploaded(newpath);
                    logger.Profile();
                    success = true;
                }
                catch (DirectoryNotFoundException ex)
                {
                    logger.Log("DirectoryNotFoundException", ex, ReportLevelType.success);
                    filingDb.SetErrorMessageWithItemId(item.ItemId, ex.Message);
                    success = false;
                }
                catch (IOException ex)
                {
                    logger.Log("copy failed", ex, ReportLevelType.success);
                    success = false;
                    filingDb.SetErrorMessageWithItemId(item.ItemId, ex.Message);
                }
            }

            // The counter name combines "fi." with the branch's location code, for example "fi.fs"
            // for a file-system copy.
            if (success)
            {
                UpdateFeatureCounter($@"fi.{itemLocationType}");
                filingDb.RecordFiledAction(item.ItemGuid);
            }

            return success;
        }

        /// <summary>
        /// Files each queued attachment of the item out of its cached .msg into the attachment's
        /// own folder, or into the store path when that folder is blank. It returns the full path
        /// of each filed attachment; FileItems turns these paths into the HTML link page.
        /// </summary>
        private List<string> CheckandFileAttachments(string itemGuid, string locationGuid)
        {
            CheckDisposed();
            logger.Profile();
            string filepath = stores.GetStorePath(locationGuid);
            // A location with no store path is announced and thrown before any attachment is
            // touched.
            if (string.IsNullOrWhiteSpace(filepath))
            {
                logger.Profile();
                OnAnnounce(new Report(ReportLevelType.error, this, locationGuid + " not in store database"));
                throw new InvalidOperationException(locationGuid + " not in store database.");
            }

            List<string> attachmentsFiled = new List<string>();

            try
            {
                IEnumerable<Tuple<string, int, string>> attachmentNamesAndIDs = filingDb.RetrieveAttachments(itemGuid);

                foreach (Tuple<string, int, string> tuple in attachmentNamesAndIDs)
                {
                    logger.Profile();
                    string attachmentName = tuple.Item1;
                    // The stored attachment index is 1-based; FileAttachment receives it minus
                    // one, so index 1 becomes 0.
                    int attachIndex = tuple.Item2;
                    string attachmentLocation = tuple.Item3;
                    string sourceMessagePath = System.IO.Path.Combine(FilerDb.CacheDirectory, itemGuid + ".msg");

                    if (string.IsNullOrWhiteSpace(attachmentLocation))
                    {
                        attachmentLocation = filepath;
                    }

                    // Make sure the directory has a slash on the end.
                    if (!attachmentLocation.EndsWith("\\", StringComparison.InvariantCulture))
                    {
                        attachmentLocation += "\\";
                    }

                    FileAttachment(
                        sourceMessagePath,
                        attachIndex - 1,
                        attachmentLocation,
                        attachmentName);
                    attachmentsFiled.Add(attachmentLocation + attachmentName);
                }

                logger.Profile();
            }
            catch (Exception ex)
            {
                // Any failure while filing attachments is announced and rethrown. FileItems then
                // flags the whole item, so the message is not uploaded.
                OnAnnounce(new Report(ReportLevelType.error, this, "Filing attachments: " + ex.Message));
                throw;
            }

            return attachmentsFiled;
        }

        /// <summary>
        /// Returns the cache path for an item, built as the item guid plus ".msg" in the cache
        /// directory. CacheItems writes to this path and FileItems reads from it.
        /// </summary>
        private string GetSourceMessagePath(string itemGuid)
        {
            CheckDisposed();
            return Path.Combine(FilerDb.CacheDirectory, itemGuid + ".msg");
        }

        /// <summary>
        /// A failure to read the flags is announced and treated as None. The item is then filed as
        /// a whole message with its attachments kept.
        /// </summary>
        private ExtraOptions GetExtraOptionsFlags(string itemGuid)
        {
            logger.Profile();
            ExtraOptions extraOptionsFlags = ExtraOptions.None;

            try
            {
                extraOptionsFlags = filingDb.GetFlags(itemGuid);
            }
            catch (Exception ex)
            {
                OnAnnounce(new Report(ReportLevelType.error, this, "Get extra options flags: " + ex.Message));
            }

            return extraOptionsFlags;
        }

        /// <summary>
        /// Throws ObjectDisposedException once Dispose(true) has run, so no method reaches the
        /// disposed databases.
        /// </summary>
        private void CheckDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }
    }
}
