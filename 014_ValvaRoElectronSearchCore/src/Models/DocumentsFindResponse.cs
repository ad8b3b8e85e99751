/*
 * Response carrying a handle and a list of integer indices, always tagged with format 1 and type
 * DocumentsFindResponse.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class DocumentsFindResponse : HandleResponse
  {
    [JsonProperty(Required = Required.Always)]
    public List<int> Indices { get; set; }

    public DocumentsFindResponse(string handle, List<int> indices) : base(1, "DocumentsFindResponse", handle)
    {
      Indices = indices;
    }
  }
}
