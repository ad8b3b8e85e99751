/*
 * Response reporting a Licensed flag, set once by the constructor, as format 1, type
 * LicensedResponse.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class LicensedResponse : Response
  {
    [JsonProperty(Required = Required.Always)]
    public bool Licensed { get; }

    public LicensedResponse(bool licensed) : base(1, "LicensedResponse")
    {
      this.Licensed = licensed;
    }
  }
}
