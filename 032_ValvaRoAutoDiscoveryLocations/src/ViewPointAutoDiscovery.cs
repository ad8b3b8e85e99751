/*
 * Finds ViewPoint email folders and reports them as one collection of locations. After
 * authenticating, GetListofViewPointDocumentContainers walks three fixed levels (enterprise, site
 * and project), using GetChildren to keep only nodes of each level's item type.
 * GetRecursiveChildren then searches below every project, up to a configured depth, for folders
 * whose name equals the configured emails folder name. Each match becomes an id, a title and a
 * backslash-joined path, which GetCollections wraps into Location objects.
 */
using Common.Registry;
using FourProjectsAPI;
using ValvaRo.Viewpoint;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace ValvaRo.AutoDiscoveryLocations
{
    public class ViewPointAutoDiscovery : AutoDiscoveryBase
    {
        public ViewPointAutoDiscovery() : base(Protocol.ViewPoint)
        {
            // Each call passes the ViewPoint-specific setting, that setting's name and the general
            // auto-discovery setting to the base class.
            ResolveCollectionsUpdateRule(UserSettings.ViewPointAutoDiscoveryCollectionsUpdateRule, "ViewPointAutoDiscoveryCollectionsUpdateRule", UserSettings.AutoDiscoveryCollectionsUpdateRule);
            ResolveLocationsUpdateRule(UserSettings.ViewPointAutoDiscoveryLocationsUpdateRule, "ViewPointAutoDiscoveryLocationsUpdateRule", UserSettings.AutoDiscoveryLocationsUpdateRule);
        }

        #region Overrides

        public override bool IsDiscoveryEnabled()
        {
            return UserSettings.DiscoverViewPointLocations;
        }

        public override IEnumerable<Collection> GetCollections()
        {
            List<Collection> collections = new List<Collection>();
            // All locations go into a single collection whose search-only and unloaded flags are
            // both false.
            Collection collection = new Collection("Viewpoint for Projects", Protocol.ViewPoint, false, false);
            IEnumerable<Tuple<string, string, string>> locations = this.GetLocations();
            List<Location> locationList = new List<Location>();
            foreach (Tuple<string, string, string> tuple in locations)
                locationList.Add(new Location(tuple.Item1, tuple.Item2, tuple.Item3, Protocol.ViewPoint));
            collection.Locations = locationList;
            collections.Add(collection);
            return (IEnumerable<Collection>)collections;
        }
        #endregion
        public IEnumerable<Tuple<string, string, string>> GetLocations()
        {
            string emailsFoldername = UserSettings.ViewPointEmailsFolderName;
            IEnumerable<Tuple<string, string, string>> listofViewPointDocumentContainers = GetListofViewPointDocumentContainers(emailsFoldername);
            return listofViewPointDocumentContainers;
        }

        public IEnumerable<Tuple<string, string, string>> GetListofViewPointDocumentContainers(string emailsFoldername)
        {
            var listofViewPointDocumentContainers = new List<Tuple<string, string, string>>();
            var token = string.Empty;
            // The token is filled in through the out parameter and is only usable when the call
            // returns true.
            var result = UserProfile.AuthenticateFromStore("ViewPoint", out token);
            if (!result)
            {
                throw new Exception("Unable to authenticate with the ViewPoint credentials");
            }

            if (string.IsNullOrEmpty(emailsFoldername))
            {
                throw new Exception("Viewpoint emails folder name is empty");
            }

            // The walk starts from this fixed context id; only its children of type ENTERPRISE are
            // kept.
            var rootEnterPriseId = "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF";

            var allEnterPriseNodes = GetChildren(token, rootEnterPriseId, "ENTERPRISE");
            foreach (var enterprise in allEnterPriseNodes.Keys)
            {
                var enterpriseName = allEnterPriseNodes[enterprise];
                var allSiteNodes = GetChildren(token, enterprise, "SITE");
                foreach (var site in allSiteNodes.Keys)
                {
                    var siteName = allSiteNodes[site];
                    var allProjectNodes = GetChildren(token, site, "PROJECT");
                    foreach (var project in allProjectNodes.Keys)
                    {
                        var projectName = allProjectNodes[project];
                        // Project paths are built from node names joined with backslashes. Every
                        // found folder's path extends this one, so it always has at least four
                        // parts.
                        var parentPath = string.Join("\\", enterpriseName, siteName, projectName);
                        var maxDepth = UserSettings.ViewPointDiscoveryMaxLevel;
                        var children = GetRecursiveChildren(token, project, maxDepth, parentPath);
                        foreach (var child in children.Keys)
                        {
                            var fullViewPointPath = children[child];
                            var locationEntries = fullViewPointPath.Split('\\');
                            var lastEntry = locationEntries[locationEntries.Length - 1];
                            var parentEntry = locationEntries[locationEntries.Length - 2];
                            // The title names the folder that holds the emails folder, or the
                            // emails folder itself when it sits directly under the project. For
                            // 'Ent\SiteA\Proj1\Design\Emails' the parent 'Design' differs from
                            // 'Proj1', giving 'Proj1 - Design'; for 'Ent\SiteA\Proj1\Emails' the
                            // parent equals the project name, giving 'Proj1 - Emails'.
                            var title = parentEntry.Equals(projectName, StringComparison.OrdinalIgnoreCase) ? lastEntry : parentEntry;
                            listofViewPointDocumentContainers.Add(Tuple.Create(child, projectName + " - " + title, fullViewPointPath));
                        }
                    }
                }

            }
            return listofViewPointDocumentContainers;
        }

        private Dictionary<string, string> GetRecursiveChildren(string token, string contextId, int level, string parentPath)
        {
            var emailsFoldername = UserSettings.ViewPointEmailsFolderName;

            var retNodes = new Dictionary<string, string>();
            // The post-decrement tests the incoming depth and then passes one less down. With a
            // depth of 2, the project's children are read, then their children with 1, and the
            // call with 0 stops. The search therefore covers two levels below the project; a depth
            // of 0 or less reads nothing.
            if (level-- <= 0)
            {
                return retNodes;
            }

            // A failed query yields an empty result for this node rather than an exception.
            // contextId must parse as a GUID.
            var result = SdkQueryList.RetrieveTree(new Guid(contextId), token);
            if (result.Success)
            {
                var children = SdkQueryList.ResponseToDictionary((FourProjectsAPI.QueryListService.QueryListResponseInfo)result.ResultObject);
                foreach (var child in children)
                {
                    var id = child["ID"];
                    var name = child["Name"];
                    var itemPath = parentPath + "\\" + name;
                    // Only a child whose name equals the emails folder setting, ignoring case, is
                    // returned, and it is not searched further; every other child is searched in
                    // turn, whatever its type.
                    if (name.Equals(emailsFoldername, StringComparison.OrdinalIgnoreCase))
                    {
                        //Found the Emails Folder, Go no further!
                        retNodes.Add(id, itemPath);
                    }
                    else
                    {
                        var chlidChild = GetRecursiveChildren(token, id, level, itemPath);
                        foreach (var node in chlidChild.Keys)
                        {
                            // Matches from all branches merge into one dictionary keyed by id; a
                            // repeated id would make Add throw.
                            retNodes.Add(node, chlidChild[node]);
                        }
                    }
                }
            }
            return retNodes;
        }
        private Dictionary<string, string> GetChildren(string token, string contextId, string itemType)
        {
            var retNodes = new Dictionary<string, string>();

            // Reads only the direct children of the node and keeps those of the requested item
            // type, ignoring case, as id-to-name pairs.
            var result = SdkQueryList.RetrieveTree(new Guid(contextId), token);
            if (result.Success)
            {
                var children = SdkQueryList.ResponseToDictionary((FourProjectsAPI.QueryListService.QueryListResponseInfo)result.ResultObject);
                foreach (var child in children)
                {
                    if (string.Compare(itemType, child["ItemType"], StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        var name = child["Name"];
                        var id = child["ID"];
                        retNodes.Add(id, name);
                    }
                }
            }
            return retNodes;
        }
    }
}
