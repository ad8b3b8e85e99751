/*
 * Request to store ValueJson under Key; both are required, and the value travels as JSON text.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class PreferencesWriteRequest : Request
  {
    [JsonProperty(Required = Required.Always)]
    public string Key { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string ValueJson { get; set; }
  }
}
