/*
 * Request for location results under a handle, giving StartIndex and MaxCount, both required.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class LocationsResultsRequest : HandleRequest
  {
    [JsonProperty(Required = Required.Always)]
    public int StartIndex { get; set; }

    [JsonProperty(Required = Required.Always)]
    public int MaxCount { get; set; }
  }
}
