/*
 * Response returning the registry value as a string, which must be non-null when serialized.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class RegistryReadResponse : Response
  {
    [JsonProperty(Required = Required.Always)]
    public string Value { get; set; }

    public RegistryReadResponse(string value) : base(1, "RegistryReadResponse")
    {
      this.Value = value;
    }
  }
}
