/*
 * Request with no fields of its own beyond Format, Type and ApiKey.
 */
namespace ValvaRo.ElectronSearch.Core.Models
{
  class LocationsQueryRequest: Request
  {
  }
}
