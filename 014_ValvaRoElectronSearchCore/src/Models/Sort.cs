/*
 * Sort column and order; the two constructors build one either empty or from values given in code.
 */
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class Sort
  {
    [JsonProperty(Required = Required.Always)]
    public string Column { get; set; }

    [JsonProperty(Required = Required.Always)]
    public SortOrder Order { get; set; }


    /// <summary>
    /// An empty constructor lets JSON reading create the object and then fill its properties.
    /// </summary>
    public Sort()
    {

    }

    public Sort(string column, SortOrder order)
    {
      this.Column = column;
      this.Order  = order;
    }
  }
}
