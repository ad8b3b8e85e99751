/*
 * Help topics a caller can ask for, numbered from 0 in declared order.
 */
namespace ValvaRo.ElectronSearch.Core.Models
{
  public enum HelpTopic
  {
    QuickGuide,
    OnlineTutorials,
    Documentation,
    SearchDocumentation,
    HomePage,
    Contact,
    AdvancedSearching
  }
}
