/*
 * Request naming a registry key and value name to read; the JSON must carry both.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class RegistryReadRequest : Request
  {
    [JsonProperty(Required = Required.Always)]
    public string KeyName { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string ValueName { get; set; }
  }
}
