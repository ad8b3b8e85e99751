/*
 * Request naming a handle and the integer Index of one document to preview.
 */
using System;
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class DocumentsPreviewRequest : HandleRequest
  {
    [JsonProperty(Required = Required.Always)]
    public int Index { get; set; }
  }
}
