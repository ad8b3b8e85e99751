using System;
using System.Collections.Generic;
using System.Linq;

namespace ValvaRo.Search.Utilities {

  /// <summary>
  /// Provides overloads to <see cref="Cyredor.Search.IndexTerms" />.
  /// </summary>
  public sealed class IndexTerms : Cyredor.Search.IndexTerms {

    #region Constructors

    /// <summary>
    /// Initializes an instance of <see cref="Utilities.IndexTerms" />.
    /// </summary>
    /// <param name="indexData">An instance of <see cref="Cyredor.Search.Index" />.</param>
    public IndexTerms(Cyredor.Search.Index indexData)
      : base(indexData) {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Provides terms to aid auto completion in a text box.
    /// </summary>
    /// <param name="fieldName">The field name.</param>
    /// <param name="fieldContents">The field contents.</param>
    public IEnumerable<string> BuildAutoCompletionList(string fieldName, string fieldContents) {

      /* As the user types text into a text box, we offer completion suggestions from
       * the terms contained in the index, finding the most popular terms of the given
       * field beginning with what the user has typed.
       *
       * The awkward part is that comma delimiters must be considered, and so the string
       * the user has typed is examined in this manner:
       * e.g. "con,not,so,fral"
       * Where we wish to offer appropriate terms given the user has typed "fral".
       * We find the position of the last delimiter ',' and take everything that the user
       * has typed after that point. The string taken "fral" is the contained in the
       * dictionary search list. We then append the string "con,not,so," to the beginning
       * of our matching terms resulting in e.g.
       * "con,not,so,front"
       * "con,not,so,fraud"
       * etc
       */

      if (string.IsNullOrEmpty(fieldName))
        throw new ArgumentNullException("fieldName");
      // Empty contents are allowed and produce an empty list. Only null is rejected.
      if (fieldContents == null)
        throw new ArgumentNullException("fieldContents");

      var sortedTerms = new List<string>();
      int fLength = fieldContents.Length;
      if (fLength > 0) {
        // Check we aren't at the end of a delimited section waiting to type new text
        char[] delims = Cyredor.Search.QueryBuilder.CriteriaDelimiters;
        int lastDelimPos = fieldContents.LastIndexOfAny(delims);
        // Suggestions are only offered when the last character is not a delimiter. For "con,not,"
        // nothing is suggested until the user types more.
        if (lastDelimPos < (fLength - 1)) {
          // Okay, so cut off discarded text to find what the user has typed
          string[] split = Cyredor.Search.QueryBuilder.SplitCriteria(fieldContents);
          // Only the last criterion is matched against the index, e.g. "fral" from
          // "con,not,so,fral".
          string typed = split.Last();
          // Ask for terms beginning with what the user has typed
          var fileData = MostCommonTerms(fieldName, typed);
          if (fileData.Count > 0) {
            string prefix = string.Empty;
            if (lastDelimPos != -1) {
              // If there are delimiters involved, we need to append what has gone before,
              // so the final match is accurate
              prefix = fieldContents.Substring(0, lastDelimPos + 1);
            }
            // The list is capped at 20 suggestions. MostCommonTerms appears to be
            // popularity-ordered, so these are the first twenty returned.
            int max = fileData.Count > 20 ? 20 : fileData.Count;
            for (int r = 0; r < max; r++) {
              sortedTerms.Add(prefix + fileData[r]);
            }
          }
        }
      }

      // An empty read-only list is returned whenever there is nothing to suggest, never null.
      return sortedTerms.AsReadOnly();
    }

    #endregion
  }
}
