/*
 * Ranks e-mail recipients across a set of search-result documents. Each document's
 * ToEmailAddresses field is split on spaces, and the document's score is added to a bucket for
 * every address. The buckets are scored by Suggestions.CalculateSuggestionScores, sorted in
 * descending order and cut to the limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyredor.Search;

namespace Pellenex.ValvaRo.Query.Components
{
    public static class SuggestedRecipients
    {
        public static IEnumerable<Tuple<string, double>> GetBestRecipients(IEnumerable<Metadata> documents, int limit)
        {
            if (documents == null) throw new ArgumentNullException("documents");
            if (limit < 0) throw new ArgumentOutOfRangeException("limit", limit, "limit cannot be less than zero");
            if (limit < 1) throw new ArgumentOutOfRangeException("limit", limit, "limit must be greater than zero");

            // The sequence is deferred, so the documents are read only when the caller enumerates
            // the result.
            return GetBestRecipients(documents).Take(limit);
        }

        private static IEnumerable<Tuple<string, double>> GetBestRecipients(IEnumerable<Metadata> documents)
        {
            return GetSuggestedRecipients(documents).OrderByDescending(x => x.Item2);
        }

        private static IEnumerable<Tuple<string, double>> GetSuggestedRecipients(IEnumerable<Metadata> documents)
        {
            // Keys ignore letter case, so addresses that differ only in case share one bucket.
            var suggestionBuckets = new Dictionary<string, List<float>>(StringComparer.OrdinalIgnoreCase);

            foreach (var document in documents)
            {
                // Empty pieces from repeated spaces are dropped. An address listed twice in one
                // document adds that document's score twice. A null field value makes Split throw.
                foreach (var recipient in ((string)document["ToEmailAddresses"]).Split(" ".ToArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    List<float> scoreBucket;
                    if (!suggestionBuckets.TryGetValue(recipient, out scoreBucket))
                    {
                        scoreBucket = new List<float>();
                        suggestionBuckets.Add(recipient, scoreBucket);
                    }

                    scoreBucket.Add(document.Score);
                }
            }

            return Suggestions.CalculateSuggestionScores(suggestionBuckets);
        }
    }
}
