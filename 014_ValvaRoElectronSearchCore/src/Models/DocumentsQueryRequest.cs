/*
 * Request describing a document query: query fields, location ids, an optional sort and a flag for
 * user-chosen locations.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class DocumentsQueryRequest : Request
  {
    [JsonProperty(Required = Required.DisallowNull)]
    public DocumentsQueryRequestFields Fields { get; set; }

    [JsonProperty(Required = Required.DisallowNull)]
    public List<string> LocationIds { get; set; }

    [JsonProperty(Required = Required.Default)]
    public DocumentsQueryRequestSort Sort { get; set; }

    /// <summary>
    /// When the JSON omits this flag, Populate sets it to false.
    /// </summary>
    [DefaultValue(false)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.Default)]
    public bool LocationIdsAreUserSelected { get; set; }


    /// <summary>
    /// Starting with non-null Fields and LocationIds gives defaults when the JSON omits them, while
    /// DisallowNull rejects an explicit null.
    /// </summary>
    public DocumentsQueryRequest()
    {
      this.Fields = new DocumentsQueryRequestFields();
      this.LocationIds = new List<string>();
    }
  }
}
