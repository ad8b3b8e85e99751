/*
 * Wraps one library query processor at a time over a fixed search index and re-raises that
 * processor's progress, hit, error and report events as its own. Run stops any previous processor
 * through Kill, builds a QueryBuilder from the locations, criteria and date strings, wires
 * handlers to a new processor and calls Go. Several handlers add status text before or after
 * forwarding their event. The current processor is the only mutable state; Kill and Dispose
 * release it, and every member except Dispose throws ObjectDisposedException once the object is
 * disposed.
 */
using System;
using Cyredor.Search;
using MmSearch;
using ValvaRo.Search;
using Pellenex.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace MmSearch
{
    class QueryRunner : IDisposable, IReporter
    {
        /// <summary>
        /// Index handed to each new processor; it stays fixed for the lifetime of this wrapper.
        /// </summary>
        private readonly Index searchIndex = null;

        /// <summary>
        /// Holds the Cyredor.Search.QueryRunner created by RefreshSearch; it is null before the
        /// first Run and after Kill.
        /// </summary>
        private QueryProcessor queryRunner = null;

        /// <summary>
        /// Set only by Dispose(true); once it is set, CheckDisposed makes nearly every member
        /// throw.
        /// </summary>
        private bool disposed = false;

        public event EventHandler BeginSearching;

        public event EventHandler EndSearching;

        public event EventHandler<ProcessResultsEventArgs> BeginProcessingResults;

        public event EventHandler<ProcessResultsEventArgs> EndProcessingResults;

        public event EventHandler<DocumentEventArgs> ProcessHit;

        public event EventHandler<ExceptionEventArgs> ExceptionRaised;

        public event EventHandler<StatusEventArgs> StatusChanged;

        public event EventHandler<ReportEventArgs> Announce;

        public QueryProcessor Processor
        {
            get
            {
                this.CheckDisposed();
                return this.queryRunner;
            }
        }

        /// <summary>
        /// True while a processor exists; like Processor, it throws once the object is disposed.
        /// </summary>
        private bool Valid
        {
            get
            {
                this.CheckDisposed();
                return this.Processor != null;
            }
        }

        public QueryRunner(Index searchIndex)
        {
            this.searchIndex = searchIndex;
        }

        public void Run(IEnumerable<Location> selectedLocations, QueryEventArgs searchEventArgs, string startDate, string endDate)
        {
            this.CheckDisposed();
            this.RefreshSearch(selectedLocations, searchEventArgs, startDate, endDate);
        }

        /// <summary>
        /// Stops the current processor without blocking the caller for long. Halt and Dispose run
        /// on a task over a local copy, so clearing the field below does not affect that task.
        /// </summary>
        public void Kill()
        {
            this.CheckDisposed();

            if (this.queryRunner != null)
            {
                QueryProcessor localRunner = this.queryRunner;
                Task obj = Task.Factory.StartNew(() =>
                {
                    localRunner.Halt();
                    localRunner.Dispose();
                });

                // Wait returns false after one second. The processor is dropped either way, so a
                // Halt that never returns does not hold up the next search; the task keeps running
                // in the background.
                if (!obj.Wait(new TimeSpan(0, 0, 1)))
                {
                    this.OnAnnounce(new Report(
                        ReportLevelType.Debug,
                        this,
                        "Query deadlock detected (and skipped)"));
                }

                this.queryRunner = null;
            }
        }

        /// <summary>
        /// Shows a preview only when a processor exists and its Finish flag is still false;
        /// otherwise the call does nothing.
        /// </summary>
        public void GeneratePreview(PreviewManager previewManager, Metadata email)
        {
            this.CheckDisposed();

            if (this.Valid)
            {
                if (!this.queryRunner.Finish)
                {
                    previewManager.Show(this.queryRunner, email);
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Unlike the private raisers below, this one does not check for disposal first.
        /// </summary>
        protected void OnAnnounce(Report message)
        {
            EventHandler<ReportEventArgs> eh = this.Announce;
            if (eh != null)
            {
                eh(this, new ReportEventArgs(message));
            }
        }

        /// <summary>
        /// Disposes the current processor without halting it first, unlike Kill, and leaves the
        /// field set. The disposed flag is set only after that call, so if it throws, the object is
        /// not marked disposed. Called with false, the method does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.queryRunner != null)
                {
                    this.queryRunner.Dispose();
                }

                this.disposed = true;
            }
        }

        private void RefreshSearch(IEnumerable<Location> directories, QueryEventArgs searchEventArgs, string startDate, string endDate)
        {
            this.CheckDisposed();

            // Stopping the previous processor first leaves only one processor raising events into
            // this wrapper, as long as Kill's wait did not time out.
            this.Kill();

            QueryBuilder qb = new QueryBuilder(directories, searchEventArgs, startDate, endDate);
            this.queryRunner = new Cyredor.Search.QueryRunner(this.searchIndex, qb);

            // Every handler is attached before Go, so events raised as soon as the query starts
            // already have handlers.
            this.queryRunner.BeginProcessingResults +=
                new EventHandler<ProcessResultsEventArgs>(this.Query_OnBeginProcessingResults);
            this.queryRunner.EndProcessingResults +=
                new EventHandler<ProcessResultsEventArgs>(this.Query_OnEndProcessingResults);
            this.queryRunner.ProcessHit += new EventHandler<DocumentEventArgs>(this.Query_ProcessHit_Event);
            this.queryRunner.BeginSearching += new EventHandler<EventArgs>(this.Query_OnBeginSearching);
            this.queryRunner.EndSearching += new EventHandler<EventArgs>(this.Query_EndSearching);
            this.queryRunner.Error += new EventHandler<ExceptionEventArgs>(this.QueryRunner_OnException);

            this.queryRunner.Announce += new EventHandler<ReportEventArgs>(this.QueryRunner_Announce);
            this.queryRunner.Go();
        }

        private void QueryRunner_Announce(object sender, ReportEventArgs e)
        {
            this.CheckDisposed();
            this.OnAnnounce(e.Message);
        }

        private void Query_OnBeginSearching(object sender, EventArgs e)
        {
            this.CheckDisposed();
            // The status text goes out before BeginSearching, so listeners see the status first.
            this.OnStatusChanged(new StatusEventArgs("Running query..."));
            this.OnBeginSearching();
        }

        private void Query_EndSearching(object sender, EventArgs e)
        {
            this.CheckDisposed();
            this.OnEndSearching();
        }

        private void Query_OnBeginProcessingResults(object sender, ProcessResultsEventArgs e)
        {
            this.CheckDisposed();
            this.OnBeginProcessingResults(e);

            // For example, TotalHits 1 gives "Retrieving results: 1 item found", and 1234 under
            // en-US gives "Retrieving results: 1,234 items found"; 0 also takes "items". Here the
            // Begin event is forwarded before the status, while the End handler below sends its
            // status before forwarding.
            int count = e.TotalHits;
            string noun = count == 1 ? "item" : "items";
            string s = string.Format(CultureInfo.CurrentCulture, "Retrieving results: {0:N0} {1} found", count, noun);
            this.OnStatusChanged(new StatusEventArgs(s));
        }

        private void Query_OnEndProcessingResults(object sender, ProcessResultsEventArgs e)
        {
            this.CheckDisposed();
            int count = e.TotalHits;
            string noun = count == 1 ? "item" : "items";
            string s = string.Format(CultureInfo.CurrentCulture, "Finished: {0:N0} {1} found", count, noun);
            this.OnStatusChanged(new StatusEventArgs(s));
            this.OnEndProcessingResults(e);
        }

        private void Query_ProcessHit_Event(object sender, DocumentEventArgs e)
        {
            this.CheckDisposed();
            this.OnProcessHit(e);
        }

        /// <summary>
        /// Reports an error three ways in a fixed order: status text, a Warning report through
        /// Announce, then ExceptionRaised with the original arguments.
        /// </summary>
        private void QueryRunner_OnException(object sender, ExceptionEventArgs e)
        {
            this.CheckDisposed();
            string s = string.Format(CultureInfo.CurrentCulture, "Query exception: {0}", e.Exception.Message);
            this.OnStatusChanged(new StatusEventArgs(s));
            this.OnAnnounce(new Report(
                ReportLevelType.Warning,
                this,
                s));
            this.OnExceptionRaised(e);
        }

        /// <summary>
        /// Each raiser copies its event to a local before the null check, so a handler removed on
        /// another thread between the check and the call does not cause a NullReferenceException.
        /// </summary>
        private void OnBeginSearching()
        {
            this.CheckDisposed();
            EventHandler eh = this.BeginSearching;
            if (eh != null)
            {
                eh(this, EventArgs.Empty);
            }
        }

        private void OnEndSearching()
        {
            this.CheckDisposed();
            EventHandler eh = this.EndSearching;
            if (eh != null)
            {
                eh(this, EventArgs.Empty);
            }
        }

        private void OnBeginProcessingResults(ProcessResultsEventArgs e)
        {
            this.CheckDisposed();
            EventHandler<ProcessResultsEventArgs> eh = this.BeginProcessingResults;
            if (eh != null)
            {
                eh(this, e);
            }
        }

        private void OnEndProcessingResults(ProcessResultsEventArgs e)
        {
            this.CheckDisposed();
            EventHandler<ProcessResultsEventArgs> eh = this.EndProcessingResults;
            if (eh != null)
            {
                eh(this, e);
            }
        }

        private void OnProcessHit(DocumentEventArgs e)
        {
            this.CheckDisposed();
            EventHandler<DocumentEventArgs> eh = this.ProcessHit;
            if (eh != null)
            {
                eh(this, e);
            }
        }

        private void OnExceptionRaised(ExceptionEventArgs e)
        {
            this.CheckDisposed();
            EventHandler<ExceptionEventArgs> eh = this.ExceptionRaised;
            if (eh != null)
            {
                eh(this, e);
            }
        }

        private void OnStatusChanged(StatusEventArgs e)
        {
            this.CheckDisposed();
            EventHandler<StatusEventArgs> eh = this.StatusChanged;
            if (eh != null)
            {
                eh(this, e);
            }
        }

        /// <summary>
        /// Called at the top of almost every member, including the event handlers, so an event
        /// forwarded after disposal throws ObjectDisposedException back to whatever raised it.
        /// </summary>
        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }
    }
}
