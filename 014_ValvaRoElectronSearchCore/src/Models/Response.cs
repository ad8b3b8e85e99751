/*
 * Base for responses: Format and Type are get-only, set once by the constructor, and required when
 * serialized.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  abstract class Response
  {
    [JsonProperty(Required = Required.Always)]
    public int Format { get; }

    [JsonProperty(Required = Required.Always)]
    public string Type { get; }

    protected Response(int format, string type)
    {
      this.Format = format;
      this.Type   = type;
    }
  }
}
