using System.Collections.Generic;
using System.Linq;
using Cyredor.Search;
using ValvaRo.Search;
using ValvaRo.Search.Utilities;
using ValvaRo.Suggestions.Enums;

namespace ValvaRo.Suggestions
{
  /// <summary>
  /// Finds the folders that already hold indexed items of one conversation.
  /// </summary>
  public class ConversationIdQueryHelper
  {
    private static readonly List<string> Fields = new List<string> { "Protocol", "Location" };

    private readonly Cyredor.Search.Index index;
    private readonly string conversationId;

    public ConversationIdQueryHelper(Cyredor.Search.Index index, string conversationId)
    {
      this.index = index;
      this.conversationId = conversationId;
    }

    /// <summary>
    /// Returns each folder once, without leading or trailing '\', in the form the caller compares
    /// with the filing location paths. Both filing types look at the same folders; the caller's
    /// weights and threshold make the difference.
    /// </summary>
    public List<string> GetFolderNames(FilingType filingType)
    {
      List<string> folderNames = new List<string>();
      QueryEventArgs searchFields = new QueryEventArgs { ConversationID = conversationId };

      // All index locations are searched: no location filter and no date range.
      lock(MailItemLocationRetriever.QueryRunnerWarmUp)
      using(Cyredor.Search.QueryRunner runner = new Cyredor.Search.QueryRunner(index, new ValvaRo.Search.Utilities.QueryBuilder(new Location[0], searchFields, "minimum", "maximum")))
      {
        SynchronousQueryProcessor processor = new SynchronousQueryProcessor(runner);
        processor.Execute();

        foreach(Metadata document in processor.Results)
        {
          document.LoadDocument(Fields);
          folderNames.Add(document.FolderName.Trim(new[] { '\\' }));
          document.UnloadDocument();
        }
      }

      return folderNames.Distinct().ToList();
    }
  }
}
