using System;

namespace Cyredor.Search {
   /// <summary>
   /// Carries the hit count of a finished search to event handlers.
   /// </summary>
   public class ProcessResultsEventArgs : EventArgs {
      #region Fields

      private int m_totalHits;

      #endregion Fields

      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="ProcessResultsEventArgs"/> class.
      /// </summary>
      /// <param name="totalHits">The total hits.</param>
      public ProcessResultsEventArgs(int totalHits) {
         m_totalHits = totalHits;
      }

      #endregion Constructors

      #region Properties

      /// <summary>
      /// Gets the total hits.
      /// </summary>
      /// <value>
      /// The total hits.
      /// </value>
      public int TotalHits {
         get {
            return m_totalHits;
         }
      }

      #endregion Properties
   }
}
