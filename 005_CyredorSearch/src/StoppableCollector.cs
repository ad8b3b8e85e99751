using System;
using System.Collections.Generic;
using Lucene.Net.Index;
using Lucene.Net.Search;
using System.Runtime.InteropServices;

namespace Cyredor.Search {
   /// <summary>
   /// Provides a collector for hits optimised for early collection.<para/>
   /// Scorer has to be set to this implementation while executing queries.
   /// </summary>
   /// <remarks>
   /// This class is used to retain indexed hits, by copying the fundamental
   /// data and returning them to the caller, before releasing searcher
   /// interfaces.
   /// </remarks>
   public class StoppableCollector : ICollector, IStoppable {
      /// <summary>
      /// Shared empty result with a NaN max score, returned when there is nothing to hand out.
      /// </summary>
      private static readonly TopDocs EMPTY_TOPDOCS = new TopDocs(0, new ScoreDoc[0], Single.NaN);

      #region Fields

      private List<ScoreDoc> m_results;
      private bool m_finish;
      private float m_maxScore;
      private Scorer m_scorer;
      private int m_docBase;

      #endregion Fields

      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="StoppableCollector"/> class.
      /// </summary>
      /// <param name="requiredHits">The initial capacity reserved for the collected hits.</param>
      public StoppableCollector(int requiredHits) {
         m_results = new List<ScoreDoc>(requiredHits);
      }

      #endregion Constructors

      #region Methods

      /// <summary>
      /// Returns the hits collected so far and releases them from the collector.
      /// </summary>
      /// <returns>
      /// The collected hits, or an empty set if the collector was stopped or
      /// no hit was collected.
      /// </returns>
      public TopDocs TopDocs() {
         int count = m_results.Count;

         // A stopped collector returns no hits even if some were gathered, so partial results are
         // never reported.
         if (!Finish && count != 0) {
            ScoreDoc[] results = m_results.ToArray();
            // Hits are handed over once; a second call returns the empty set until new hits
            // arrive, while the max score is kept.
            m_results.Clear();

            GC.KeepAlive(this);
            return new TopDocs(count, results, m_maxScore);
         }
         else {
            return EMPTY_TOPDOCS;
         }
      }

      public virtual void Collect(int doc) {
         if (Finish) {
            // Throwing is the only way to cut a running search short, since Collect has no return
            // value.
            throw new StoppedCollectorException();
         }
         float score = m_scorer.GetScore();
         if (score > m_maxScore) {
            m_maxScore = score;
         }

         // Document numbers are per segment; adding the base makes them index-wide.
         m_results.Add(new ScoreDoc(m_docBase + doc, score));
         GC.KeepAlive(this);
      }

      public virtual bool AcceptsDocsOutOfOrder {
         [return: MarshalAs(UnmanagedType.U1)]
         get {
            // Out-of-order delivery is fine because hits are only gathered, not ranked, here.
            return true;
         }
      }

      public virtual void SetNextReader(AtomicReaderContext context) {
         m_docBase = context.DocBase;
      }

      public virtual void SetScorer(Scorer scorer) {
         m_scorer = scorer;
      }

      /// <summary>
      /// Stops the collection of further hits.
      /// </summary>
      public virtual void Stop() {
         this.Finish = true;
      }

      #endregion Methods

      #region Properties
      /// <summary>
      /// Gets or sets whether the collection has been stopped.
      /// </summary>
      public virtual bool Finish {
         [return: MarshalAs(UnmanagedType.U1)]
         get {
            return m_finish;
         }
         [param: MarshalAs(UnmanagedType.U1)]
         set {
            m_finish = value;
         }
      }
      #endregion Properties
   }
}
