/*
 * Walks a folder tree and renames each saved mail file whose extension is in a configured set,
 * using a base name built from the message itself. OnBeginWork must run before Work: it creates
 * the file scanner, hooks its events and opens the Outlook MAPI namespace that GetItem uses. Work
 * starts the scan, and each finished item reaches Scanner_EndScanningItem, which skips items in
 * the delete folder and hands the rest to ProcessItem. ProcessItem opens the file through Outlook
 * and reads the new base name, categories and comments. It then releases the COM object, and the
 * string overload moves the file. OnEndWork releases the COM references again.
 */
namespace MessageRename
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using Cyredor.Search;
    using Cyredor.Search.Mm;
    using ValvaRo.Search;
    using Microsoft.Office.Interop.Outlook;
    using Pellenex.Diagnostics;
    using Pellenex.ValvaRo.BatchFiling;

    public class Cleaner : AbstractRunnable
    {
        /// <summary>
        /// Backslash is the scanner's folder separator and is also used to check and build every
        /// path here, so deleteFolder and folder values must end with it.
        /// </summary>
        private static readonly string Delimiter = @"\";
        private readonly string root;
        private readonly bool reuseOutlookSession;
        private readonly string deleteFolder;
        /// <summary>
        /// Highest numeric suffix tried when a message with categories or comments needs an unused
        /// name; the constructor rejects values below 1.
        /// </summary>
        private readonly int suffixLimit;
        /// <summary>
        /// Extensions to process, compared against Path.GetExtension, which includes the leading
        /// dot, so entries look like .msg; matching uses whatever comparer the passed set has.
        /// </summary>
        private readonly ISet<string> extensions;
        private readonly Session session;
        private PostOffice postOffice;
        /// <summary>
        /// The Outlook application and its MAPI namespace are set in OnBeginWork and released in
        /// OnEndWork; GetItem opens every file through mapi.
        /// </summary>
        private Application outlook;
        private NameSpace mapi;
        private IScanner scanner;

        /// <summary>
        /// Only validates and stores settings; no COM or scanner work happens until OnBeginWork.
        /// deleteFolder must end with a backslash because the rename logic appends it straight to a
        /// folder path, e.g. C:\Mail\ plus Deleted\ gives C:\Mail\Deleted\.
        /// </summary>
        public Cleaner(Session session, string root, bool reuseOutlookSession, string deleteFolder, int suffixLimit, ISet<string> extensions)
            : base()
        {
            // Parameter validation
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (string.IsNullOrWhiteSpace(root))
            {
                throw new ArgumentNullException("root");
            }

            if (string.IsNullOrWhiteSpace(deleteFolder))
            {
                throw new ArgumentNullException("deleteFolder");
            }

            if (!PathInformation.HasTrailingFolderSeparator(deleteFolder, Cleaner.Delimiter))
            {
                throw new ArgumentOutOfRangeException("deleteFolder", deleteFolder, "deleteFolder must have a trailing folder delimiter");
            }

            if (suffixLimit < 1)
            {
                throw new ArgumentOutOfRangeException("suffixLimit", suffixLimit, "suffix limit must be greater than 0");
            }

            if (extensions == null)
            {
                throw new ArgumentNullException("extensions");
            }

            // An empty set would make every file be ignored as having an unknown extension, so it
            // is refused up front.
            if (extensions.Count == 0)
            {
                throw new ArgumentOutOfRangeException("extensions", extensions, "extensions must have at least one value");
            }

            this.session = session;

            this.root = root;
            this.reuseOutlookSession = reuseOutlookSession;
            this.deleteFolder = deleteFolder;
            this.suffixLimit = suffixLimit;
            this.extensions = extensions;
        }

        protected override string ThreadName
        {
            get
            {
                return "Cleaner";
            }
        }

        public override void Stop()
        {
            base.Stop();
            // Forwards the stop to the scanner that Work is running, after the base stop.
            this.scanner.Stop();
        }

        protected override void OnBeginWork()
        {
            base.OnBeginWork();
            // The scanner is built here with the same backslash delimiter; its Announce reports
            // are relayed unchanged, and EndScanningItem drives all per-file work.
            this.scanner = new FileProtocolScanner(Cleaner.Delimiter);
            this.scanner.Announce += this.RelayAnnounce;
            this.scanner.EndScanningItem += this.Scanner_EndScanningItem;

            this.postOffice = new PostOffice();

            // With reuse on, the running Outlook instance comes from the running object table;
            // GetActiveObject throws a COMException when none is registered, and an object that is
            // not an Application ends in the InvalidOperationException below.
            if (this.reuseOutlookSession)
            {
                object o = Marshal.GetActiveObject("Outlook.Application");
                this.outlook = o as Application;

                if (this.outlook == null)
                {
                    throw new InvalidOperationException("Cannot attach to Outlook instance");
                }
            }
            else
            {
                this.outlook = new Application(); // Outlook.Application, CLSID 0006F03A-0000-0000-C000-000000000046
            }

            // All later message opening goes through this namespace.
            this.mapi = this.outlook.GetNamespace("MAPI");
        }

        /// <summary>
        /// Each release is guarded by a null check, so this also works after OnBeginWork failed
        /// partway; the namespace is released before the application it was taken from.
        /// </summary>
        protected override void OnEndWork()
        {
            if (this.mapi != null && Marshal.IsComObject(this.mapi))
            {
                Marshal.ReleaseComObject(this.mapi);
            }

            if (this.outlook != null && Marshal.IsComObject(this.outlook))
            {
                Marshal.ReleaseComObject(this.outlook);
            }

            if (this.postOffice != null)
            {
                this.postOffice.Dispose();
            }

            base.OnEndWork();
        }

        protected override void Work()
        {
            // The root is scanned as a file-protocol location using the same backslash delimiter
            // the scanner was built with.
            Location location = new Location("File", this.root, Cleaner.Delimiter);
            this.scanner.ScanFolder(location); // this is the main loop, which may take a while...
        }

        // The base name is the full path without the extension or suffix.
        private static string BuildBaseName(MailItem message, string folder)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            // Subject contains values like "..\My Document.mhtml" and "AGM"
            string subject = message.Subject;

            // A null subject is passed on as an empty string; the result may be null, which
            // ProcessItem treats as leaving the file alone.
            return Pellenex.ValvaRo.BatchFiling.Expansions.BuildBaseName(message, subject ?? String.Empty, folder);
        }

        private static string GetCategories(MailItem message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            // A value that is not null or whitespace here, or in the comments, switches the rename
            // to the suffixed strategy.
            return message.Categories;
        }

        private static string GetComments(MailItem message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            // The accessor is a separate COM object, so the finally releases it whether or not the
            // read succeeds.
            PropertyAccessor accessor = message.PropertyAccessor;

            try
            {
                return GetComments(accessor);
            }
            finally
            {
                if (Marshal.IsComObject(accessor)) Marshal.ReleaseComObject(accessor);
            }
        }

        private static string GetComments(PropertyAccessor accessor)
        {
            if (accessor == null)
            {
                throw new ArgumentNullException("accessor");
            }

            const string Property = "http://schemas.microsoft.com/mapi/proptag/0x3004001F"; // "MessageAPI: Comments"

            try
            {
                return (string)accessor.GetProperty(Property);
            }
            catch (COMException)
            {
                // Any COMException from the read yields null, which the rename logic treats the
                // same as having no comments.
                return null;
            }
        }

        private void Scanner_EndScanningItem(object sender, ScannedLocationEventArgs e)
        {
            this.OnAnnounce(new Report(ReportLevelType.Debug, this, PrivacyLevelType.Public, "File scanned", e.Item.ItemName));

            // Avoid LocationName because that returns an empty string for an item directly in the top-level folder.
            string folderName = PathInformation.GetItemName(PathInformation.TrimFolderSeparator(e.Item.FolderName, Cleaner.Delimiter), Cleaner.Delimiter);
            // currentFolder carries a trailing backslash so it can be compared, ignoring case,
            // with deleteFolder, which the constructor requires to end that way.
            string currentFolder = PathInformation.TrailFolderSeparator(folderName, Cleaner.Delimiter);

            // We don't have to do this (skipping the delete folder), but it makes the log easier to read.
            if (currentFolder.Equals(this.deleteFolder, StringComparison.InvariantCultureIgnoreCase))
            {
                this.OnAnnounce(new Report(ReportLevelType.Debug, this, "Skipped item in delete folder"));
                return;
            }

            // Any exception from one file is reported as an error with its path and swallowed, so
            // one bad file does not end the scan; this includes argument exceptions from the
            // rename overload, such as an empty destination base name.
            try
            {
                this.ProcessItem(e.Item);
            }
            catch (System.Exception exception)
            {
                string message = string.Format(CultureInfo.InvariantCulture, "Problem processing item: {0}", exception.Message);
                this.OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.Public, message, e.Item.Path));
            }
        }

        private void ProcessItem(PathInformation location)
        {
            // Parameter validation
            if (location == null)
            {
                throw new ArgumentNullException("location");
            }

            if (location.IsItem == false)
            {
                throw new ArgumentOutOfRangeException("location", location, "location is not an item");
            }

            // Check extension
            string extension = System.IO.Path.GetExtension(location.Path);

            // Path.GetExtension returns the dot-prefixed extension, or an empty string when there
            // is none; files not in the set are reported at Debug level and left untouched.
            if (this.extensions.Contains(extension) == false)
            {
                this.OnAnnounce(new Report(ReportLevelType.Debug, this, PrivacyLevelType.Public, "Ignoring file with unknown extension", location.Path));
                return;
            }

            // GetItem returns null both for a file that opens as some other Outlook item type and
            // for one that fails to open, so both end here with a warning.
            MailItem message = this.GetItem(this.mapi, location.Path);

            if (message == null)
            {
                this.OnAnnounce(new Report(ReportLevelType.Warning, this, PrivacyLevelType.Public, "Cannot open as message", location.Path));
                return;
            }

            string folder = location.FolderName;

            string destinationBaseName = string.Empty;
            string categories = string.Empty;
            string comments = string.Empty;

            // The finally releases the message even if reading a property throws, and it does so
            // before any move of the file is attempted.
            try
            {
                destinationBaseName = BuildBaseName(message, folder);
                categories = GetCategories(message);
                comments = GetComments(message);
            }
            finally
            {
                if (Marshal.IsComObject(message)) Marshal.ReleaseComObject(message);
            }

            // A null base name means no rename is wanted for this message, so the file stays where
            // it is.
            if (destinationBaseName == null)
            {
                return;
            }

            // The current name without its extension is used both to rebuild the source path and
            // to detect a file already renamed on an earlier run.
            string sourceBaseName = System.IO.Path.GetFileNameWithoutExtension(location.Path);

            this.ProcessItem(folder, sourceBaseName, destinationBaseName, extension, categories, comments);
        }

        /// <summary>
        /// Moves folder+sourceBaseName+extension to folder+destinationBaseName+extension. Without
        /// categories or comments, one attempt is made with no suffix, and an IOException sends the
        /// file into the delete subfolder instead. With either present, suffixes _1, _2 and onward
        /// up to suffixLimit are tried until a move succeeds.
        /// </summary>
        private void ProcessItem(string folder, string sourceBaseName, string destinationBaseName, string extension, string categories, string comments)
        {
            // Parameter validation
            if (string.IsNullOrWhiteSpace(folder))
            {
                throw new ArgumentNullException("folder");
            }

            if (PathInformation.HasTrailingFolderSeparator(folder, Cleaner.Delimiter) == false)
            {
                throw new ArgumentOutOfRangeException("folder", folder, "folder requires a trailing directory delimiter");
            }

            if (string.IsNullOrWhiteSpace(sourceBaseName))
            {
                throw new ArgumentNullException("sourceBaseName");
            }

            if (string.IsNullOrWhiteSpace(destinationBaseName))
            {
                throw new ArgumentNullException("destinationBaseName");
            }

            if (string.IsNullOrWhiteSpace(extension))
            {
                throw new ArgumentNullException("extension");
            }

            // The source file with the fixed name.
            string source = string.Format(CultureInfo.InvariantCulture, @"{0}{1}{2}", folder, sourceBaseName, extension);

            // Try to do the replacement, accumulating suffixes as needed.

            int suffix = 0;
            bool success = false;

            // Each pass ends with success set when the file was moved, already has its name, was
            // sent to the delete folder, or the suffix limit was reached.
            while (success == false)
            {
                string round = string.Empty;

                // This is recomputed each pass but cannot change inside the loop, so a message
                // follows one strategy throughout.
                bool roundTrip = (string.IsNullOrWhiteSpace(categories) == false) || (string.IsNullOrWhiteSpace(comments) == false);

                if (roundTrip)
                {
                    // We need to rename this because of the new style of MS Outlook categories and comment-back approach.
                    success = sourceBaseName.StartsWith(destinationBaseName, StringComparison.InvariantCultureIgnoreCase);

                    if (success)
                        this.OnAnnounce(new Report(ReportLevelType.Debug, this, PrivacyLevelType.Public, "Copyable message already fully processed", source));

                    // A name already starting with the destination base name, e.g. Meeting_2 for
                    // base Meeting, counts as done, since a suffixed name from an earlier run
                    // starts with it too. Otherwise the suffix advances before use, so the first
                    // attempt is _1, and with suffixLimit 10 the names tried are Meeting_1 through
                    // Meeting_10.
                    suffix += 1;
                    round = string.Format(CultureInfo.InvariantCulture, "_{0}", suffix);
                }

                if (success == false)
                {
                    // round is empty when there are no categories or comments, so the destination
                    // is then just folder, new base name and extension, e.g. C:\Mail\Meeting.msg.
                    string destination = string.Format(CultureInfo.InvariantCulture, @"{0}{1}{2}{3}", folder, destinationBaseName, round, extension);

                    // A source already at its target path, ignoring case, needs no move and ends
                    // the loop with the No change required warning.
                    success = source.Equals(destination, StringComparison.InvariantCultureIgnoreCase);

                    if (!success)
                    {
                        try
                        {
                            // This will fail if the destination file exists already (i.e. it isn't valid test if roundTrip is true).
                            System.IO.File.Move(source, destination);
                            this.OnAnnounce(new Report(ReportLevelType.Debug, this, PrivacyLevelType.Public, "Message renamed (destination)", destinationBaseName));
                            success = true;
                        }
                        catch (System.IO.IOException)
                        {
                            // Only an IOException, such as an existing destination, is handled
                            // here; any other exception leaves the loop and reaches the per-item
                            // handler in Scanner_EndScanningItem.
                            if (roundTrip == false)
                            {
                                // The delete folder sits inside the message's own folder, e.g.
                                // C:\Mail\Deleted\, and the file keeps its original name there.
                                string deleteFolder = string.Format(CultureInfo.InvariantCulture, @"{0}{1}", folder, this.deleteFolder);

                                // See if we can move it to the deleted sub-folder.
                                string newSource = string.Format(CultureInfo.InvariantCulture, @"{0}{1}{2}", deleteFolder, sourceBaseName, extension);

                                this.OnAnnounce(new Report(this, PrivacyLevelType.Public, "Deleting", source));

                                try
                                {
                                    if (System.IO.Directory.Exists(deleteFolder) == false)
                                    {
                                        System.IO.Directory.CreateDirectory(deleteFolder);
                                    }

                                    // Assume if there is already an item in there, it is for exactly the same message.
                                    System.IO.File.Move(source, newSource);
                                }
                                catch (System.IO.IOException exception)
                                {
                                    string message = string.Format(CultureInfo.InvariantCulture, "Problem moving message to deleted folder (IO): {0}", exception.Message);
                                    this.OnAnnounce(new Report(ReportLevelType.Warning, this, PrivacyLevelType.Public, message, newSource));
                                }
                                catch (System.Exception exception)
                                {
                                    string message = string.Format(CultureInfo.InvariantCulture, "Problem moving message to deleted folder (non-IO): {0}", exception.Message);
                                    this.OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.Public, message, newSource));
                                }

                                // The pass ends even if the move to the delete folder failed,
                                // leaving the file in place with only the report above.
                                success = true;
                            }
                            else
                            {
                                // Without a destination we just have to keep quiet and go around the loop, adding a suffix
                                success = suffix >= this.suffixLimit;

                                // Reaching the limit also sets success, so the file keeps its
                                // original name after this warning.
                                if (success)
                                {
                                    string message = "Unable to generate an acceptable destination";
                                    this.OnAnnounce(new Report(ReportLevelType.Warning, this, PrivacyLevelType.Public, message, source));
                                }
                            }
                        }
                    }
                    else
                    {
                        this.OnAnnounce(new Report(ReportLevelType.Warning, this, PrivacyLevelType.Public, "No change required", sourceBaseName));
                    }
                }
            }
        }

        /// <summary>
        /// OpenSharedItem opens a message saved on disk through the MAPI namespace; only MailItem
        /// results are returned, and any other item type is released at once so its reference is
        /// not held.
        /// </summary>
        private MailItem GetItem(NameSpace mapi, string path)
        {
            if (mapi == null)
            {
                throw new ArgumentNullException("mapi");
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            object item = null;

            try
            {
                item = mapi.OpenSharedItem(path);

                if (!(item is MailItem mailItem)) // this code detects some other type of object
                {
                    Marshal.ReleaseComObject(item);
                    return null;
                }
                else
                {
                    return mailItem;
                }
            }
            catch (COMException exception)
            {
                string original = exception.Message;
                string message = string.Format(CultureInfo.InvariantCulture, "Problem opening message: {0}", original);
                // The open failure is reported as a warning and null is returned, so the caller
                // then adds its own Cannot open as message warning.
                this.OnAnnounce(new Report(ReportLevelType.Warning, this, message, path));
            }

            return null;
        }

        // Relay a report from the scanner up through this instance's announce event.
        private void RelayAnnounce(object sender, ReportEventArgs e)
        {
            base.OnAnnounce(sender, e);
        }
    }
}
