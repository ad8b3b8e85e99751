/*
 * Acknowledgement for a location command that carries only the handle.
 */
namespace ValvaRo.ElectronSearch.Core.Models
{
  class LocationsCommandsExecuteResponse : HandleResponse
  {
    public LocationsCommandsExecuteResponse(string handle) : base(1, "LocationsCommandsExecuteResponse", handle)
    {
    }
  }
}
