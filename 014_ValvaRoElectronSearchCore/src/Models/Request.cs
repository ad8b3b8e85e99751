/*
 * Base for requests: the JSON must carry Format, Type and ApiKey, or deserialization fails.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  abstract class Request
  {
    [JsonProperty(Required = Required.Always)]
    public int Format { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string Type { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string ApiKey { get; set; }
  }
}
