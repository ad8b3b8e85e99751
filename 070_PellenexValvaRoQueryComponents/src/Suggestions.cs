/*
 * Turns each bucket of scores into one value per key. It takes the bucket's mean and variance and
 * passes them, together with the constant 0.90f, to
 * QuerySimilarityRunner.CalculateNormalDistribution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyredor.Search;

namespace Pellenex.ValvaRo.Query.Components
{
    public static class Suggestions
    {
        public static IEnumerable<Tuple<T, double>> CalculateSuggestionScores<T>(IDictionary<T, List<float>> input)
        {
            if (input == null) throw new ArgumentNullException("input");

            // The query is deferred, so each bucket is read only when the result is enumerated,
            // and changes made to the dictionary before then are included.
            return from suggestionScores in input
                   let bucket = suggestionScores.Value
                   let varianceTuple = QuerySimilarityRunner.CalculateVariance(bucket)
                   let mean = varianceTuple.Item1
                   let variance = varianceTuple.Item2
                   let score = QuerySimilarityRunner.CalculateNormalDistribution(mean, variance, 0.90f)
                   let suggestion = suggestionScores.Key
                   let possibleSuggestion = new Tuple<T, double>(suggestion, score)
                   select possibleSuggestion;
        }
    }
}
