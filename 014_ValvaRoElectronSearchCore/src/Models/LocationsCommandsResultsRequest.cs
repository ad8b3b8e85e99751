/*
 * Request naming a handle and the location indices whose commands are wanted.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class LocationsCommandsResultsRequest : HandleRequest
  {
    [JsonProperty(Required = Required.Always)]
    public int[] LocationIndices { get; set; }
  }
}
