/*
 * Response returning a handle and an integer Count; unlike DocumentsQueryResponse, Count has a
 * public setter.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class LocationsQueryResponse : HandleResponse
  {
    [JsonProperty(Required = Required.Always)]
    public int Count { get; set; }

    public LocationsQueryResponse(string handle, int count) : base(1, "LocationsQueryResponse", handle)
    {
      this.Count = count;
    }
  }
}
