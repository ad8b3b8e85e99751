/*
 * Static helpers that sit between the filing screens and Outlook. They build the option and
 * information objects handed to the filer, decide whether a selected item may be filed, copy a
 * mail item into an Inbox subfolder, and gather addresses for location suggestions. The
 * item-specific information methods read EntryID, Subject, Body and MessageClass from the Outlook
 * object, then share GetOutlookItemInformation, which reads the remaining MAPI properties through
 * a PropertyAccessor. The public CanProceedToFile overloads fetch the Outlook item from their
 * wrapper and run one dynamic check: entry ID present, not a downloaded vault item, saves without
 * a COM error, and can be reopened by entry and store ID. Most COM objects obtained here are
 * released in finally blocks right after use. The folder from GetSubFolderUnderInbox and the item
 * from CreateCopyofItemInOutlookFolder are left to their callers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml.Linq;
using Cyredor.DmLib.Clr;
using Pellenex.ValvaRo.Collections.Workflow;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.CacheFiler;
using Pellenex.ValvaRo.EnterpriseVault;
using Pellenex.ValvaRo.FilingUI.IO;
using Pellenex.ValvaRo.FilingUI.OutlookMethods;
using Pellenex.ValvaRo.FilingUI.Properties;
using ValvaRo.Search;
using Pellenex.Mapi;
using Pellenex.UserInterface;
using Microsoft.Office.Interop.Outlook;
using AttachmentFilingInformation = Pellenex.ValvaRo.CacheFiler.AttachmentFilingInformation;
using Message = Pellenex.ValvaRo.FilingUI.OutlookMethods.Message;
using NameSpace = Microsoft.Office.Interop.Outlook.NameSpace;
using Recipients = Microsoft.Office.Interop.Outlook.Recipients;
using Common.Registry;

namespace Pellenex.ValvaRo.FilingUI.Model
{
    /// <summary>
    /// Keeps no fields, so its methods can be called in any order; their side effects go to
    /// Outlook, the current-user registry, temp files and message boxes.
    /// </summary>
    public static class FilingHelper
    {
        /// <summary>
        /// Returns the default options depending upon the user settings
        /// </summary>
        public static bool DerivedSubjectChangesAllowed
        {
            // True only when both subject-change settings are on and pending stamps are not
            // disabled. For example, both Allowed settings true with DisablePendingStamps true
            // still gives false.
            get { return (UserSettings.SubjectChangesAllowed && UserSettings.UserInterfaceSubjectChangesAllowed && !UserSettings.DisablePendingStamps); }
        }

        /// <summary>
        /// Provides the default filing options.
        /// </summary>
        /// <param name="removeDeleteFileAndReviewOptions">Boolean input to show or hide Delete, File and Review options. Values exist
        /// when filing progress is not completed or filing is cancelled. In these cases FILE and DELETE are irrelevant as both
        /// are available in Filing screen already</param>
        /// <returns>FilingOptions type object</returns>
        public static FilingOptions GetDefaultFilingOptions(bool removeDeleteFileAndReviewOptions)
        {
            // Review is preset only on the full option set. With removeDeleteFileAndReviewOptions
            // true it is false whatever MarkReviewed says; with false it simply follows
            // MarkReviewed.
            var review = removeDeleteFileAndReviewOptions == false && UserSettings.MarkReviewed;
            // The reduced set forces AfterFilingOptions.None so no after-filing action is
            // preselected; otherwise the user's configured default is taken from Utilities.
            var filingOption = removeDeleteFileAndReviewOptions ? AfterFilingOptions.None : Utilities.GetDefaultAfterFilingOption();
            // Attachment handling starts at None, so no attachments are marked for filing until a
            // caller changes AttachmentFilingOption.
            return new FilingOptions(review, false, filingOption, FileAttachmentOptions.None);
        }

        /// <summary>
        /// Gets the EnterpriseVault Url based on the selected outlook item.
        /// For a EVItem, there exist two urls.
        /// 1. Source -> Goes to the web access webpage.
        /// 2. DownloadUrl -> Places the item in the downloads folder if the item is not opened before (or) Displays the saved item.
        /// </summary>
        /// <param name="mailItem">Outlook item selected for Filing</param>
        /// <returns>EnterpriseVault Source Url</returns>
        public static string GetEnterpriseVaultDownloadSource(MailItem mailItem)
        {
            ManagedAddInLogger.Instance.Log("Get Enterprise Vault Download Source");
            // Vault settings are built from the item's own session, and Shortcut below needs them
            // together with the item's properties to produce the URL.
            var settings = new EnterpriseVault.Settings(mailItem.Session);

            // The session's vault base URL is written to the current user's registry on every
            // call, before the item URL is resolved.
            RegistryHelper.SetCurrentUserRegistryValue(@"Software\brineLix\ValvaRo", "Enterprise Vault Base",
                settings.UrlBase.AbsoluteUri);
            // The accessor is taken outside the try, so the finally only runs for an accessor that
            // was obtained; it is released there even if Shortcut throws.
            var propertyAccessor = mailItem.PropertyAccessor;
            ManagedAddInLogger.Instance.Profile();
            try
            {
                // Shortcut combines the vault settings with the item's stored properties. Its
                // DownloadUrl is what GetMailItemInformation stores as the filing Source.
                var shortCut = new Shortcut(settings, propertyAccessor);
                return shortCut.DownloadUrl.AbsoluteUri;
            }
            finally
            {
                if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
            }
        }

        /// <summary>
        /// Get the attachments information of selected attachments.
        /// </summary>
        /// <param name="filingOutlookItem">FilingOutlookItem</param>
        /// <param name="filingOptions">FilingOptions type object</param>
        /// <returns>List of AttachmentFilingInformation</returns>
        public static List<AttachmentFilingInformation> GetAttachmentsInformation(FilingOutlookItem filingOutlookItem, FilingOptions filingOptions)
        {
            ManagedAddInLogger.Instance.Log("Get Attachments Information", string.Empty, ReportLevelType.Debug);
            var attachmentsInformations = new List<AttachmentFilingInformation>();

            // Only these three choices produce entries. For any other option, including None and
            // MailItemAndAttachments, the list comes back empty.
            if (filingOptions.AttachmentFilingOption == FileAttachmentOptions.SelectedAttachments
                || filingOptions.AttachmentFilingOption == FileAttachmentOptions.AttachmentsAndMailItem
                || filingOptions.AttachmentFilingOption == FileAttachmentOptions.AttachmentsOnly)
            {
                foreach (var item in filingOutlookItem.FilingAttachments)
                {
                    // Unticked attachments are skipped, so a qualifying option with nothing ticked
                    // also yields an empty list.
                    if (item.IsSelectedToFile)
                    {
                        // Each entry carries the attachment's index within the item, its chosen
                        // target path and its name; the fourth value is left empty here.
                        var attachmentFilingInformation = new AttachmentFilingInformation(item.AttachmentIndex,
                            item.AttachmentFilingLocation.Path, item.AttachmentName, string.Empty);
                        attachmentsInformations.Add(attachmentFilingInformation);
                    }
                }
            }

            return attachmentsInformations;
        }

        /// <summary>
        /// Get the MailItem filing information of selected item.
        /// </summary>
        /// <param name="nowinfo">FilingNowItem</param>
        /// <returns>MailItemFilingInformation</returns>
        public static MailItemFilingInformation GetNowItemInformation(FilingNowItem nowinfo)
        {
            // Now items already carry their data, so no Outlook object or PropertyAccessor is
            // touched, and Body is set to null rather than read.
            var mailItemFilingInformation = new MailItemFilingInformation();
            ManagedAddInLogger.Instance.Log("Get Now Item Information", string.Empty, ReportLevelType.Debug);
            mailItemFilingInformation.StoreEntryID = nowinfo.MapiStoreEntryID;
            mailItemFilingInformation.EntryID = nowinfo.EntryID;
            mailItemFilingInformation.Subject = nowinfo.Subject;
            mailItemFilingInformation.Body = null;
            mailItemFilingInformation.FilingOnSend = nowinfo.IsSentItem;
            // The Nowitemdata members map by position: Item2 To, Item3 From, Item4 Cc, Item5 Bcc,
            // Item6 message class, Item7 transport headers. Item1 is not read here.
            mailItemFilingInformation.MessageClass = nowinfo.Nowitemdata.Item6;
            mailItemFilingInformation.From = nowinfo.Nowitemdata.Item3;
            mailItemFilingInformation.To = nowinfo.Nowitemdata.Item2;
            mailItemFilingInformation.Cc = nowinfo.Nowitemdata.Item4;
            mailItemFilingInformation.Bcc = nowinfo.Nowitemdata.Item5;
            mailItemFilingInformation.TransportHeaders = nowinfo.Nowitemdata.Item7;

            return mailItemFilingInformation;
        }

        /// <summary>
        /// Get the MailItem filing information of the selected MailItem.
        /// </summary>
        /// <param name="filingMailItem">FilingMailItem</param>
        /// <param name="mailItem">Outlook MailItem</param>
        /// <param name="isFilingonSend">Boolean to specify sent item</param>
        /// <returns>MailItemFilingInformation</returns>
        public static MailItemFilingInformation GetMailItemInformation(FilingMailItem filingMailItem, MailItem mailItem, Boolean isFilingonSend)
        {
            // The plain fields are read before the accessor is taken, so the try/finally guards
            // only the accessor reads. GetBody swallows errors and may give an empty string.
            MailItemFilingInformation mailItemFilingInformation = null;
            var entryId = mailItem.EntryID;
            var subject = mailItem.Subject;
            var body = GetBody(mailItem);
            var messageClass = mailItem.MessageClass;
            var propertyAccessor = mailItem.PropertyAccessor;
            try
            {
                // The shared builder reads store ID, sender, recipients and headers through the
                // accessor. The accessor is released right after, whether the builder succeeds or
                // throws.
                mailItemFilingInformation = GetOutlookItemInformation(propertyAccessor, entryId, subject, body, isFilingonSend, messageClass);
            }
            finally
            {
                if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
            }
            // Only mail items get a vault source. GetEnterpriseVaultDownloadSource opens its own
            // accessor, because this one has already been released.
            if (filingMailItem.IsEnterpriseVaultItem)
            {
                mailItemFilingInformation.Source = GetEnterpriseVaultDownloadSource(mailItem);
            }

            return mailItemFilingInformation;
        }

        /// <summary>
        /// Get the MailItem filing information of the selected MeetingItem.
        /// </summary>
        /// <param name="filingMeetingItem">FilingMeetingItem</param>
        /// <param name="meetingItem">Outlook MeetingItem</param>
        /// <param name="isFilingonSend">Boolean to specify sent item</param>
        /// <returns>MailItemFilingInformation</returns>
        public static MailItemFilingInformation GetMeetingItemInformation(FilingMeetingItem filingMeetingItem, MeetingItem meetingItem, Boolean isFilingonSend)
        {
        	// Same steps as for mail items, but no vault source is looked up for meeting items.
        	MailItemFilingInformation mailItemFilingInformation = null;
            var entryId = meetingItem.EntryID;
            var subject = meetingItem.Subject;
            var body = GetBody(meetingItem);
            var messageClass = meetingItem.MessageClass;
            // The accessor must stay live until GetOutlookItemInformation has read the store ID
            // and recipients, so release waits for the finally.
            var propertyAccessor = meetingItem.PropertyAccessor;
            try
            {
                mailItemFilingInformation = GetOutlookItemInformation(propertyAccessor, entryId, subject, body, isFilingonSend, messageClass);
            }
            finally
            {
                if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
            }

            return mailItemFilingInformation;
        }

        /// <summary>
        /// Get the MailItem filing information of the selected ReportItem.
        /// </summary>
        /// <param name="reportItem">Outlook ReportItem</param>
        /// <param name="isFilingonSend">Boolean to specify sent item</param>
        /// <returns>MailItemFilingInformation</returns>
        public static MailItemFilingInformation GetReportItemInformation(ReportItem reportItem, Boolean isFilingonSend)
        {
        	// Report items take no filing wrapper and get no vault lookup; only the Outlook item
        	// itself is read.
        	MailItemFilingInformation mailItemFilingInformation = null;
            var entryId = reportItem.EntryID;
            var subject = reportItem.Subject;
            var body = GetBody(reportItem);
            var messageClass = reportItem.MessageClass;
            var propertyAccessor = reportItem.PropertyAccessor;
            try
            {
                mailItemFilingInformation = GetOutlookItemInformation(propertyAccessor, entryId, subject, body, isFilingonSend, messageClass);
            }
            finally
            {
                if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
            }

            return mailItemFilingInformation;
        }

        /// <summary>
        /// Get the MailItem filing information of the selected AppointmentItem.
        /// </summary>
        /// <param name="filingAppointmentItem">FilingAppointmentItem</param>
        /// <param name="appointmentItem">Outlook AppointmentItem</param>
        /// <param name="isFilingonSend">Boolean to specify sent item</param>
        /// <returns>MailItemFilingInformation</returns>
        public static MailItemFilingInformation GetAppointmentItemInformation(FilingAppointmentItem filingAppointmentItem, AppointmentItem appointmentItem, Boolean isFilingonSend)
        {
        	// Appointments follow the mail-item steps without the vault lookup.
        	MailItemFilingInformation mailItemFilingInformation = null;
            var entryId = appointmentItem.EntryID;
            var subject = appointmentItem.Subject;
            var body = GetBody(appointmentItem);
            var messageClass = appointmentItem.MessageClass;
            var propertyAccessor = appointmentItem.PropertyAccessor;
            try
            {
                mailItemFilingInformation = GetOutlookItemInformation(propertyAccessor, entryId, subject, body, isFilingonSend, messageClass);
            }
            finally
            {
                if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
            }

            return mailItemFilingInformation;
        }

        /// <summary>
        /// Get the Outlook item filing information for the selected item.
        /// </summary>
        /// <param name="propertyAccessor">PropertyAccessor for the item</param>
        /// <param name="entryId">Entry Id of the item</param>
        /// <param name="subject">Subject of the item</param>
        /// <param name="body">Body of the item</param>
        /// <param name="isFilingonSend">Boolean to specify sent item</param>
        /// <param name="messageClass">Outlook class Name for the selected item</param>
        /// <returns>MailItemFilingInformation</returns>
        public static MailItemFilingInformation GetOutlookItemInformation(PropertyAccessor propertyAccessor, string entryId, string subject, string body, Boolean isFilingonSend,
           String messageClass)
        {
            // Every field comes either from the caller's arguments or from the accessor, so the
            // caller's accessor must still be live when this runs.
            ManagedAddInLogger.Instance.Log("Get MailItem Information", string.Empty, ReportLevelType.Debug);
            var mailItemFilingInformation = new MailItemFilingInformation();

            mailItemFilingInformation.EntryID = entryId;
            mailItemFilingInformation.Subject = subject;
            mailItemFilingInformation.Body = body;
            mailItemFilingInformation.FilingOnSend = isFilingonSend;
            mailItemFilingInformation.MessageClass = messageClass;
            mailItemFilingInformation.StoreEntryID = Message.GetStoreEntryId(propertyAccessor);
            mailItemFilingInformation.From = Message.GetSenderName(propertyAccessor);
            // An empty sender name is replaced by the current Windows user name, so From is not
            // left blank in the result.
            if (string.IsNullOrEmpty(mailItemFilingInformation.From))
            {
                mailItemFilingInformation.From = Environment.UserName;
            }
            // The display strings for To, Cc and Bcc and the raw transport headers are read by
            // MAPI property tag, with the second argument naming each tag.
            mailItemFilingInformation.To = Message.GetPropertyByTag(propertyAccessor, "0x0E04001E", "PR_DISPLAY_TO");
            mailItemFilingInformation.Cc = Message.GetPropertyByTag(propertyAccessor, "0x0E03001E", "PR_DISPLAY_CC");
            mailItemFilingInformation.Bcc = Message.GetPropertyByTag(propertyAccessor, "0x0E02001E", " PR_DISPLAY_BCC");
            mailItemFilingInformation.TransportHeaders = Message.GetPropertyByTag(propertyAccessor, "0x007D001E", "PR_TRANSPORT_MESSAGE_HEADERS");

            return mailItemFilingInformation;
        }

        /// <summary>
        /// Calculates the ExtraOptionsFlags based on the set filing options.
        /// </summary>
        /// <param name="filingOptions">Filing Options</param>
        public static void CalculateExtraOptionsFlags(FilingOptions filingOptions)
        {
            // Flags are only ever ORed in, never cleared, so existing bits survive and a repeated
            // call adds nothing new. For example, SendLink with AttachmentsOnly gives SendLink |
            // SendAttachmentsSeparately.
            if (filingOptions.SendLink)
            {
                filingOptions.ExtraOptionsFlags = filingOptions.ExtraOptionsFlags | ExtraOptions.SendLink;
            }

            // Both orderings of mail plus attachments map to StoreAttachments. SelectedAttachments
            // sets no attachment flag here.
            if (filingOptions.AttachmentFilingOption == FileAttachmentOptions.MailItemAndAttachments || filingOptions.AttachmentFilingOption == FileAttachmentOptions.AttachmentsAndMailItem)
            {
                filingOptions.ExtraOptionsFlags = filingOptions.ExtraOptionsFlags | ExtraOptions.StoreAttachments;
            }

            if (filingOptions.AttachmentFilingOption == FileAttachmentOptions.AttachmentsOnly)
            {
                filingOptions.ExtraOptionsFlags = filingOptions.ExtraOptionsFlags | ExtraOptions.SendAttachmentsSeparately;
            }
        }

        /// <summary>
        /// Checks whether the item is stored in the local repositories,
        /// this needs to be checked before filing or getting token for a item.
        /// </summary>
        /// <param name="filingNowItem"></param>
        /// <returns></returns>
        public static bool CanProceedToFile(FilingNowItem filingNowItem)
        {
            // Now items are not inspected; the answer is always true.
            bool canProceedToFile = true;
            return canProceedToFile;
        }

        /// <summary>
        /// Checks whether the item is stored in the local repositories,
        /// this needs to be checked before filing or getting token for a item.
        /// </summary>
        /// <param name="filingMailItem"></param>
        /// <returns></returns>
        public static bool CanProceedToFile(FilingMailItem filingMailItem)
        {
            // The item from GetItem is released here after the shared check, which does not
            // release what it is given. A null item skips the check and counts as fileable.
            bool canProceedToFile = true;
            //Items stored in repositories are allowed to file. So all other messages must be checked
            var mailItem = filingMailItem.GetItem();
            if (mailItem != null)
            {
                try
                {
                    canProceedToFile = CanProceedToFile(mailItem);
                }
                finally
                {
                    if (Marshal.IsComObject(mailItem)) Marshal.ReleaseComObject(mailItem);
                }
            }
            return canProceedToFile;
        }

        /// <summary>
        /// Checks whether the item is stored in the local repositories,
        /// this needs to be checked before filing or getting token for a item.
        /// </summary>
        /// <param name="filingReportItem"></param>
        /// <returns></returns>
        public static bool CanProceedToFile(FilingReportItem filingReportItem)
        {
            // Same pattern as for mail items: fetch, run the shared dynamic check, release. A null
            // report item is allowed through.
            bool canProceedToFile = true;
            //Items stored in repositories are allowed to file. So all other messages must be checked
            var reportItem = filingReportItem.GetItem();
            if (reportItem != null)
            {
                try
                {
                    canProceedToFile = CanProceedToFile(reportItem);
                }
                finally
                {
                    if (Marshal.IsComObject(reportItem)) Marshal.ReleaseComObject(reportItem);
                }
            }
            return canProceedToFile;
        }

        /// <summary>
        /// Checks whether the item is stored in the local repositories,
        /// this needs to be checked before filing or getting token for a item.
        /// </summary>
        /// <param name="filingAppointmentItem"></param>
        /// <returns></returns>
        public static bool CanProceedToFile(FilingAppointmentItem filingAppointmentItem)
        {
            // Appointments go through the same shared check; the fetched item is released even if
            // a check throws.
            bool canProceedToFile = true;
            //Items stored in repositories are allowed to file. So all other messages must be checked
            var appointmentItem = filingAppointmentItem.GetItem();
            if (appointmentItem != null)
            {
                try
                {
                    canProceedToFile = CanProceedToFile(appointmentItem);
                }
                finally
                {
                    if (Marshal.IsComObject(appointmentItem)) Marshal.ReleaseComObject(appointmentItem);
                }
            }
            return canProceedToFile;
        }

        /// <summary>
        /// Checks whether the item is stored in the local repositories,
        /// this needs to be checked before filing or getting token for a item.
        /// </summary>
        /// <param name="filingMeetingItem"></param>
        /// <returns></returns>
        public static bool CanProceedToFile(FilingMeetingItem filingMeetingItem)
        {
            // Meeting items use the same fetch, check and release sequence; no item means true.
            bool canProceedToFile = true;
            //Items stored in repositories are allowed to file. So all other messages must be checked
            var meetingItem = filingMeetingItem.GetItem();
            if (meetingItem != null)
            {
                try
                {
                    canProceedToFile = CanProceedToFile(meetingItem);
                }
                finally
                {
                    if (Marshal.IsComObject(meetingItem)) Marshal.ReleaseComObject(meetingItem);
                }
            }
            return canProceedToFile;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, and each failure shows its own
        /// message. The order is: missing entry ID, downloaded vault item, failed save, then an
        /// item that cannot be reopened by its entry and store ID.
        /// </summary>
        private static bool CanProceedToFile(dynamic item)
        {
            bool canProceedToFile = true;
            string entryID = item.EntryID;
            // Without an entry ID the later checks, which all need one, cannot run, so the item is
            // refused at once.
            if (string.IsNullOrWhiteSpace(entryID))
            {
                //this check happens only when the email is opened from inside e.g., search results
                canProceedToFile = false;
                ManagedAddInLogger.Instance.Profile();
                MessageBox.Show(Text.addin.WARNING_FILING_NOTFROM_OUTLOOKFOLDER, "ValvaRo");
            }
            else
            {
                // Downloaded vault items are refused with a suggestion to try again from the
                // explorer.
                bool isDownloadedMCItem = MessagesProcessor.IsDownloadedVaultItem(item);
                if (isDownloadedMCItem)
                {
                    canProceedToFile = false;
                    ManagedAddInLogger.Instance.Profile();
                    CustomMessageBox.Show("ValvaRo", Text.addin.WARNING_FILING_VAULTITEM,
                        Resources.SUGGESTION_TRY_FROM_EXPLORER);
                }
                else
                {
                    // Saving runs first, and only if it succeeds is the store ID read and the item
                    // reopened. CanSaveAndFile shows its own message on failure.
                    canProceedToFile = FilingHelper.CanSaveAndFile(item);
                    if (canProceedToFile)
                    {
                        // This accessor is released in the finally even when reading the store ID
                        // or the lookup throws.
                        PropertyAccessor propertyAccessor = item.PropertyAccessor;
                        try
                        {
                            string storeID = Message.GetStoreEntryId(propertyAccessor);
                            // The store ID read from the item is paired with its entry ID to prove
                            // the item can be opened again from its store.
                            canProceedToFile = IsFilingItemValid(entryID, storeID);
                        }
                        finally
                        {
                            if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
                        }
                    }
                }
            }
            return canProceedToFile;
        }

        /// <summary>
        /// Only a COMException from the lookup marks the item invalid and shows the deleted-object
        /// warning; any other exception propagates to the caller.
        /// </summary>
        private static bool IsFilingItemValid(string entryID, string storeID)
        {
            bool isValid = true;
            object item = null;
            try
            {
                // The fetched object serves only as proof that the lookup works and is released in
                // the finally.
                item = Utilities.GetItemByEntryId(entryID, storeID);
            }
            catch (COMException exp)
            {
                isValid = false;
                ManagedAddInLogger.Instance.Log("Failed to get item by entryId.", exp, ReportLevelType.Warning);
                MessageBox.Show(Text.addin.WARNING_FILING_OBJECT_DELETED, "ValvaRo");
            }
            finally
            {
                if (item != null)
                {
                    if (Marshal.IsComObject(item)) Marshal.ReleaseComObject(item);
                }
            }
            return isValid;
        }

        /// <summary>
        /// Saving the item is the test. Any COMException makes it unfileable, while other exception
        /// types propagate to the caller.
        /// </summary>
        private static bool CanSaveAndFile(dynamic item)
        {
            bool canSaveAndFile = true;
            try
            {
                item.Save();
            }
            catch (COMException exp)
            {
                canSaveAndFile = false;
                // Hex parsing into int keeps the 32-bit pattern, so this yields the negative value
                // that COMException.ErrorCode reports for that HRESULT. A plain positive number
                // would never compare equal.
                var objectDeletedHResult = int.Parse("8004010A", NumberStyles.HexNumber);
                // That code gets the deleted-object warning; any other COM failure is logged and
                // its own message is shown.
                if (exp.ErrorCode == objectDeletedHResult)
                {
                    ManagedAddInLogger.Instance.Profile();
                    MessageBox.Show(Text.addin.WARNING_FILING_OBJECT_DELETED, "ValvaRo");
                }
                else
                {
                    ManagedAddInLogger.Instance.Log("Filed to save the mailitem.", exp, ReportLevelType.Warning);
                    MessageBox.Show(exp.Message, "ValvaRo");
                }
            }
            return canSaveAndFile;
        }

        /// <summary>
        /// Recreates a mail item inside an Inbox subfolder. The item is saved as a .msg temp file
        /// and each attachment to its own temp file, then the .msg is filed into the folder and the
        /// new copy's attachments are replaced by the saved files. The copy records the source
        /// EntryID in a custom header if it has none. Temp files and folders are deleted in
        /// finally, even on failure. The returned MailItem is not released here and belongs to the
        /// caller.
        /// </summary>
        public static MailItem CreateCopyofItemInOutlookFolder(MailItem mailItem)
        {
            ManagedAddInLogger.Instance.Profile();

            MailItem messageInOutlook = null;
            MAPIFolder vaultFolder = null;
            // Every temp attachment path is tracked so the finally block can delete it; the extra
            // GUID folders are tracked separately for recursive deletion.
            var dummyOutlookAttachments = new List<string>();
            var dummyOutlookAttachmentFolders = new List<string>();
            // The .msg path is obtained before the try, so the finally can delete it once anything
            // inside has started.
            var destination = MMUtils.GetTemporaryFile("Start", ".msg", 2, "MMMCMessage");
            const string folderName = "MMVault";
            try
            {
                // The item is saved in MSG format, which the MAPI message wrapper below opens from
                // this path.
                mailItem.SaveAs(destination, OlSaveAsType.olMSG);

                foreach (Microsoft.Office.Interop.Outlook.Attachment attachment in mailItem.Attachments)
                {
                    // The name is reduced to a bare, valid file name before use; a blank result
                    // falls back to a GUID.
                    var fileName = GetAttachmentFileName(attachment.FileName);
                    if (string.IsNullOrWhiteSpace(fileName))
                    {
                        // An empty or unusable name would make the temp path the temp folder
                        // itself, so a GUID is used in its place. Two attachments that share a
                        // real name are kept apart by saving the later one in its own subfolder.
                        var guid = Guid.NewGuid();
                        fileName = guid.ToString();
                    }
                    ManagedAddInLogger.Instance.Log("Saving attachment to temporary folder", fileName, ReportLevelType.Debug);
                    var dummmyOutlookAttachmentName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), fileName);
                    // The duplicate check is case-insensitive. For example, a second "Report.pdf"
                    // after "report.pdf" is saved as <temp>\<new GUID>\Report.pdf instead of
                    // overwriting the first.
                    if (dummyOutlookAttachments.Contains(dummmyOutlookAttachmentName, StringComparer.OrdinalIgnoreCase))
                    {
                        var uniqueFolder = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
                        dummyOutlookAttachmentFolders.Add(uniqueFolder);
                        dummmyOutlookAttachmentName = System.IO.Path.Combine(uniqueFolder, fileName);
                    }
                    attachment.SaveAsFile(dummmyOutlookAttachmentName);
                    // Paths are recorded in save order, so cleanup targets only files this call
                    // wrote and the attachments are re-added in their original order.
                    dummyOutlookAttachments.Add(dummmyOutlookAttachmentName);
                }
                ManagedAddInLogger.Instance.Log("Saved item and attachments to temporary paths", string.Empty, ReportLevelType.Debug);
                //SaveAs with Default file type will cause the attachments to be saved as other mime types
                var savedOutlookMessage = new Pellenex.Mapi.Message(destination);

                // The target folder is found or created under Inbox. Its path is where the .msg is
                // filed, and its store ID is needed to reopen the new copy.
                vaultFolder = GetSubFolderUnderInbox(folderName);
                var vaultFolderPath = vaultFolder.FolderPath;
                var vaultStoreID = Message.GetStoreEntryId(vaultFolder.PropertyAccessor);
                // Filing by folder path returns the new item's entry ID, which together with the
                // folder's store ID reopens the copy as an Outlook MailItem.
                var messageInVaultFolder = savedOutlookMessage.FiletoOutlook(vaultFolderPath);
                ManagedAddInLogger.Instance.Log("Copied item to outlook folder " + folderName, messageInVaultFolder, ReportLevelType.Debug);
                messageInOutlook = Utilities.GetItemByEntryId(messageInVaultFolder, vaultStoreID) as MailItem;

                // Attachments are removed from the highest index down because the collection is
                // 1-based and renumbers on removal. With 3 attachments, indexes 3, 2 and 1 are
                // removed in turn.
                for (var i = messageInOutlook.Attachments.Count; i > 0; i--)
                {
                    messageInOutlook.Attachments.Remove(i);
                }

                // The files saved from the source item replace the attachments just removed, in
                // the source item's order.
                foreach (var fileAttachment in dummyOutlookAttachments)
                {
                    messageInOutlook.Attachments.Add(fileAttachment, Type.Missing, Type.Missing, Type.Missing);
                }

                // The parent entry ID header is written only when it is absent, so a copy that
                // already names a parent keeps it. The write's result is only logged.
                if (string.IsNullOrWhiteSpace(Message.GetCustomHeader(messageInOutlook.PropertyAccessor, "mmparentitementryid", false)))
                {
                    string storedItemEntryID = mailItem.EntryID;
                    bool bRetVal = Message.SetCustomHeader(messageInOutlook.PropertyAccessor, "mmparentitementryid", storedItemEntryID);
                    ManagedAddInLogger.Instance.Log("Adding mmparentitementryid custom header" + (bRetVal ? "succeeded" : "failed"), storedItemEntryID, ReportLevelType.Debug);
                }

                // One Save persists both the attachment swap and the header.
                messageInOutlook.Save();
                ManagedAddInLogger.Instance.Log("Copied attachments to the item in outlook folder and saved", string.Empty, ReportLevelType.Debug);
            }
            finally
            {
                // Only the folder is released here; messageInOutlook is returned live to the
                // caller.
                if (vaultFolder != null)
                {
                    if (Marshal.IsComObject(vaultFolder)) Marshal.ReleaseComObject(vaultFolder);
                }

                foreach (var attachmentTempPath in dummyOutlookAttachments)
                {
                    if (File.Exists(attachmentTempPath))
                    {
                        // Attributes are reset to Normal first, because File.Delete fails on
                        // read-only files.
                        File.SetAttributes(attachmentTempPath, FileAttributes.Normal);
                        File.Delete(attachmentTempPath);
                    }
                }

                foreach (var attachmentTempFolder in dummyOutlookAttachmentFolders)
                {
                    // GUID subfolders are deleted recursively, so anything still inside them goes
                    // too.
                    if (Directory.Exists(attachmentTempFolder))
                    {
                        Directory.Delete(attachmentTempFolder, true);
                    }
                }

                // The temporary .msg is removed the same way, whether filing succeeded or not.
                if (File.Exists(destination))
                {
                    File.SetAttributes(destination, FileAttributes.Normal);
                    File.Delete(destination);
                }
                ManagedAddInLogger.Instance.Log("Deleted temporary message and attachments", string.Empty, ReportLevelType.Debug);
            }
            ManagedAddInLogger.Instance.Profile();

            return messageInOutlook;
        }

        /// <summary>
        /// Keeps only the part after the last backslash or slash, replaces every invalid file-name
        /// character with '_' and trims. For example, "in\a:b.txt " becomes "a_b.txt". Null or
        /// blank input is returned unchanged, and "." or ".." become empty so the caller falls back
        /// to a GUID.
        /// </summary>
        private static string GetAttachmentFileName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return fileName;
            }
            // LastIndexOfAny returns -1 when there is no separator, so adding one starts at index
            // 0 and keeps the whole string.
            var name = fileName.Substring(fileName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            foreach (var invalidChar in System.IO.Path.GetInvalidFileNameChars())
            {
                name = name.Replace(invalidChar, '_');
            }
            name = name.Trim();
            return name == "." || name == ".." ? string.Empty : name;
        }

        /// <summary>
        /// Finds the named folder under the default Inbox and creates it when missing. Any failure
        /// is logged as critical and rethrown.
        /// </summary>
        private static MAPIFolder GetSubFolderUnderInbox(string subFolderName)
        {
            var mapiNameSpace = Utilities.ApplicationObject.Session;
            MAPIFolder inboxFolder = null;
            MAPIFolder subFolder = null;
            try
            {
                inboxFolder = mapiNameSpace.GetDefaultFolder(OlDefaultFolders.olFolderInbox);
                // GetSubFolder turns a missing folder into null rather than an exception, which is
                // what lets the Add branch run.
                subFolder = GetSubFolder(inboxFolder, subFolderName);
                if (subFolder == null)
                {
                    subFolder = inboxFolder.Folders.Add(subFolderName, Type.Missing);
                }
            }
            catch (System.Exception e)
            {
                ManagedAddInLogger.Instance.Log("Error in getting sub folder in inbox with name: " + subFolderName, e, ReportLevelType.Critical);
                throw;
            }
            finally
            {
                // The session and Inbox references are released whether the lookup succeeded or
                // not; the returned subfolder is left for the caller to release.
                if (Marshal.IsComObject(mapiNameSpace)) Marshal.ReleaseComObject(mapiNameSpace);
                if (inboxFolder != null && Marshal.IsComObject(inboxFolder)) Marshal.ReleaseComObject(inboxFolder);
            }

            return subFolder;
        }

        /// <summary>
        /// Indexing by a missing name throws a COMException, which becomes null so the caller can
        /// create the folder. Other exception types are not caught.
        /// </summary>
        private static MAPIFolder GetSubFolder(MAPIFolder folder, string subFolderName)
        {
            try
            {
                return folder.Folders[subFolderName];
            }
            catch (COMException exp)
            {
                ManagedAddInLogger.Instance.Log("Sub folder does not exist", exp, ReportLevelType.Warning);
                return null;
            }
        }

        /// <summary>
        /// Get body of the item.
        /// </summary>
        /// <param name="item">Item</param>
        /// <returns>aggregated body.</returns>
        public static string GetBody(dynamic item)
        {
            // Any exception while reading Body is logged at debug level and an empty string is
            // returned. Dynamic dispatch lets any Outlook item type with a Body property be
            // passed.
            var body = String.Empty;
            try
            {
                body = item.Body;
            }
            catch (System.Exception exp)
            {
                ManagedAddInLogger.Instance.Log("Getting body exception", exp, ReportLevelType.Debug);
            }
            return body;
        }

        /// <summary>
        /// Checks if the mailItem is a downloaded MC item
        /// </summary>
        /// <param name="item">Mail/Meeting item</param>
        /// <returns>true - downloaded MC, false - otherwise</returns>
        public static bool CheckIfDownloadedMCItem(dynamic item)
        {
            // Only MailItems are tested. Other types fail the cast and give false, as do conflict
            // copies, items without an EntryID and message classes not starting with IPM.Note.
            var mailItem = item as Microsoft.Office.Interop.Outlook.MailItem;
            bool isDownloadedMCItem = false;
            if (mailItem != null && !mailItem.IsConflict && !string.IsNullOrWhiteSpace(mailItem.EntryID)
                && mailItem.MessageClass.StartsWith("IPM.Note"))
            {
                PropertyAccessor propertyAccessor = mailItem.PropertyAccessor;
                try
                {
                    var mcTags = new List<string>();
                    mcTags.Add("MC_STUB_TOKEN");
                    mcTags.Add("MC_STUB_TYPE");
                    mcTags.Add("MC_STUB_SMASH");

                    // The item counts as downloaded if any one of the three stub properties
                    // exists. The loop stops at the first hit, so MC_STUB_TYPE being present ends
                    // it after two checks.
                    foreach (var mctag in mcTags)
                    {
                        if (Message.DoesCustomPropertyExist(propertyAccessor, mctag))
                        {
                            isDownloadedMCItem = true;
                            break;
                        }
                    }
                }
                finally
                {
                    if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
                }
            }

            return isDownloadedMCItem;
        }

        /// <summary>
        /// Gets the list of SMTP recipients for the suggested locations
        /// </summary>
        /// <param name="filingMailItems"></param>
        /// <param name="filingMeetingItems"></param>
        /// <param name="filingAppointmentItems"></param>
        /// <returns></returns>
        public static HashSet<string> GetRecipientsForSuggestedLocations(ObservableCollection<FilingMailItem> filingMailItems,
            ObservableCollection<FilingMeetingItem> filingMeetingItems, ObservableCollection<FilingAppointmentItem> filingAppointmentItems)
        {
            // At most the first 50 items of each collection are read, and each loop stops once 30
            // addresses are collected. The check runs between items, so one sent item can push the
            // set past 30: with 29 addresses and 5 new To recipients it ends at 34, and the later
            // loops run no iterations. The HashSet drops exact repeats.
            ManagedAddInLogger.Instance.Profile();
            var suggestionAddresses = new HashSet<string>();
            const int itemLimit = 50;
            const int smtpAddressLimit = 30;
    
            int mailcount = Math.Min(filingMailItems.Count, itemLimit);
            for (int i = 0; i < mailcount && suggestionAddresses.Count < smtpAddressLimit; i++)
            {
                var mailItem = filingMailItems[i].GetItem();
                PropertyAccessor propertyAccessor = mailItem.PropertyAccessor;
                try
                {
                    // Sent items contribute their To recipients, while received items contribute
                    // their sender's SMTP address.
                    if (Message.IsSentItem(propertyAccessor))
                    {
                        var recipients = mailItem.Recipients;
                        try
                        {
                            var toRecipients = Message.GetToRecipientAddresses(recipients);
                            foreach (var recipient in toRecipients)
                            {
                                suggestionAddresses.Add(recipient);
                            }
                        }
                        finally
                        {
                            if (Marshal.IsComObject(recipients)) Marshal.ReleaseComObject(recipients);
                        }
                    }
                    else
                    {
                        suggestionAddresses.Add(Message.GetSenderSmtpAddress(mailItem));
                    }
                }
                finally
                {
                    if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
                    // Both the accessor and the item from GetItem are released on every pass, so
                    // no COM reference outlives its iteration.
                    if (Marshal.IsComObject(mailItem)) Marshal.ReleaseComObject(mailItem);
                }

            }

            int meetingCount = Math.Min(filingMeetingItems.Count, itemLimit);
            for (int i = 0; i < meetingCount && suggestionAddresses.Count < smtpAddressLimit; i++)
            {
                var meetingItem = filingMeetingItems[i].GetItem();
                PropertyAccessor propertyAccessor = meetingItem.PropertyAccessor;
                try
                {
                    // Meeting items split the same way as mail: the To recipients when sent, the
                    // sender's SMTP address otherwise.
                    if (Message.IsSentItem(propertyAccessor))
                    {
                        var recipients = meetingItem.Recipients;
                        try
                        {
                            var toRecipients = Message.GetToRecipientAddresses(recipients);
                            foreach (var recipient in toRecipients)
                            {
                                suggestionAddresses.Add(recipient);
                            }
                        }
                        finally
                        {
                            if (Marshal.IsComObject(recipients)) Marshal.ReleaseComObject(recipients);
                        }
                    }
                    else
                    {
                        suggestionAddresses.Add(Message.GetSenderSmtpAddress(meetingItem));
                    }
                }
                finally
                {
                    if (Marshal.IsComObject(propertyAccessor)) Marshal.ReleaseComObject(propertyAccessor);
                    if (Marshal.IsComObject(meetingItem)) Marshal.ReleaseComObject(meetingItem);
                }
            }

            int appointmentCount = Math.Min(filingAppointmentItems.Count, itemLimit);
            for (int i = 0; i < appointmentCount && suggestionAddresses.Count < smtpAddressLimit; i++)
            {
                var appointmentItem = filingAppointmentItems[i].GetItem();
                try
                {
                    // Appointments are tested on the item itself, not through an accessor. Those
                    // not sent contribute the organizer instead of a sender.
                    if (Message.IsSentAppointment(appointmentItem))
                    {
                        var recipients = appointmentItem.Recipients;
                        try
                        {
                            var toRecipients = Message.GetToRecipientAddresses(recipients);
                            foreach (var recipient in toRecipients)
                            {
                                suggestionAddresses.Add(recipient);
                            }
                        }
                        finally
                        {
                            if (Marshal.IsComObject(recipients)) Marshal.ReleaseComObject(recipients);
                        }
                    }
                    else
                    {
                        suggestionAddresses.Add(Message.GetOrganizer(appointmentItem));
                    }
                }
                finally
                {
                    if (Marshal.IsComObject(appointmentItem)) Marshal.ReleaseComObject(appointmentItem);
                }
            }

            return suggestionAddresses;
        }
    }
}
