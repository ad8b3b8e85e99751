/*
 * Ranks subjects across search-result documents. Each document's score goes into a bucket keyed by
 * its Subject field, compared without regard to letter case. The buckets are then scored by
 * Suggestions.CalculateSuggestionScores, sorted in descending order and cut to the limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyredor.Search;

namespace Pellenex.ValvaRo.Query.Components
{
    public static class SuggestedSubjects
    {
        public static IEnumerable<Tuple<string, double>> GetBestSubjects(IEnumerable<Metadata> documents, int limit)
        {
            if (documents == null) throw new ArgumentNullException("documents");
            if (limit < 0) throw new ArgumentOutOfRangeException("limit", limit, "limit cannot be less than zero");
            // Zero passes the negative check but fails here, so the smallest accepted limit is 1.
            if (limit < 1) throw new ArgumentOutOfRangeException("limit", limit, "limit must be greater than zero");

            return GetBestSubjects(documents).Take(limit);
        }

        private static IEnumerable<Tuple<string, double>> GetBestSubjects(IEnumerable<Metadata> documents)
        {
            return GetSuggestedSubjects(documents).OrderByDescending(x => x.Item2);
        }

        private static IEnumerable<Tuple<string, double>> GetSuggestedSubjects(IEnumerable<Metadata> documents)
        {
            var suggestionBuckets = new Dictionary<string, List<float>>(StringComparer.OrdinalIgnoreCase);

            foreach (var document in documents)
            {
                // Each document adds exactly one score, so a subject shared by three documents
                // gets a bucket of three values. A null subject makes the dictionary lookup throw
                // ArgumentNullException.
                var subject = (string)document["Subject"];
                List<float> scoreBucket;
                if (!suggestionBuckets.TryGetValue(subject, out scoreBucket))
                {
                    scoreBucket = new List<float>();
                    suggestionBuckets.Add(subject, scoreBucket);
                }

                scoreBucket.Add(document.Score);
            }

            return Suggestions.CalculateSuggestionScores(suggestionBuckets);
        }
    }
}
