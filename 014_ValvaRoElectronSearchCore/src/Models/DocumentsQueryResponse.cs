/*
 * Response returning an integer Count for a handle; Count is get-only and set once by the
 * constructor.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class DocumentsQueryResponse : HandleResponse
  {
    [JsonProperty(Required = Required.Always)]
    public int Count { get; }

    public DocumentsQueryResponse(string handle, int count) : base(1, "DocumentsQueryResponse", handle)
    {
      this.Count = count;
    }
  }
}
