/*
 * Response returning location entries under a handle together with a StartIndex. Entries arrive
 * ready-made or are converted one by one from MmSearch.Location objects, whose Guid becomes Id and
 * whose other fields copy across by name. Only Id is required in the JSON, and the other entry
 * fields take their declared defaults when absent.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Pellenex.ValvaRo.Locations;

namespace ValvaRo.ElectronSearch.Core.Models
{
  class LocationsResultsResponse : HandleResponse
  {
    [JsonProperty(Required = Required.Always)]
    public int StartIndex { get; }
    [JsonProperty(Required = Required.Always)]
    public List<LocationsResultsResponseLocation> Locations { get; }

    public LocationsResultsResponse(string handle, int startIndex, List<LocationsResultsResponseLocation> locations) : base(1, "LocationsResultsResponse", handle)
    {
      this.StartIndex = startIndex;
      this.Locations  = locations;
    }

    /// <summary>
    /// Converts each MmSearch.Location into a LocationsResultsResponseLocation and keeps the input
    /// order.
    /// </summary>
    public LocationsResultsResponse(string                  handle,
                                    int                     startIndex,
                                    List<MmSearch.Location> locations) : base(1, "LocationsResultsResponse", handle)
    {
      this.StartIndex = startIndex;
      this.Locations = locations
                       .Select(l => new LocationsResultsResponseLocation(l))
                       .ToList();
    }
  }

  /// <summary>
  /// One location entry as sent to the caller.
  /// </summary>
  class LocationsResultsResponseLocation
  {
    [JsonProperty(Required = Required.Always)]
    public string Id { get; set; }
    /// <summary>
    /// With Populate, a Description missing from the JSON is set to null when read.
    /// </summary>
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    [DefaultValue(null)]
    public string Description { get; set; }
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    [DefaultValue(null)]
    public string Protocol    { get; set; }
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    [DefaultValue(null)]
    public string CollectionProtocol    { get; set; }
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    [DefaultValue(null)]
    public string Path        { get; set; }
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    [DefaultValue(null)]
    public string Collection  { get; set; }
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    [DefaultValue(null)]
    public bool Used { get; set; }

    /// <summary>
    /// collectionProtocol comes last, after used, even though the property sits after Protocol, so
    /// callers must pass arguments in this order.
    /// </summary>
    public LocationsResultsResponseLocation(string id,
                                            string description,
                                            string protocol,
                                            string path,
                                            string collection,
                                            bool   used, string collectionProtocol)
    {
      this.Id          = id;
      this.Description = description;
      this.Protocol    = protocol;
      this.Path        = path;
      this.Collection  = collection;
      this.Used        = used;
      this.CollectionProtocol = collectionProtocol;
    }

    /// <summary>
    /// Maps Guid to Id and passes the other fields in the order the main constructor expects, with
    /// CollectionProtocol last.
    /// </summary>
    public LocationsResultsResponseLocation(MmSearch.Location location)
      : this(location.Guid, location.Description, location.Protocol, location.Path, location.Collection, location.Used, location.CollectionProtocol)
    {
    }
  }
}
