/*
 * Response returning HTML for a handle as format 1, type DocumentsPreviewResponse; Html must be
 * non-null when serialized.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class DocumentsPreviewResponse : HandleResponse
  {
    [JsonProperty(Required = Required.Always)]
    public string Html { get; set; }

    public DocumentsPreviewResponse(string handle, string html) : base(1, "DocumentsPreviewResponse", handle)
    {
      this.Html = html;
    }
  }
}
