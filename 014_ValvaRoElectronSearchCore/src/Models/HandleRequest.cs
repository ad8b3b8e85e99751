/*
 * Base for requests that must carry a Handle string in addition to the common request fields.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  abstract class HandleRequest : Request
  {
    [JsonProperty(Required = Required.Always)]
    public string Handle { get; set; }
  }
}
