/*
 * Acknowledgement for a location sort that carries only the handle.
 */
namespace ValvaRo.ElectronSearch.Core.Models
{
  class LocationsSortResponse : HandleResponse
  {
    public LocationsSortResponse(string handle) : base(1, "LocationsSortResponse", handle)
    {
    }
  }
}
