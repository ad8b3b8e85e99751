/*
 * Files the mail item behind one Outlook table row to disk and can remove the original. The
 * constructor validates its inputs, gives the root directory a trailing separator and caches the
 * row's subject. ProcessRow resolves the item lazily through Item, sends mail items to
 * ProcessMailItem and anything else to HandleInvalidRow, and releases the COM object afterwards.
 * ProcessMailItem either writes an Enterprise Vault shortcut or strips filing tags from the
 * subject and saves a Unicode MSG file, then moves or deletes the original as the filing request
 * says. Outlook calls that change the item are marshalled onto the Outlook dispatcher through
 * InvokeOutlook.
 */
namespace Pellenex.ValvaRo.Filing
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Threading;
    using BatchFiling;
    using Pellenex.ValvaRo.EnterpriseVault;
    using Interop = Microsoft.Office.Interop.Outlook;

    // Represents processing context: one or more folders and file types per folder
    // Instances of this type are created for each store in the profile
    // Does not handle certain conditions such as move of currently processed row
# pragma warning disable 0618

    public class RowFiler : RowProcessor
    {
        /// <summary>
        /// Appended to the root folder by plain string concatenation, so the separator before the
        /// file name has to come from this value or from the built file name; null behaves as
        /// empty.
        /// </summary>
        private readonly string subfolder;
        private readonly string rootFolder;
        private readonly FolderFilingType folderFilingType;
        private readonly RowDeleteType rowDeleteType;
        private readonly Interop.Folder deletedItemsFolder;
        private readonly ISettings enterpriseVaultSettings;
        /// <summary>
        /// Cached Outlook item for the row; null until Item's getter first resolves it, and reset
        /// to null at the end of ProcessRow.
        /// </summary>
        private object item;
        /// <summary>
        /// Holds the subject used for file names; AdjustSubject overwrites it with the stripped
        /// form, so later steps see the adjusted text.
        /// </summary>
        private string subject;

        public RowFiler(Dispatcher outlookThread, string storeId, Interop.Row row, FolderFilingRequest filingRequest, string subfolder, Interop.Folder deletedItemsFolder, ISettings enterpriseVaultSettings)
            : base(outlookThread, storeId, row)
        {
            if (outlookThread == null)
            {
                throw new ArgumentNullException("outlookThread");
            }

            if (String.IsNullOrWhiteSpace(storeId))
            {
                throw new ArgumentNullException("storeId");
            }

            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            if (filingRequest == null)
            {
                throw new ArgumentNullException("filingRequest");
            }

            if (deletedItemsFolder == null)
            {
                throw new ArgumentNullException("deletedItemsFolder");
            }

            if (enterpriseVaultSettings == null)
            {
                throw new ArgumentNullException("enterpriseVaultSettings");
            }

            this.subfolder = subfolder;
            this.deletedItemsFolder = deletedItemsFolder;
            this.enterpriseVaultSettings = enterpriseVaultSettings;
            this.rootFolder = filingRequest.RootDirectory;
            // Ensures that root + subfolder + file name forms a path: a RootDirectory of C:\Filed
            // becomes C:\Filed\ while C:\Filed\ is left unchanged.
            if (!this.rootFolder.EndsWith(new String(Path.DirectorySeparatorChar, 1), StringComparison.OrdinalIgnoreCase))
            {
                this.rootFolder = this.rootFolder + Path.DirectorySeparatorChar;
            }

            this.folderFilingType = filingRequest.FilingType;
            this.rowDeleteType = filingRequest.RowDeleteType;
            this.subject = Row["Subject"];
            if (this.subject == null)
            {
                this.subject = String.Empty;
            }
        }

        protected object Item
        {
            get
            {
                // Resolved once per processing pass by entry identifier within this instance's
                // store; the session wrapper releases the NameSpace object as soon as the lookup
                // is done.
                if (this.item == null)
                {
                    string entryId = Row["EntryID"];
                    using (DisposableComObject<Interop.NameSpace> session = new DisposableComObject<Interop.NameSpace>(Row.Session))
                    {
                        this.item = session.Value.GetItemFromID(entryId, this.StoreId);
                    }
                }

                return this.item;
            }

            set
            {
                // Releases the previous COM object before replacing it, so assigning the result of
                // Move, a new lookup, or null does not keep the old reference alive.
                if (this.item != null)
                {
                    if (Marshal.IsComObject(this.item)) Marshal.ReleaseComObject(this.item);
                }

                this.item = value;
            }
        }

        protected Interop.MailItem MailItem
        {
            get { return this.Item as Interop.MailItem; }
        }

        protected override void ProcessRow()
        {
            try
            {
                // Any item that does not cast to MailItem is reported through HandleInvalidRow,
                // and nothing is saved or moved.
                if (this.MailItem != null)
                {
                    this.ProcessMailItem();
                }
                else
                {
                    this.HandleInvalidRow();
                }
            }
            finally
            {
                // IMPORTANT, per Outlook API documentation, release any COM objects that are no longer needed
                this.Item = null;
            }
        }

        private static string AdjustSubject(string inputSubject)
        {
            // definition of subject adjustment:
            // adjustment removes the following pattern from the subject:
            // [yyyy-mm-dd hhmmss]
            // OR
            // [Filed 01 Jan 0000 00:00]
            // adjustment also removes the following from the subject.
            // [Pending]
            string timestampFiledPattern = @"\[\d\d\d\d-\d\d-\d\d \d\d\d\d\d\d\]";
            string dateFiledPattern = @"\[Filed \d\d \p{L}\p{L}\p{L} \d\d\d\d \d\d:\d\d\]";
            string pendingPattern = @"\[Pending\]";
            string pattern = string.Format(CultureInfo.InvariantCulture, "{0}|{1}|{2}", timestampFiledPattern, dateFiledPattern, pendingPattern);
            // Every occurrence of any of the three tags is removed wherever it appears; for
            // example "Report [Pending]" becomes "Report ", the trim below gives "Report", while
            // "[Pending] Report" keeps its leading space as " Report".
            string outputSubject = Regex.Replace(inputSubject, pattern, String.Empty);

            // if the subject was adjusted then remove trailing white space
            if (inputSubject != outputSubject)
            {
                // Only spaces and tabs at the end are trimmed, and only when a tag was removed, so
                // an untagged subject keeps its trailing whitespace.
                outputSubject = outputSubject.TrimEnd(' ', '\t');
            }

            return outputSubject;
        }

        private static void VerifyFilingFolder(string filingFolder)
        {
            if (!Directory.Exists(filingFolder))
            {
                Directory.CreateDirectory(filingFolder);
            }
        }

        private void ProcessMailItem()
        {
            // Usage is recorded for every mail item, before it is known whether filing succeeds.
            Common.Statistics.ValvaRo.Logger.AddFeatureUsage("FiledEmail::BatchFiler");
            try
            {
                // Rows whose message class equals the shortcut class are filed as shortcuts using
                // the unadjusted subject; all other mail has filing tags stripped first.
                if (Row["MessageClass"] == AbstractShortcut.ShortcutMessageClass)
                {
                    this.FileEnterpriseVaultItem();
                }
                else
                {
                    // Must run before SaveMailItem because the file name is built from
                    // this.subject, which AdjustSubject updates.
                    this.AdjustSubject();
                    this.SaveMailItem();
                }

                // Reached only when filing did not throw, so a failed save leaves the original in
                // place; when the target file already exists nothing is written, but the original
                // is still moved.
                this.DeleteOriginal();
            }
            catch (EnterpriseVaultException ex)
            {
                string message = ex.Message;
                if (ex.InnerException != null)
                {
                    // For example, an outer message A with inner message B is reported as "A (B)".
                    message += String.Format(CultureInfo.CurrentCulture, " ({0})", ex.InnerException.Message);
                }

                this.HandleRowError(message);
            }
            catch (Exception ex)
            {
                this.HandleRowException(ex);
            }
        }

        private void FileEnterpriseVaultItem()
        {
            string outputRootFolder = this.rootFolder;
            string outputFileName = Expansions.BuildFileName(this.MailItem, this.subject, outputRootFolder);
            string outputFolder = outputRootFolder + this.subfolder;
            string filingPath = outputFolder + outputFileName;
            // An existing file at the target path is never overwritten; the method returns without
            // writing.
            if (!File.Exists(filingPath))
            {
                VerifyFilingFolder(outputFolder);

                using (DisposableComObject<Microsoft.Office.Interop.Outlook.PropertyAccessor> accessor = new DisposableComObject<Microsoft.Office.Interop.Outlook.PropertyAccessor>(this.MailItem.PropertyAccessor))
                {
                    AbstractShortcut shortcut = new Shortcut(this.enterpriseVaultSettings, accessor.Value);
                    shortcut.SaveAs(filingPath);
                }
            }
        }

        private void AdjustSubject()
        {
            if (!String.IsNullOrEmpty(this.subject))
            {
                // adjust the subject, the message saved with current subject and the subject adjusted as a side effect
                // the subject is adjusted so any further processing will be against the adjusted subject (output file name)
                string outputSubject = RowFiler.AdjustSubject(this.subject);
                if (this.subject != outputSubject)
                {
                    this.InvokeOutlook(new ThreadStart(
                        delegate
                        {
                            // Sets both the cached subject and the Outlook item's subject on the
                            // Outlook thread, so the file name built next uses the stripped text.
                            this.MailItem.Subject = this.subject = outputSubject;
                            return;
                        }));
                }
            }
        }

        private void SaveMailItem()
        {
            string outputRootFolder = this.rootFolder;
            string outputFileName = Expansions.BuildFileName(this.MailItem, this.subject, outputRootFolder);
            string outputFolder = outputRootFolder + this.subfolder;
            string filingPath = outputFolder + outputFileName;
            if (!File.Exists(filingPath))
            {
                VerifyFilingFolder(outputFolder);

                this.InvokeOutlook(new ThreadStart(
                    delegate
                    {
                        this.MailItem.SaveAs(filingPath, Microsoft.Office.Interop.Outlook.OlSaveAsType.olMSGUnicode);
                        return;
                    }));
            }
        }

        private void DeleteOriginal()
        {
            // Copy filing leaves the original untouched; RowDeleteType only matters for Move.
            if (this.folderFilingType == FolderFilingType.Move)
            {
                this.InvokeOutlook(new ThreadStart(
                    delegate
                    {
                        // Move returns the moved copy; assigning it to Item releases the original
                        // item's COM object, so the later steps act on the copy in the
                        // deleted-items folder.
                        this.Item = this.MailItem.Move(this.deletedItemsFolder);
                        if (this.rowDeleteType == RowDeleteType.Permanent)
                        {
                            string deletedItemsStoreId = this.deletedItemsFolder.StoreID;
                            string deletedItemEntryId = this.MailItem.EntryID;
                            using (DisposableComObject<Interop.NameSpace> session = new DisposableComObject<Interop.NameSpace>(this.MailItem.Session))
                            {
                                // The moved item is looked up again by its entry identifier in the
                                // deleted-items store, and Delete is then called on that instance.
                                this.Item = session.Value.GetItemFromID(deletedItemEntryId, deletedItemsStoreId);
                            }

                            this.MailItem.Delete();
                        }

                        return;
                    }));
            }
        }

        private void InvokeOutlook(Delegate method)
        {
            Exception exception = null;
            // Exceptions are caught inside the delegate so they do not surface on the dispatcher;
            // the captured one is rethrown here after FolderProcessor.InvokeOutlook returns.
            FolderProcessor.InvokeOutlook(this.OutlookThread, new ThreadStart(
                delegate
                {
                    try
                    {
                        // DynamicInvoke wraps an exception from the delegate in
                        // TargetInvocationException, so that wrapper, with the original as
                        // InnerException, is what gets rethrown.
                        method.DynamicInvoke(null);
                    }
                    catch (Exception ex)
                    {
                        // save the exception to be re-thrown on the calling thread
                        exception = ex;
                    }

                    return;
                }));

            if (exception != null)
            {
                throw exception;
            }
        }
    }
}
