/*
 * Response returning DisplayDocument results with a StartIndex under a handle; the constructor
 * stores the given list reference rather than a copy.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using MmSearch;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class DocumentsResultsResponse : HandleResponse
  {
    [JsonProperty(Required = Required.Always)]
    public int StartIndex { get; }
    [JsonProperty(Required = Required.Always)]
    public List<DisplayDocument> Results { get; }

    public DocumentsResultsResponse(string handle, int startIndex, List<DisplayDocument> results) : base(1, "DocumentsResultsResponse", handle)
    {
      this.StartIndex = startIndex;
      this.Results    = results;
    }
  }
}
