/*
 * Response listing location commands under a handle, each with a code and a flag saying whether it
 * can execute.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class LocationsCommandsResultsResponse : HandleResponse
  {
    /// <summary>
    /// Although Results is private, Newtonsoft still serializes it because the JsonProperty
    /// attribute opts non-public members in.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    private List<LocationsCommandsQueryResponseCommand> Results { get; }

    public LocationsCommandsResultsResponse(string handle, List<LocationsCommandsQueryResponseCommand> results) : base(1, "LocationsCommandsResultsResponse", handle)
    {
      Results = results;
    }
  }

  public class LocationsCommandsQueryResponseCommand
  {
    public LocationsCommandsQueryResponseCommand(LocationsCommandCode code, bool canExecute)
    {
      Code       = code;
      CanExecute = canExecute;
    }

    /// <summary>
    /// Code is written by name through StringEnumConverter, matching the request side.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public LocationsCommandCode Code { get; set; }

    [JsonProperty(Required = Required.Always)]
    public bool CanExecute { get; set; }
  }
}
