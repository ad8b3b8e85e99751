/*
 * Runs one Lucene search as a background runnable over a reader locked from an Index when the
 * processor is built. Work calls ExecuteQuery, which calls the virtual build hooks for filter,
 * query, rewritten query, collector and sort in that order, then passes the query, filter and
 * either the collector or the sort to Searcher.ExecuteQuery. ProcessResults scales each hit's
 * score against the best score, stops at the first low score, and raises ProcessHit for each hit a
 * subclass allows. Finish is checked between steps and handed on to a stoppable collector. Dispose
 * halts the runnable and hands the reader back to the Index.
 */
using System;
using System.Linq;

using Lucene.Net.Index;
using Lucene.Net.Search;

using Pellenex.Diagnostics;

namespace Cyredor.Search
{
    public class QueryProcessor : AbstractRunnable, IDisposable
    {
        /// <summary>
        /// The reader is locked here, before any search runs, and every later step reads it through
        /// m_indexReader. m_constructed is true only when both the index and the reader are
        /// non-null, and ReleaseResources halts the runnable and returns the reader only in that
        /// case.
        /// </summary>
        public QueryProcessor(Index indexData)
        {
            m_indexData = indexData;

            IndexReader indexReader = indexData.LockReader();
            m_indexReader = indexReader;
            m_constructed = m_indexData != null && m_indexReader != null;
        }

        /// <summary>
        /// Only the setter is overridden. Besides setting the base flag, it copies the value to the
        /// current collector when that collector implements IStoppable. The step checks in
        /// ExecuteQuery and ProcessResults read Finish only between steps, so this is what reaches
        /// a collector that is already in use.
        /// </summary>
        public override bool Finish
        {
            set
            {
                CheckDisposed();
                base.Finish = value;
                CheckDisposed();
                if (m_collector != null)
                {
                    CheckDisposed();
                    IStoppable stoppableCollector
                        = m_collector as IStoppable;
                    if (stoppableCollector != null)
                    {
                        stoppableCollector.Finish = value;
                    }
                }
                GC.KeepAlive(this);
            }
        }

        public Filter Filter
        {
            get
            {
                CheckDisposed();
                return m_filter;
            }
            set
            {
                CheckDisposed();
                m_filter = value;
            }
        }

        public Sort Sort
        {
            get
            {
                CheckDisposed();
                return m_sort;
            }
            set
            {
                CheckDisposed();
                m_sort = value;
            }
        }

        public Query Query
        {
            get
            {
                CheckDisposed();
                return m_query;
            }
            set
            {
                CheckDisposed();
                m_query = value;
            }
        }

        public ICollector Collector
        {
            get
            {
                CheckDisposed();
                return m_collector;
            }
            set
            {
                CheckDisposed();
                m_collector = value;
            }
        }

        /// <summary>
        /// Read-only. ExecuteQuery sets it to null at its start and BuildRewrittenQuery sets it
        /// again, so a caller that reads it during that gap gets null.
        /// </summary>
        public Query RewrittenQuery
        {
            get
            {
                CheckDisposed();
                return m_rewrittenQuery;
            }
        }

        /// <summary>
        /// This is the same reader the constructor locked. ProcessResults passes it to each
        /// Metadata it creates, so those documents depend on it until Dispose returns it to the
        /// Index.
        /// </summary>
        public IndexReader IndexReader
        {
            get
            {
                CheckDisposed();
                return m_indexReader;
            }
        }

        public event EventHandler<ProcessResultsEventArgs> BeginProcessingResults;
        public event EventHandler<ProcessResultsEventArgs> EndProcessingResults;
        public event EventHandler<DocumentEventArgs> ProcessHit;
        public event EventHandler<ExceptionEventArgs> Error;

        public event EventHandler<EventArgs> BeginSearching;
        public event EventHandler<EventArgs> EndSearching;

        /// <summary>
        /// The default accepts every hit. A hit an override rejects is skipped and is not counted,
        /// and the loop goes on to the next hit.
        /// </summary>
        protected virtual bool AllowProcessing(Metadata document)
        {
            return true;
        }

        /// <summary>
        /// The score checked here has already been divided by the best score. With the default
        /// MinimumScore of 0, a normalized score of 0.0 is not low, because 0 &lt; 0 is false.
        /// </summary>
        protected virtual bool LowScore(Metadata document)
        {
            return document.Score < MinimumScore;
        }

        protected virtual void OnBeginProcessingResults(int totalHits)
        {
            CheckDisposed();
            ProcessResultsEventArgs args
                = new ProcessResultsEventArgs(totalHits);
            EventHandler<ProcessResultsEventArgs> handler
                = this.BeginProcessingResults;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected virtual void OnEndProcessingResults(int processedHits)
        {
            CheckDisposed();
            ProcessResultsEventArgs args
                = new ProcessResultsEventArgs(processedHits);
            EventHandler<ProcessResultsEventArgs> handler
                = this.EndProcessingResults;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected virtual void OnProcessHit(Metadata document)
        {
            CheckDisposed();
            DocumentEventArgs args
                = new DocumentEventArgs(document);
            EventHandler<DocumentEventArgs> handler
                = this.ProcessHit;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// The message and stack trace are written to the Windows event log under event id 202. Any
        /// exception thrown while logging is swallowed, so the Error event is still raised.
        /// </summary>
        protected virtual void OnError(Exception exception)
        {
            CheckDisposed();
            try
            {
                string title = "QueryProcessor Error" + exception.Message;
                string info = "\n stack trace : ";
                WinEventLog.WriteEvent(title + info + exception.StackTrace, 202);
            }
            catch (Exception)
            {
            }
            ExceptionEventArgs args = new ExceptionEventArgs(exception);
            EventHandler<ExceptionEventArgs> handler = this.Error;
            if (handler != null)
            {
                handler(this, args);
            }
        }
        
        protected virtual void OnBeginSearching()
        {
            CheckDisposed();
            EventArgs args = EventArgs.Empty;
            EventHandler<EventArgs> handler = this.BeginSearching;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        protected virtual void OnEndSearching()
        {
            CheckDisposed();
            EventArgs args = EventArgs.Empty;
            EventHandler<EventArgs> handler = this.EndSearching;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// An OutOfMemoryException is announced as an information report and raised as a fatal
        /// error, and OnError is not called for it. Every other exception goes to OnError.
        /// EndSearching fires in the finally block, so it follows BeginSearching even when the
        /// search fails.
        /// </summary>
        protected override void Work()
        {
            CheckDisposed();
            OnBeginSearching();
            try
            {
                ExecuteQuery();
            }
            catch (OutOfMemoryException ex)
            {
                /* Log OutOfMemory Issue in Background Indexer*/
                string message = "OutOfMemoryException occured. Background indexer will restart ";
                OnAnnounce(new Report(ReportLevelType.Information, message, PrivacyLevelType.Low,
                                      ex.Message, ex.StackTrace));
                raise_FatalErrorOccured(this, new ExceptionEventArgs(ex));
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
            finally
            {
                OnEndSearching();
            }
        }

        /// <summary>
        /// BuildQuery runs before BuildRewrittenQuery, so an override can set Query in time for the
        /// rewrite to use it. A Finish set between two steps skips all the steps after it. A Finish
        /// set after the search has run drops the hits without processing them.
        /// </summary>
        protected virtual void ExecuteQuery()
        {
            CheckDisposed();

            // The previous search's rewritten query is cleared first. If a later step throws or
            // Finish stops the run, RewrittenQuery then stays null instead of describing an older
            // query.
            if (m_rewrittenQuery != null)
            {
                m_rewrittenQuery = null;
            }

            if (!Finish)
            {
                BuildFilter();
            }
            if (!Finish)
            {
                BuildQuery();
            }
            if (!Finish)
            {
                BuildRewrittenQuery();
            }
            if (!Finish)
            {
                BuildCollector();
            }
            if (!Finish)
            {
                BuildSort();
            }

            TopDocs hits = null;
            if (!Finish)
            {
                // Without a sort, the collector made by BuildCollector is passed to the search.
                // With a sort, the sort is passed in its place and the collector is not part of
                // the call.
                if (m_sort == null)
                {
                    CheckDisposed();
                    ICollector collector = m_collector;
                    CheckDisposed();
                    Query query = m_query;
                    CheckDisposed();
                    Filter filter = m_filter;
                    CheckDisposed();
                    hits = Searcher.ExecuteQuery(IndexData.Searcher,
                                filter, query, collector);
                }
                else
                {
                    CheckDisposed();
                    Sort sort = m_sort;
                    CheckDisposed();
                    Query query = m_query;
                    CheckDisposed();
                    Filter filter = m_filter;
                    CheckDisposed();
                    hits = Searcher.ExecuteQuery(IndexData.Searcher,
                               filter, query, sort);
                }
            }

            // If Finish was already set before the search block ran, hits is still null here, and
            // this check keeps ProcessResults from reading it.
            if (!Finish)
            {
                ProcessResults(hits);
            }
        }

        /// <summary>
        /// BeginProcessingResults receives TotalHits, which counts every match, while the loop
        /// walks only the returned ScoreDocs. The finally block raises EndProcessingResults with
        /// the number of hits actually passed to ProcessHit, even after a break or an exception
        /// thrown by a handler.
        /// </summary>
        protected virtual void ProcessResults(TopDocs hits)
        {
            CheckDisposed();
            int totalHits = hits.TotalHits;
            int processedCount = 0;
            OnBeginProcessingResults(totalHits);
            try
            {
              float maxScore = hits.MaxScore;
              ScoreDoc[] scoreDocs = hits.ScoreDocs;
              for (int i = 0; i < scoreDocs.Length; ++i)
              {
                  ScoreDoc scoreDoc = scoreDocs[i];
                  if (Finish)
                  {
                      break;
                  }
                  Metadata document;
                  CheckDisposed();
                  IndexReader indexReader = m_indexReader;
                  CheckDisposed();
                  document = new Metadata(this.IndexData, indexReader);
                  // The best hit always scores 1.0. For example, with MaxScore 4.0, a hit scored
                  // 1.0 becomes 0.25 and is then compared with MinimumScore.
                  document.Score = scoreDoc.Score / maxScore;
                  if (LowScore(document))
                  {
                      break;
                  }

                  // DocumentId is set only after the LowScore check, so LowScore sees a document
                  // that has its score but no id yet. AllowProcessing sees both.
                  document.DocumentId = scoreDoc.Doc;

                  if (AllowProcessing(document))
                  {
                      OnProcessHit(document);
                      ++processedCount;
                  }
              }
            }
            finally
            {
                OnEndProcessingResults(processedCount);
            }
        }

        /// <summary>
        /// The base hooks for query, filter and sort only check disposal. Subclasses override them
        /// and store their result through the Query, Filter and Sort properties.
        /// </summary>
        protected virtual void BuildQuery()
        {
            CheckDisposed();
        }

        /// <summary>
        /// The rewrite runs against the locked reader and needs Query to be non-null by this point,
        /// whether it was set by the caller or by BuildQuery. The result is what Highlighter and
        /// other readers get from RewrittenQuery.
        /// </summary>
        protected virtual void BuildRewrittenQuery()
        {
            CheckDisposed();
            CheckDisposed();
            IndexReader indexReader = m_indexReader;
            m_rewrittenQuery = m_query.Rewrite(indexReader);
            GC.KeepAlive(this);
        }

        protected virtual void BuildFilter()
        {
            CheckDisposed();
        }

        /// <summary>
        /// This overwrites any collector assigned through the Collector property with a new
        /// stoppable collector made from the reader, so a Finish set after this point can reach it
        /// through the Finish setter.
        /// </summary>
        protected virtual void BuildCollector()
        {
            CheckDisposed();
            CheckDisposed();
            ICollector collector
              = Searcher.CreateStoppableCollector(m_indexReader);
            CheckDisposed();
            m_collector = collector;
            GC.KeepAlive(this);
        }

        protected virtual void BuildSort()
        {
            CheckDisposed();
        }

        protected Index IndexData
        {
            get
            {
                CheckDisposed();
                return m_indexData;
            }
        }

        /// <summary>
        /// The default of 0 makes LowScore false for every non-negative normalized score, so by
        /// default every returned hit is a candidate for processing.
        /// </summary>
        protected virtual float MinimumScore
        {
            get
            {
                CheckDisposed();
                return 0;
            }
        }

        protected override string ThreadName
        {
            get
            {
                CheckDisposed();
                return "QueryProcessorThread";
            }
        }

        /// <summary>
        /// This is called before almost every field access, so any use after Dispose throws
        /// ObjectDisposedException. GC.KeepAlive keeps the instance reachable until the check has
        /// finished.
        /// </summary>
        private void CheckDisposed()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            GC.KeepAlive(this);
        }

        private Index m_indexData;
        private Query m_rewrittenQuery = null;
        private Query m_query;
        private Filter m_filter;
        private IndexReader m_indexReader;
        private ICollector m_collector;
        private Sort m_sort = null;
        private float m_minimumScore = 0;
        private bool m_disposed = false;
        private bool m_constructed = false;

        #region System.IDisposable implementation.

        private void Cleanup()
        {
            ReleaseResources();
        }

        /// <summary>
        /// The reader is returned in a finally block, so it goes back to the Index even when Halt
        /// throws. m_disposed is set last, and a later call after a completed release does nothing.
        /// </summary>
        private void ReleaseResources()
        {
            if (!m_disposed)
            {
                if (m_constructed)
                {
                    try
                    {
                        Halt();
                    }
                    finally
                    {
                        Index.ReleaseReader(m_indexReader);
                    }
                }
                m_disposed = true;
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            /* This class implements the dispose pattern described in :
            "Implementing Finalize and Dispose to Clean Up Unmanaged Resources" - Microsoft Press
            and :
            http://msdn.microsoft.com/en-us/library/system.idisposable.aspx
            '
             */
            if (disposing)
            {
                /* This object will be cleaned up by the Dispose method.
                Therefore, you should call GC.SupressFinalize to
                take this object off the finalization queue 
                and prevent finalization code for this object
                from executing a second time.                    
                */
                Cleanup();
            }
            else
            {
                /* protected destructor called by finalizer*/
                /* This object (representing an unmanaged resource) 
                   has been orphaned.  Cleanup allocated resources.
                */
                ReleaseResources();
            }
        }

        /// <summary>
        /// Dispose(true) releases the resources, and GC.SuppressFinalize then takes the object off
        /// the finalization queue.
        /// </summary>
        public void Dispose()
        {
            /* 
            Cleanup allocate resources, but do not finalize.
            cleanup has been passed disposing = true, Release
            managed and unamanged Resources 
            */
            Dispose(true);
            /* Take this object off the 
            finalization queue to prevent Finalize code for this object
            from executing a second time.                    
            */
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        #endregion

    }
}
