/*
 * Base for responses that echo a Handle; subclasses pass their format and type name through to
 * Response.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  abstract class HandleResponse : Response
  {
    [JsonProperty(Required = Required.Always)]
    public string Handle { get; }

    protected HandleResponse(int format, string type, string handle) : base(format, type)
    {
      this.Handle = handle;
    }
  }
}
