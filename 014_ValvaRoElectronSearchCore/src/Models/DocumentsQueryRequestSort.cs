/*
 * Column name and order for sorting a document query; the JSON must carry both.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class DocumentsQueryRequestSort
  {
    [JsonProperty(Required = Required.Always)]
    public string Column { get; set; }

    [JsonProperty(Required = Required.Always)]
    public SortOrder Order { get; set; }
  }
}
