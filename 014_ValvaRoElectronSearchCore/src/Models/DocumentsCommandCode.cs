/*
 * Names the commands that can act on documents; the values are numbered from 0 in declared order,
 * so Open is 0.
 */
namespace ValvaRo.ElectronSearch.Core.Models
{
  public enum DocumentsCommandCode
  {
    Open,
    OpenFromCache,
    Print,
    SelectAll,
    AddEditComment,
    Copy,
    CopyToLocation,
    MoveToLocation,
    Delete,
    ExploreLocation,
    SendValvaRoLink,
    ExportResults,
    AddEditCategories,
    ExportResultsToZip
  }
}
