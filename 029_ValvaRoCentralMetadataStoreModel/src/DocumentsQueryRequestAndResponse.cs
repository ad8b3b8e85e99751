/*
 * Defines the query exchange in two round trips. A query request carries filter fields, location
 * lists and an optional sort, and its response returns a handle and a count. A results request
 * then quotes that handle with a start index and a maximum count, and gets a page of display
 * documents back. The handle, held in the shared HandleRequest and HandleResponse bases, is the
 * only link between the two trips. Required settings on JsonProperty make Newtonsoft.Json reject a
 * body that lacks a marked key.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace ValvaRo.CentralMetadataStore.Models
{
  // Query one or more documents to the central meta data store for searching

  public class DocumentsQueryRequest : Request
  {
    /// <summary>
    /// Starts with empty lists and a default fields object, so code that builds a request can add
    /// to them without null checks.
    /// </summary>
    public DocumentsQueryRequest() : base()
    {
      Fields = new DocumentsQueryRequestFields();
      LocationIds = new List<string>();
      LocationFolderNames = new List<string>();
    }

    /// <summary>
    /// AllowNull means the key must be present in the JSON, though its value may be null.
    /// </summary>
    [JsonProperty(Required = Required.AllowNull)]
    public DocumentsQueryRequestFields Fields { get; set; }

    [JsonProperty(Required = Required.AllowNull)]
    public List<string> LocationIds { get; set; }
    public List<string> LocationFolderNames { get; set; }

    /// <summary>
    /// Sort may be left out; when it is given, both Column and Order must be present and non-null.
    /// </summary>
    [JsonProperty(Required = Required.Default)]
    public DocumentsQueryRequestSort Sort { get; set; }
  }

  public class DocumentsQueryRequestSort
  {
    [JsonProperty(Required = Required.Always)]
    public string Column { get; set; }

    [JsonProperty(Required = Required.Always)]
    public SortOrder Order { get; set; }
  }

  public class DocumentsQueryRequestFields : QueryEventArgs
  {
    public DocumentsQueryRequestFields()
      : base()
    {
      StartDate = "minimum";
      EndDate = "maximum";
      StartLastWriteTime = "minimum";
      EndLastWriteTime = "maximum";
    }

    private string _startDate;

    [DefaultValue("minimum")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public string StartDate
    {
      // Only an empty string maps to "minimum": setting "" reads back "minimum", while setting
      // null reads back null; the three getters below follow the same rule.
      get { return _startDate == string.Empty ? "minimum" : _startDate; }
      set { _startDate = value; }
    }

    private string _endDate;

    [DefaultValue("maximum")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public string EndDate
    {
      get { return _endDate == string.Empty ? "maximum" : _endDate; }
      set { _endDate = value; }
    }

    private string _startLastWriteTime;

    [DefaultValue("minimum")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public string StartLastWriteTime
    {
      get { return _startLastWriteTime == string.Empty ? "minimum" : _startLastWriteTime; }
      set { _startLastWriteTime = value; }
    }

    private string _endLastWriteTime;

    [DefaultValue("maximum")]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate,
                  Required = Required.AllowNull)]
    public string EndLastWriteTime
    {
      get { return _endLastWriteTime == string.Empty ? "maximum" : _endLastWriteTime; }
      set { _endLastWriteTime = value; }
    }
  }

  public class DocumentsQueryResponse : HandleResponse
  {
    public DocumentsQueryResponse(string handle, int count)
      : base(1, 
             "DocumentsQueryResponse", handle)
    {
      Count = count;
    }

    /// <summary>
    /// Leaves Handle as an empty string and Count at 0.
    /// </summary>
    public DocumentsQueryResponse() 
      : base(1,
             "DocumentsQueryResponse", string.Empty)
    {
    }

    [JsonProperty(Required = Required.Always)]
    public int Count { get; set; }
  }

  // get the documents associated with a prior query

  public class DocumentsResultsRequest : HandleRequest
  {
    [JsonProperty(Required = Required.Always)]
    public int StartIndex { get; set; }

    [JsonProperty(Required = Required.Always)]
    public int MaxCount { get; set; }
  }

  // Replaces DocumentsResultsResponse

  public class DocumentsResultsResponseEx : HandleResponse
  {
    public DocumentsResultsResponseEx(
      string handle, 
      int startIndex,
      List<DisplayDocument> results)
      : base(1, 
             "DocumentsResultsResponse", handle)
    {
      StartIndex = startIndex;
      Results = results;
    }

    /// <summary>
    /// Type is written as "DocumentsResultsResponse", not as this class's own name.
    /// </summary>
    public DocumentsResultsResponseEx()
      : base(1, 
             "DocumentsResultsResponse", string.Empty)
    {
    }

    [JsonProperty(Required = Required.Always)]
    public int StartIndex { get; set; }

    [JsonProperty(Required = Required.Always)]
    public List<DisplayDocument> Results { get; set; }
  }
}
