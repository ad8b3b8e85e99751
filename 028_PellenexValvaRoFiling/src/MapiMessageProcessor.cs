/*
 * Abstract base that carries the context for processing one message and exposes it read-only to
 * subclasses: entry, store and folder identifiers, a source folder name, a retry count, a protocol
 * string, the Outlook dispatcher and a cached-folder flag. Process raises the begin notification
 * and then runs the subclass's ProcessMessage. Subclasses report outcomes through the protected
 * virtual Handle methods, EndProcessing and MessageUpdateFailure, each of which raises its event
 * with arguments that start with EntryId. Process itself never raises the end notification; a
 * subclass has to call EndProcessing.
 */
namespace Pellenex.ValvaRo.Filing
{
    using System;
    using System.Security.Permissions;
    using System.Windows.Threading;
    using BatchFiling;
    using Interop = Microsoft.Office.Interop.Outlook;

    // Represents processing context: one or more folders and file types per folder
    // Instances of this type are created for each configured folder in each store (in the profile)
    // Does not handle certain conditions such as move or delete of currently processed message
    public abstract class MapiMessageProcessor
    {
        private readonly string storeId;
        private readonly string folderId;
        private readonly string sourceFolderName;
        private readonly string entryId;
        private readonly int retryCount;
        private readonly string protocol;
        private readonly Dispatcher outlookThread;
        /// <summary>
        /// Flag exposed to subclasses as CachedCurrentFolder; this class itself never reads it.
        /// </summary>
        private readonly bool cachedCurrentFolder;

        /// <summary>
        /// Values are stored exactly as given and nothing is checked for null or range here, so
        /// subclasses that need valid identifiers must check them themselves.
        /// </summary>
        protected MapiMessageProcessor(
            Dispatcher outlookThread, string storeId, string folderId, string sourceFolderName, string entryId, int retryCount, string protocol, bool cachedCurrentFolder)
        {
            this.outlookThread = outlookThread;
            this.storeId = storeId;
            this.folderId = folderId;
            this.sourceFolderName = sourceFolderName;
            this.entryId = entryId;
            this.retryCount = retryCount;
            this.protocol = protocol;
            this.cachedCurrentFolder = cachedCurrentFolder;
        }

        /// <summary>
        /// Every event below is raised synchronously on whatever thread calls the matching
        /// protected method, with this instance as sender.
        /// </summary>
        public event EventHandler<MapiMessageEventArgs> OnBeginProcessing;

        public event EventHandler<MapiMessageEventArgs> OnEndProcessing;

        public event EventHandler<MapiMessageExceptionEventArgs> OnMessageException;

        public event EventHandler<MapiMessageRetryEventArgs> OnMessageRetry;

        public event EventHandler<MapiMessageErrorEventArgs> OnMessageError;

        public event EventHandler<MapiMessageEventArgs> OnSkipMessage;

        public event EventHandler<MapiMessageEventArgs> OnMessageUpdateFailure;

        protected string StoreId
        { 
            get { return this.storeId; }
        }

        protected string FolderId
        { 
            get { return this.folderId; }
        }

        protected string SourceFolderName
        { 
            get { return this.sourceFolderName; }
        }

        protected string EntryId
        { 
            get { return this.entryId; }
        }

        protected int RetryCount
        { 
            get { return this.retryCount; }
        }

        protected bool CachedCurrentFolder
        {
            get { return this.cachedCurrentFolder; }
        }

        protected string Protocol
        {
            get { return this.protocol; }
        }

        protected Dispatcher OutlookThread
        {
            get { return this.outlookThread; }
        }

        public void Process()
        {
            // Begin subscribers run before any message work starts; an exception thrown by a
            // subscriber propagates out of Process and ProcessMessage is not called.
            this.BeginProcessing();
            // No try/finally surrounds this call, so an exception from ProcessMessage leaves
            // Process without any end or error notification unless the subclass raised one.
            this.ProcessMessage();
        }

        protected abstract void ProcessMessage();

        /// <summary>
        /// The null check stops an event with no subscribers from being invoked, which would throw
        /// NullReferenceException; every notification method below uses the same pattern.
        /// </summary>
        protected virtual void BeginProcessing()
        {
            // inform caller, message is about to be processed
            if (this.OnBeginProcessing != null)
            {
                this.OnBeginProcessing(this, new MapiMessageEventArgs(this.EntryId));
            }
        }

        protected virtual void EndProcessing(string fileName, string sourceFolderName)
        {
            // inform caller, message processing is complete
            if (this.OnEndProcessing != null)
            {
                this.OnEndProcessing(this, new MapiMessageEventArgs(this.EntryId, fileName, sourceFolderName));
            }
        }

        /// <summary>
        /// Carries the exception object itself, whereas HandleMessageError carries only a message
        /// string; both include the destination folder path.
        /// </summary>
        protected virtual void HandleMessageException(string fileName, string sourceFolderName, string destinationFolderPath, Exception messageError)
        {
            // inform caller, message cannot be processed due to an exception
            if (this.OnMessageException != null)
            {
                this.OnMessageException(this, new MapiMessageExceptionEventArgs(this.EntryId, fileName, sourceFolderName, destinationFolderPath, messageError));
            }
        }

        /// <summary>
        /// The retry count passed in is reported as given and can differ from the RetryCount the
        /// instance was built with.
        /// </summary>
        protected virtual void HandleMessageRetry(string fileName, string sourceFolderName, int retryCount)
        {
            // inform caller, message cannot be processed due to a transient condition, retry
            if (this.OnMessageRetry != null)
            {
                this.OnMessageRetry(this, new MapiMessageRetryEventArgs(this.EntryId, fileName, sourceFolderName, retryCount));
            }
        }

        protected virtual void HandleMessageError(string fileName, string sourceFolderName, string destinationFolderPath, string messageError)
        {
            // inform caller, message cannot be processed and caller has determined an action to perform
            if (this.OnMessageError != null)
            {
                this.OnMessageError(this, new MapiMessageErrorEventArgs(this.EntryId, fileName, sourceFolderName, destinationFolderPath, messageError));
            }
        }

        protected virtual void HandleSkipMessage(string fileName, string sourceFolderName)
        {
            // inform caller, message has been skipped
            if (this.OnSkipMessage != null)
            {
                this.OnSkipMessage(this, new MapiMessageEventArgs(this.EntryId, fileName, sourceFolderName));
            }
        }

        /// <summary>
        /// Unlike the other notifications, only the entry identifier is sent; file and folder names
        /// are absent from the event arguments.
        /// </summary>
        protected virtual void MessageUpdateFailure()
        {
            // inform caller, message update failed
            if (this.OnMessageUpdateFailure != null)
            {
                this.OnMessageUpdateFailure(this, new MapiMessageEventArgs(this.EntryId));
            }
        }
    }
}
