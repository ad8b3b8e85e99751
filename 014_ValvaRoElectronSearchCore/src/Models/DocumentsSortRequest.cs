/*
 * Request to sort the documents under a handle by a required Sort.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class DocumentsSortRequest : HandleRequest
  {
    [JsonProperty(Required = Required.Always)]
    public Sort Sort { get; set; }
  }
}
