using System.Collections.Generic;
using System.Linq;
using Cyredor.Search;
using Pellenex.ValvaRo.Locations;
using Pellenex.ValvaRo.Query.Components;

namespace ValvaRo.Suggestions
{
  /// <summary>
  /// Suggests filing locations from the indexed items whose text is most like a mail body.
  /// </summary>
  public class ContentSimilarityHelper
  {
    /// <summary>
    /// Number of most similar items read from the index.
    /// </summary>
    private const int SampleSize = 100;

    private readonly Cyredor.Search.Index index;
    private readonly int limit;
    private readonly FilingLocationManager<FilingLocation> locationManager;

    public ContentSimilarityHelper(Cyredor.Search.Index index, int limit, FilingLocationManager<FilingLocation> locationManager)
    {
      this.index = index;
      this.limit = limit;
      this.locationManager = locationManager;
    }

    /// <summary>
    /// Returns at most limit location guids, best first. Similar items outside every filing
    /// location are left out.
    /// </summary>
    public List<string> GetBestContentBasedSuggestedLocations(string body)
    {
      SuggestedLocations<FilingLocation> suggestedLocations = new SuggestedLocations<FilingLocation>(locationManager);
      suggestedLocations.StartLoading();

      lock(MailItemLocationRetriever.QueryRunnerWarmUp)
      using(QuerySimilarityRunner runner = new QuerySimilarityRunner(index, body, SampleSize))
      {
        SynchronousQueryProcessor processor = new SynchronousQueryProcessor(runner);
        processor.Execute();

        foreach(Metadata document in processor.Results)
        {
          suggestedLocations.LoadDocument(document);
        }
      }

      suggestedLocations.FinishLoading();
      return suggestedLocations.GetBestFilingLocations(limit).Select(x => x.Item1.Guid).ToList();
    }
  }
}
