namespace Pellenex.ValvaRo.Filing
{
    using System;
    using System.Security.Permissions;
    using System.Windows.Threading;
    using BatchFiling;
    using Interop = Microsoft.Office.Interop.Outlook;

    // Represents processing context: one or more folders and file types per folder
    // Instances of this type are created for each configured folder in each store (in the profile)
    // Does not handle certain conditions such as move or delete of currently processed row
    public abstract class RowProcessor
    {
        private readonly string storeId;
        private readonly Interop.Row row;
        private readonly Dispatcher outlookThread;

        /// <summary>
        /// No argument validation here; derived classes check their own arguments.
        /// </summary>
        protected RowProcessor(
            Dispatcher outlookThread, string storeId, Interop.Row row)
        {
            this.outlookThread = outlookThread;
            this.storeId = storeId;
            this.row = row;
        }

        public event EventHandler<RowEventArgs> OnBeginProcessing;

        public event EventHandler<RowEventArgs> OnEndProcessing;

        public event EventHandler<RowExceptionEventArgs> OnRowException;

        public event EventHandler<RowErrorEventArgs> OnRowError;

        public event EventHandler<RowEventArgs> OnInvalidRow;

        protected string StoreId
        { 
            get { return this.storeId; }
        }

        protected Interop.Row Row
        {
            get { return this.row; }
        }

        protected Dispatcher OutlookThread
        {
            get { return this.outlookThread; }
        }

        /// <summary>
        /// BeginProcessing sits outside the try, so a throwing begin handler skips both processing
        /// and the end event.
        /// </summary>
        public void Process()
        {
            this.BeginProcessing();
            try
            {
                this.ProcessRow();
            }
            finally
            {
                // Raised even when ProcessRow throws, so listeners always see a matching end for
                // each begin that completed.
                this.EndProcessing();
            }
        }

        protected abstract void ProcessRow();

        protected virtual void BeginProcessing()
        {
            // inform caller, row is about to be processed
            if (this.OnBeginProcessing != null)
            {
                this.OnBeginProcessing(this, new RowEventArgs(this.StoreId, this.Row));
            }
        }

        protected virtual void EndProcessing()
        {
            // inform caller, row processing is complete
            if (this.OnEndProcessing != null)
            {
                this.OnEndProcessing(this, new RowEventArgs(this.StoreId, this.Row));
            }
        }

        protected virtual void HandleRowException(Exception rowError)
        {
            // inform caller, row cannot be processed due to an exception
            if (this.OnRowException != null)
            {
                // Arguments carry the store ID, the row and the exception.
                this.OnRowException(this, new RowExceptionEventArgs(this.StoreId, this.Row, rowError));
            }
        }

        protected virtual void HandleRowError(string rowError)
        {
            // inform caller, row cannot be processed and caller has determined an action to perform
            if (this.OnRowError != null)
            {
                this.OnRowError(this, new RowErrorEventArgs(this.StoreId, this.Row, rowError));
            }
        }

        protected virtual void HandleInvalidRow()
        {
            // inform caller, row cannot be processed because it is invalid
            if (this.OnInvalidRow != null)
            {
                this.OnInvalidRow(this, new RowEventArgs(this.StoreId, this.Row));
            }
        }
    }
}
