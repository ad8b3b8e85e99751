/*
 * Query fields whose start and end date strings fall back to "minimum" and "maximum" when they are
 * missing or empty.
 */
using System.ComponentModel;
using MmSearch;
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class DocumentsQueryRequestFields : QueryEventArgs
  {
    private string _startDate;
    private string _endDate;
    

    [DefaultValue("minimum")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
    public string StartDate
    {
      get
      {
        // An empty string reads back as "minimum", but a null is returned unchanged.
        if (_startDate == string.Empty)
        {
          return "minimum";
        }

        return _startDate;
      }
      set { _startDate = value; }
    }

    [DefaultValue("maximum")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate, Required = Required.DisallowNull)]
    public string EndDate
    {
      get
      {
        if (_endDate == string.Empty)
        {
          return "maximum";
        }

        return _endDate;
      }
      set { _endDate = value; }
    }


    /// <summary>
    /// These defaults cover objects built in code; Populate covers JSON that leaves the dates out.
    /// </summary>
    public DocumentsQueryRequestFields()
    {
      this.StartDate = "minimum";
      this.EndDate   = "maximum";
    }
  }
}
