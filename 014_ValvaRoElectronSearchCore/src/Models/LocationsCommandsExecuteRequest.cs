/*
 * Request to run one command, given by its code and an optional parameter, on the locations at the
 * listed indices under a handle.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class LocationsCommandsExecuteRequest : HandleRequest
  {
    [JsonProperty(Required = Required.Always)]
    public int[] LocationIndices { get; set; }

    [JsonProperty(Required = Required.Always)]
    public LocationsCommandsExecuteRequestCommand Command { get; set; }
  }

  public class LocationsCommandsExecuteRequestCommand
  {
    /// <summary>
    /// StringEnumConverter reads and writes Code by name, such as MarkAsUsed, rather than by
    /// number.
    /// </summary>
    [JsonProperty(Required = Required.Always)]
    [JsonConverter(typeof(StringEnumConverter))]
    public LocationsCommandCode Code { get; set; }

    /// <summary>
    /// Parameter has no Required setting, so the JSON may omit it and it stays null.
    /// </summary>
    public string Parameter { get; set; }
  }
}
