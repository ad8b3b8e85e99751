/*
 * Request naming a handle and a required MaxCount for top results.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class DocumentsTopResultsRequest: HandleRequest
  {
    [JsonProperty(Required = Required.Always)]
    public int MaxCount { get; set; }
  }
}
