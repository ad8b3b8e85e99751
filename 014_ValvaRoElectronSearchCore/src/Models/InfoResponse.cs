/*
 * Response returning a UserName string, which must be non-null when serialized, as format 1, type
 * InfoResponse.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class InfoResponse : Response
  {
    [JsonProperty(Required = Required.Always)]
    public string UserName { get; set; }

    public InfoResponse(string userName) : base(1, "InfoResponse")
    {
      this.UserName = userName;
    }
  }
}
