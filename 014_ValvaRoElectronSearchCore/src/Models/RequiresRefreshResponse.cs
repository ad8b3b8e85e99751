/*
 * Response returning a Refresh flag, set once by the constructor, as format 1.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class RequiresRefreshResponse : Response
  {
    [JsonProperty(Required = Required.Always)]
    public bool Refresh { get; }

    public RequiresRefreshResponse(bool refresh) : base(1, "RequiresRefreshResponse")
    {
      this.Refresh = refresh;
    }
  }
}
