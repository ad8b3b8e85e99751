/*
 * Request to sort the locations under a handle by a required Sort.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class LocationsSortRequest : HandleRequest
  {
    [JsonProperty(Required = Required.Always)]
    public Sort Sort { get; set; }
  }
}
