/*
 * Collects search-result scores for each filing location and ranks the locations. A caller clears
 * the buckets with StartLoading, passes each result to LoadDocument, then calls
 * GetBestFilingLocations; FinishLoading does nothing. LoadDocument maps the document's protocol
 * and folder name to a location through the manager and adds the document's score to that
 * location's bucket. Ranking scores the buckets with Suggestions.CalculateSuggestionScores and
 * sorts them in descending order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyredor.Search;
using Pellenex.ValvaRo.Locations;

namespace Pellenex.ValvaRo.Query.Components
{
    public sealed class SuggestedLocations<T>
        where T : FilingLocation
    {
        /// <summary>
        /// Field names requested before each read. Because the list is static in a generic class,
        /// each closed type T gets its own list, and the static constructor fills it once.
        /// </summary>
        private static readonly List<string> Fields = new List<string>();

        static SuggestedLocations()
        {
            SuggestedLocations<T>.Fields.Add("Protocol");
            SuggestedLocations<T>.Fields.Add("Location");
        }

        private readonly FilingLocationManager<T> locations;

        public SuggestedLocations(FilingLocationManager<T> locations)
        {
            this.locations = locations;
        }

        /// <summary>
        /// Holds one list of scores per location. For example, three matching documents scoring
        /// 0.8, 0.6 and 0.5 give that location the bucket [0.8, 0.6, 0.5].
        /// </summary>
        private readonly Dictionary<T, List<float>> suggestionBuckets = new Dictionary<T, List<float>>();

        //when beginning to load
        public void StartLoading()
        {
            this.suggestionBuckets.Clear();
        }

        //when done loading
        public void FinishLoading()
        {
        }

        public void LoadDocument(Metadata document)
        {
            try
            {
                document.LoadDocument(SuggestedLocations<T>.Fields);

                T location;
                // Documents whose protocol and folder match no known location are skipped.
                if (this.locations.TryGetFilingLocation(document.Protocol, document.FolderName, out location))
                {
                    List<float> scoreBucket;
                    if (!this.suggestionBuckets.TryGetValue(location, out scoreBucket))
                    {
                        scoreBucket = new List<float>();
                        this.suggestionBuckets.Add(location, scoreBucket);
                    }

                    scoreBucket.Add(document.Score);
                }
            }
            finally
            {
                // Runs even when loading or the lookup throws, so the document is not left loaded.
                document.UnloadDocument();
            }
        }

        public IEnumerable<Tuple<T, double>> GetBestFilingLocations(int limit)
        {
            // A negative limit gets this message. Zero passes this check and is rejected by the
            // next one.
            if (limit < 0) throw new ArgumentOutOfRangeException("limit", limit, "limit cannot be less than zero");
            if (limit < 1) throw new ArgumentOutOfRangeException("limit", limit, "limit must be greater than zero");
            // The ranking is deferred. The buckets are read only when the caller enumerates the
            // result, so a StartLoading call made before then empties it.
            return this.GetBestFilingLocations().Take(limit);
        }

        private IEnumerable<Tuple<T, double>> GetBestFilingLocations()
        {
            return this.GetSuggestedFilingLocations().OrderByDescending(x => x.Item2);
        }

        private IEnumerable<Tuple<T, double>> GetSuggestedFilingLocations()
        {
            return Suggestions.CalculateSuggestionScores(this.suggestionBuckets);
        }
    }
}
