/*
 * Sort directions numbered from 1, which StringEnumConverter writes to JSON by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ValvaRo.ElectronSearch.Core
{
  [JsonConverter(typeof(StringEnumConverter))]
  public enum SortOrder
  {
    Ascending   = 1,
    Descending  = 2
  }
}
