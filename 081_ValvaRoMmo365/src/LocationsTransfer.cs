/*
 * A plain data holder with no behavior, grouping a comment, a format number, a token string and a
 * LocationsData object.
 */
using System.Data.SQLite;
using System.Net.Http;
using System.Net.Http.Headers;
using ValvaRo.SharePoint.REST;
using Newtonsoft.Json;
using reg = Common.Registry;

using Microsoft.Identity.Client;
using Microsoft.Graph;
using Microsoft.Exchange.WebServices.Data;
using ValvaRo.Authentication;
using ValvaRo.Search;

namespace ValvaRo.Mmo365 {
  public class LocationsTransfer {
    public string comment { get; set; }
    public long transferdataformat { get; set; }
    public string graphtoken { get; set; }
    public LocationsData locationsdata { get; set; }
    /// <summary>
    /// A field rather than a property; every instance starts with this same fixed value.
    /// </summary>
    public string token = "200755ea-c0b6-11e7-abc4-cec278b6b50a";
  }
}
