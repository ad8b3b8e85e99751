/*
 * Request to read the preference stored under a required Key.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class PreferencesReadRequest : Request
  {
    [JsonProperty(Required = Required.Always)]
    public string Key { get; set; }
  }
}
