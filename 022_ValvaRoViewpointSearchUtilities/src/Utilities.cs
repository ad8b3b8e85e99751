/*
 * Turns a location string into an access token and a container GUID for SdkQueryList queries.
 * GetTokenAndContainerGuid strips the "Viewpoint:" prefix. It then either reads a containerGuid
 * parameter directly or passes the path to GetDetailsFromFolderStructure. That method expands the
 * "Default" forms, authenticates, and resolves the enterprise and then each folder segment by name
 * through remote tree lookups. Resolved GUIDs are cached per path in a static dictionary that
 * every caller shares, so only the first resolution of a path walks the tree. Authentication still
 * runs on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using FourProjectsAPI;
using FourProjectsAPI.QueryListService;
using FourProjectsAPI.STSService;
using ValvaRo.Viewpoint;
using ValvaRo.Viewpoint.SearchUtilities;
using Newtonsoft.Json;
using Pellenex.Diagnostics;

namespace ValvaRo.Viewpoint.SearchUtilities
{
    public class Utilities
    {
        /// <summary>
        /// Keyed by the path after Default expansion, with the default case-sensitive string
        /// comparer. This class adds entries but never removes them.
        /// </summary>
        private static Dictionary<string, string> folderPathContainerGuids = new Dictionary<string, string>();

        /// <summary>
        /// Substituted for a bare "Default" path. In the enterprise lookup it also matches
        /// whichever enterprise the query returns first.
        /// </summary>
        private static string defaultEnterprise = "DefaultEnterprise-ValvaRo";

        /// <summary>
        /// viewpoint folder path should be in one of the below format
        /// a parameter list separated by "&" that holds "containerGuid=..."
        /// Or a folder structure"Enterprise name/MarketingDocumentation/SubFolder".
        /// </summary>
        /// <param name="viewPointFolderPath"></param>
        /// <param name="token"></param>
        /// <param name="containerGuid"></param>
        public static void GetTokenAndContainerGuid(string viewPointFolderPath, out string token, out string containerGuid)
        {
            // Remove Viewpoint: and handle the case insensitive string
            Regex pattern = new Regex("Viewpoint:", RegexOptions.IgnoreCase);
            // Regex.Replace removes every case-insensitive occurrence, not only a leading one,
            // e.g. "viewpoint:containerGuid=abc" becomes "containerGuid=abc".
            viewPointFolderPath = pattern.Replace(viewPointFolderPath, String.Empty);
            // A string that held only the prefix is empty at this point and is rejected.
            if (string.IsNullOrEmpty(viewPointFolderPath))
            {
                throw new ArgumentException("Folder path is either null or empty", viewPointFolderPath);
            }

            var parameters = new Dictionary<string, string>();
            // e.g. "containerGuid=abc&x=1" yields two pairs. A segment whose value itself contains
            // "=" splits into three parts and is dropped, and so is "key=", which leaves only one
            // part.
            string[] uriParts = viewPointFolderPath.Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (string param in uriParts)
            {
                var keyValuePair = param.Split("=".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                // Keys are lowercased, so parameter names match case-insensitively; when a key
                // repeats, the first value wins.
                if (keyValuePair.Length == 2 && !string.IsNullOrEmpty(keyValuePair[0]) &&
                    !string.IsNullOrEmpty(keyValuePair[1]) && !parameters.ContainsKey(keyValuePair[0].ToLower()))
                {
                    parameters.Add(keyValuePair[0].ToLower(), keyValuePair[1]);
                }
            }

            if (parameters.ContainsKey("containerguid"))
            {
                // Only trimmed, not validated. The adapter methods that query by container parse
                // it with new Guid and throw there if it is not a GUID.
                containerGuid = parameters["containerguid"].Trim();
                Logger("Retrieved containerguid of the location" + containerGuid);
                // This branch takes the token from the "ViewPoint" credential entry. The
                // folder-structure branch instead looks up credentials by the folder path itself.
                if (!ValvaRo.Viewpoint.UserProfile.AuthenticateFromStore("ViewPoint", out token))
                {
                    throw new Exception("Unable to authenticate with the ViewPoint credentials");
                }
            }
            else
            {
                Logger("Retrieving the Guid if it is folder structure" + viewPointFolderPath);
                GetDetailsFromFolderStructure(viewPointFolderPath, out token, out containerGuid);
            }
        }

        private static string GetDefaultViewPointFolder(string defaultfolderPath)
        {
            var searchFolderPath = defaultfolderPath;
            // e.g. "Default:Ent" becomes "Ent\ValvaRo\ValvaRo Config"; every case-insensitive
            // "Default:" in the string is removed.
            if (defaultfolderPath.StartsWith("Default:",StringComparison.OrdinalIgnoreCase))
            {
                Regex pattern = new Regex("Default:", RegexOptions.IgnoreCase);
                searchFolderPath = pattern.Replace(defaultfolderPath, String.Empty);
                searchFolderPath += @"\ValvaRo\ValvaRo Config";
            }
            else if (defaultfolderPath.Equals("Default", StringComparison.OrdinalIgnoreCase))
            {
                // A bare "Default" maps to the built-in enterprise. Any other string, such as
                // "DefaultX", is returned unchanged.
                searchFolderPath = defaultEnterprise + @"\ValvaRo\ValvaRo Config";
            }

            return searchFolderPath;
        }

        private static void Logger(string message)
        {
            ViewpointLogger.Instance.Log(message, message, ReportLevelType.Info);
        }

        private static void GetDetailsFromFolderStructure(string folderPath, out string token, out string containerguid)
        {
            containerguid = string.Empty;
            token = string.Empty;
            // Only paths starting with "Default" are rewritten. The rewritten path then serves as
            // both the credential key and the cache key.
            if (folderPath.StartsWith("Default", StringComparison.OrdinalIgnoreCase))
            {
                folderPath = GetDefaultViewPointFolder(folderPath);
            }

            // Both separators are accepted, so "Ent/Docs\Sub" gives three segments.
            char[] delimiters = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            var splitFolder = folderPath.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

            // Same split as splitFolder, but trimmed. Trim removes no entries, so both arrays keep
            // the same length, and each segment is matched against both spellings.
            var folders = folderPath.Split(delimiters, StringSplitOptions.RemoveEmptyEntries).Select(str => str.Trim()).ToArray();

            // Authentication runs before the cache check, so even a cached path needs a valid
            // token.
            if (!ValvaRo.Viewpoint.UserProfile.AuthenticateFromStore(folderPath, out token))
            {
                throw new Exception("Unable to authenticate with the ViewPoint credentials");
            }

            if (folderPathContainerGuids.ContainsKey(folderPath))
            {
                containerguid = folderPathContainerGuids[folderPath];
                ViewpointLogger.Instance.Log("Retrieved containerguid from cache", string.Empty, ReportLevelType.Info);
                return;
            }

            // Lists every enterprise's id and name, using the fixed GUID as the search context.
            var query = new QueryListRequestInfo();
            query.SearchString = "select id, name from enterprise";
            query.SearchContext = new Guid("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF");
            query.RecursiveSearch = false;
            query.LatestRevisionOnly = true;

            string enterpriseId = string.Empty;
            var root = SdkQueryList.Search(query, token);
            if (root.Success)
            {
                var folderDict = SdkQueryList.ResponseToDictionary((QueryListResponseInfo)root.ResultObject);
                foreach (var item in folderDict)
                {
                    // The first enterprise whose name equals the first segment wins. If the first
                    // segment is the default enterprise name, the first enterprise returned is
                    // taken whatever its name.
                    if (string.Compare(folders[0], item["Name"], StringComparison.OrdinalIgnoreCase) == 0 ||
                        string.Compare(splitFolder[0], item["Name"], StringComparison.OrdinalIgnoreCase) == 0 ||
                        string.Compare(folders[0], defaultEnterprise, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        enterpriseId = item["ID"];
                        ViewpointLogger.Instance.Log("Retrieved enterprise ID with the token", string.Empty,
                            ReportLevelType.Info);
                        break;
                    }
                }
            }

            // index is the first segment to resolve as a folder. It is 1 to skip the matched
            // enterprise segment, or 0 when nothing matched or the query failed; in that case the
            // walk starts from the fixed GUID and the first segment is looked up as a folder.
            int index = 1;
            if (string.IsNullOrEmpty(enterpriseId))
            {
                ViewpointLogger.Instance.Log("Unable to find Enterprise with the ViewPoint credentials", string.Empty,
                    ReportLevelType.Warning);
                index = 0;
                enterpriseId = "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF";
            }

            var searchInGuid = enterpriseId;
            bool foundFolder = false;
            // Each pass lists the children of the current container and descends into the one
            // named like the segment. e.g. "Ent/Docs/Sub" resolves Ent to E, then Docs under E to
            // D, then Sub under D to S, giving S. With a single segment and a matched enterprise,
            // the loop never runs and the result is the enterprise id.
            for (int i = index; i < folders.Count(); i++)
            {
                foundFolder = false;
                var folder = folders[i];
                var retriveTreeResult = SdkQueryList.RetrieveTree(new Guid(searchInGuid), token);
                if (retriveTreeResult.Success)
                {
                    var folderDict = SdkQueryList.ResponseToDictionary((QueryListResponseInfo)retriveTreeResult.ResultObject);
                    foreach (var item in folderDict)
                    {
                        if (string.Compare(folders[i], item["Name"], StringComparison.OrdinalIgnoreCase) == 0 ||
                            string.Compare(splitFolder[i], item["Name"], StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            searchInGuid = item["ID"];
                            foundFolder = true;
                            break;
                        }
                    }
                }

                // A failed tree call or a missing child ends the walk with an exception naming the
                // segment, and nothing is cached.
                if (!foundFolder || string.IsNullOrEmpty(searchInGuid))
                {
                    throw new Exception("Unable to find the folder " + folder +
                                " inside the Enterprise. Check if location path is in correct format.");
                }
            }
            
            containerguid = searchInGuid;
            // Dictionary.Add throws on an existing key; this check keeps a repeated resolution of
            // the same path from failing.
            if (!folderPathContainerGuids.ContainsKey(folderPath))
            {
                folderPathContainerGuids.Add(folderPath, containerguid);
            }
        }
    }
}
