/*
 * Declares two enums of SharePoint location levels: a public kind of discovered item and an
 * internal kind of query.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Newtonsoft.Json;
using System.Net.Http;
using ValvaRo.Authentication;

namespace ValvaRo.AutoDiscoveryLocations.Implementations.SharePointAutoDiscovery.V2
{
    public enum SharePointType
    {
        Hierarchy,
        Site,
        DocLib,
        Folder
    }

    internal enum QueryType
    {
        RootSite,
        Subsite,
        DocLib,
        Folder
    }
}
