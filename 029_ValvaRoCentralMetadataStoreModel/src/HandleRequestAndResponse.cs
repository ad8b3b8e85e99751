/*
 * Adds a Handle that is required in JSON to both requests and responses. A response takes it from
 * its constructor, along with the format and type it passes on to Response.
 */
using Newtonsoft.Json;

namespace ValvaRo.CentralMetadataStore.Models
{
  public abstract class HandleRequest : Request
  {
    [JsonProperty(Required = Required.Always)]
    public string Handle { get; set; }
  }

  public abstract class HandleResponse : Response
  {
    protected HandleResponse(int format, string type, string handle) 
      : base(format, type)
    {
      Handle = handle;
    }

    [JsonProperty(Required = Required.Always)]
    public string Handle { get; set; }
  }
}
