/*
 * Sets up the common envelope: every request and response carries a required Format and Type.
 * Requests also carry a required ApiKey and an optional SessionKey. The session start response
 * returns a session key, which later requests can place in SessionKey.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ValvaRo.CentralMetadataStore.Models
{
  public abstract class Request
  {
    public Request()
    {
      Format = 1;
      ApiKey = "YOUR_API_KEY";
      // GetType() returns the runtime class, so a new DocumentsQueryRequest gets the Type
      // "DocumentsQueryRequest". Responses pass their type string in explicitly.
      Type = GetType().Name;
    }

    [JsonProperty(Required = Required.Always)]
    public int Format { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string Type { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string ApiKey { get; set; }

    /// <summary>
    /// SessionKey has no JsonProperty settings, so it may be missing from the JSON.
    /// </summary>
    public string SessionKey { get; set; }
  }

  public abstract class Response
  {
    protected Response(int format, string type)
    {
      Format = format;
      Type = type;
    }

    [JsonProperty(Required = Required.Always)]
    public int Format { get; set; }

    [JsonProperty(Required = Required.Always)]
    public string Type { get; set; }
  }

  // Session Initial

  public class SessionInitializeRequest : Request
  {
    public SessionInitializeRequest() : base()
    { }
  }

  public class SessionInitializeResponse : Response
  {
    public SessionInitializeResponse(string sessionKey)
      : base(1, "SessionInitializeResponse")
    {
      SessionKey = sessionKey;
    }

    [JsonProperty(Required = Required.Always)]
    public string SessionKey { get; set; }
  }

  // Session Terminate

  public class SessionTerminateRequest : Request
  {
    public SessionTerminateRequest() : base()
    { }
  }

  public class SessionTerminateResponse : Response
  {
    public SessionTerminateResponse()
      : base(1, "SessionTerminateResponse")
    {
    }
  }

  /// <summary>
  /// StringEnumConverter writes the member name, such as "Descending" rather than 2, and numbering
  /// from 1 leaves 0 outside the named members.
  /// </summary>
  [JsonConverter(typeof(StringEnumConverter))]
  public enum SortOrder
  {
    Ascending = 1,
    Descending = 2
  }
}
