/*
 * Request for document results under a handle, giving StartIndex and MaxCount, both required in
 * the JSON.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class DocumentsResultsRequest : HandleRequest
  {
    [JsonProperty(Required = Required.Always)]
    public int StartIndex { get; set; }

    [JsonProperty(Required = Required.Always)]
    public int MaxCount { get; set; }
  }
}
