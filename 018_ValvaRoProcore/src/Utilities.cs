/*
 * Wraps calls to the Procore REST API: reading a token, building HTTP clients, listing companies,
 * projects, folders and files, deleting files and downloading documents. Most request methods get
 * a token from GetProcoreToken, create their own client through CreateProcoreClient, add headers
 * with ApplyProcoreAuthHeaders and dispose the client when done. GetFolders walks companies, then
 * projects, then folders through the recursive GetRecursiveFolders, and merges what it finds with
 * locations already saved through FilingLocationManager. Locations travel as text of the form name
 * path followed by &companyId=..&projectId=..&folderId=.., which GetFolderDetails parses back into
 * ids. Besides the process-wide protocol setting, the only state shared between calls is the
 * cached default shared configuration folder.
 */
using ValvaRo.Authentication;
using Newtonsoft.Json.Linq;
using Common.Registry;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Locations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ValvaRo.Procore
{

    public static class Utilities
    {
        /// <summary>
        /// Read once when the class is first used, so later changes to the setting are not seen.
        /// Request URLs append paths such as /folders/ or /companies directly, so a trailing slash
        /// in the setting would give a doubled slash.
        /// </summary>
        public static readonly string apiURL = UserSettings.ProcoreAPIUrl;
        /// <summary>
        /// Built once at type initialization and sent as the User-Agent of every client made by
        /// CreateProcoreClient.
        /// </summary>
        private static readonly string UserAgent = BuildUserAgent();
        /// <summary>
        /// Cache for DefaultSharedConfigurationFolder. It counts as unset while null or empty, so
        /// an empty lookup result is retried on the next call; once non-empty it is returned for
        /// every later call, whatever argument is passed.
        /// </summary>
        private static string defaultSharedConfigurationFolder;

        public static string GetProcoreToken()
        {
            // Any status other than Success yields an empty string rather than an exception, so
            // callers still send their request, with an empty bearer token.
            IAuthenticationInfo authenticationInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo("Procore", "procore");
            if (authenticationInfo.Status == AuthenticationInfoStatus.Success)
            {
                return authenticationInfo.AuthenticationTokenAsString;
            }

            return string.Empty;

        }

        public static HttpClient CreateProcoreClient(TimeSpan? timeout = null)
        {
            // ServicePointManager is process-wide, so this protocol list applies to every later
            // connection in the process, not just this client.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls |
                                                              SecurityProtocolType.Tls11 |
                                                              SecurityProtocolType.Tls12; // This is a must for successful connection
            // A new client per call; callers own it and dispose it through their using blocks.
            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.UserAgent.ParseAdd(UserAgent);
            // Without a timeout the HttpClient default of 100 seconds stays in force.
            if (timeout.HasValue)
            {
                client.Timeout = timeout.Value;
            }
            return client;
        }

        public static void ApplyProcoreAuthHeaders(HttpClient client, string accessToken, string companyId = null)
        {
            // Headers go into DefaultRequestHeaders, so they are sent on every request from this
            // client; each caller here applies them once to a freshly created client. Without
            // companyId, as in GetCompanies, only the bearer header is set.
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + accessToken);
            if (!string.IsNullOrEmpty(companyId))
            {
                client.DefaultRequestHeaders.Add("Procore-Company-Id", companyId);
            }
        }

        /// <summary>
        /// Builds the User-Agent sent on every Procore API call from the installed
        /// ValvaRo product version.
        /// </summary>
        private static string BuildUserAgent()
        {
            try
            {
                // The identification object is disposed once the version is read; an empty version
                // falls through to the bare product name as well.
                using (InstallationIdentification identification = new InstallationIdentification())
                {
                    string productVersion = identification.ProductVersion;
                    if (!string.IsNullOrEmpty(productVersion))
                    {
                        return "ValvaRo/" + productVersion;
                    }
                }
            }
            catch (RegistryPathUnavailableException)
            {
                // Product version not available; the product name alone is used.
            }

            return "ValvaRo";
        }

        public static async Task<string> GetFiles(string companyId, string projectId, string folderId)
        {
            // Only GetFiles honours the configured timeout; the other calls keep the HttpClient
            // default.
            int? timeoutSeconds = UserSettings.ProcoreAPITimeOutSeconds;

            string accessToken = GetProcoreToken();
            using (HttpClient client = CreateProcoreClient(timeoutSeconds.HasValue ? TimeSpan.FromSeconds(timeoutSeconds.Value) : (TimeSpan?)null))
            {
                ApplyProcoreAuthHeaders(client, accessToken, companyId);
                // Asks for the folder's files only, latest version of each;
                // EnsureSuccessStatusCode turns any non-2xx reply into HttpRequestException.
                string url = apiURL + "/folders/" + folderId + "?project_id=" + projectId + "&exclude_folders=true&show_latest_file_version_only=true" ;
                HttpResponseMessage response = await client.GetAsync(url);
                response.EnsureSuccessStatusCode();
                string responseBody = await response.Content.ReadAsStringAsync();
                JObject jsonResponse = JObject.Parse(responseBody);
                // Returns the JSON text of the files array alone, not the whole folder object.
                JToken fileItems = jsonResponse["files"];
                return fileItems.ToString();
            }

        }

        /// <summary>
        /// Gathers folder ids below folderId depth first: each subfolder's id is added before the
        /// ids of its own descendants. MaxLevel counts the levels listed; with MaxLevel 2 the ids
        /// of children and grandchildren are returned, and the call for the next level receives 0
        /// and returns an empty list.
        /// </summary>
        public static async Task<List<string>> GetAllSubFolders(string companyId, string projectId, string folderId, int MaxLevel)
        {
            List<string> folderIds = new List<string>();
            // Post-decrement: the test sees the incoming value, and the decremented value is what
            // the recursive call below receives.
            if (MaxLevel-- <= 0)
            {
                return folderIds;
            }
            string accessToken = GetProcoreToken();
            using (HttpClient client = CreateProcoreClient())
            {
                ApplyProcoreAuthHeaders(client, accessToken, companyId);
                string url = apiURL + "/folders/" + folderId + "?exclude_files=true&project_id=" + projectId;
                HttpResponseMessage response = await client.GetAsync(url);
                response.EnsureSuccessStatusCode();
                string responseBody = await response.Content.ReadAsStringAsync();
                JObject jsonResponse = JObject.Parse(responseBody);
                JToken folders = jsonResponse["folders"];
                foreach (JToken folder in folders)
                {
                    string folderName = folder["name"].ToString();
                    ProcoreLogger.Instance.Log("Adding subfolder to list",folderName, ReportLevelType.Debug);
                    string subFolderId = folder["id"].ToString();
                    folderIds.Add(subFolderId);

                    bool hasChildren = false;
                    // The flag is parsed from its text; anything that does not parse as a boolean
                    // leaves hasChildren false, so that folder is not descended into.
                    bool.TryParse(folder["has_children_folders"].ToString(), out hasChildren);
                    if (hasChildren)
                    {
                        List<string> folderIds2 = await GetAllSubFolders(companyId, projectId, subFolderId, MaxLevel);
                        folderIds.AddRange(folderIds2);
                    }
                }
                return folderIds;
            }
        }

        public static async Task<string> GetFile(string companyId, string projectId, string folderId, string fileId)
        {
            string accessToken = GetProcoreToken();
            using (HttpClient client = CreateProcoreClient())
            {
                ApplyProcoreAuthHeaders(client, accessToken, companyId);
                // Returns the raw JSON text of the file record, asking for the latest version
                // only.
                string url = apiURL + "/files/" + fileId + "?project_id=" + projectId + "&show_latest_version_only=true";
                HttpResponseMessage response = await client.GetAsync(url);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        public static async Task<string> DeleteFile(string companyId, string projectId, string folderId, string fileId)
        {
            string accessToken = GetProcoreToken();
            using (HttpClient client = CreateProcoreClient())
            {
                ApplyProcoreAuthHeaders(client, accessToken, companyId);
                string url = apiURL + "/files/" + fileId + "?project_id=" + projectId ;
                // Returns whatever body the server sends for the delete; failure statuses throw
                // from EnsureSuccessStatusCode.
                HttpResponseMessage response = await client.DeleteAsync(url);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Parses a saved Procore location into ids. A browser URL, which after the configured
        /// browser prefix is removed reads like 123/project/documents?folder_id=456, gives
        /// projectId 123 and folderId 456 with companyId left empty. The GetFolders form, such as
        /// C1/Drawings&amp;companyId=5&amp;projectId=12&amp;folderId=99, gives all three. It throws
        /// when projectId or folderId stays empty; companyId may be empty.
        /// </summary>
        public static void GetFolderDetails(string procoreFolderPath, out string companyId, out string projectId, out string folderId)
        {
            projectId = string.Empty;
            folderId = string.Empty;
            companyId = string.Empty;
            
            string cleanPath = procoreFolderPath.Replace(UserSettings.ProcoreBrowserUrl + "/", string.Empty);
            if (cleanPath.Contains("/project/documents?folder_id="))
            {
                string[] parts = cleanPath.Split(new string[] { "/project/documents?folder_id=" }, StringSplitOptions.None);
                projectId = parts[0];
                folderId = parts[1];
            } else if (procoreFolderPath.IndexOf("projectId=", StringComparison.OrdinalIgnoreCase) > 0)
            {
                // Splitting on & gives the leading name part plus one piece per key; the name part
                // holds none of the keys and falls through every branch.
                var keyValuePairs = cleanPath.Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries).ToList() ;
                foreach (string keyValuePair in keyValuePairs)
                {
                    int indpid = keyValuePair.IndexOf("projectId=", StringComparison.OrdinalIgnoreCase);
                    int indfid = keyValuePair.IndexOf("folderId=", StringComparison.OrdinalIgnoreCase);
                    int indcid = keyValuePair.IndexOf("companyId=", StringComparison.OrdinalIgnoreCase);
                    // Each piece is taken to start with its key, so the value is cut after the
                    // key's fixed length: 10 characters for projectId= and companyId=, 9 for
                    // folderId=. For projectId=12 this yields 12.
                    if (indpid != -1)
                    {
                        projectId = keyValuePair.Substring(10);
                    }
                    else if (indfid != -1)
                    {
                        folderId = keyValuePair.Substring(9);
                    } else if( indcid!= -1)
                    {
                        companyId = keyValuePair.Substring(10);
                    }
                }
            }
            if (string.IsNullOrEmpty(projectId) || string.IsNullOrEmpty(folderId))
            {
                throw new Exception("Procore location path is not in correct format");
            }
        }

        /// <summary>
        /// Sends only the User-Agent, with neither the Authorization nor the company header, so the
        /// url must be fetchable as given.
        /// </summary>
        public static async Task<System.IO.Stream> DownloadDocument(string url)
        {
            using (HttpClient client = CreateProcoreClient())
            {
                HttpResponseMessage response = await client.GetAsync(url);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStreamAsync();
            }
        }

        public static async Task<JArray> GetCompanies()
        {
            string accessToken = GetProcoreToken();
            using (HttpClient client = CreateProcoreClient())
            {
                // Called without companyId, so only the bearer header is set; the reply is parsed
                // as a top-level JSON array.
                ApplyProcoreAuthHeaders(client, accessToken);
                string url = apiURL + "/companies" ;
                HttpResponseMessage response = await client.GetAsync(url);
                response.EnsureSuccessStatusCode();
                string responseBody = await response.Content.ReadAsStringAsync();
                return JArray.Parse(responseBody);
            }
        }

        public static async Task<JArray> GetProjects(string companyId)
        {
            string accessToken = GetProcoreToken();
            using (HttpClient client = CreateProcoreClient())
            {
                ApplyProcoreAuthHeaders(client, accessToken, companyId);
                // The company id is sent both as a query parameter and as the company header.
                string url = apiURL + "/projects?company_id=" + companyId ;
                HttpResponseMessage response = await client.GetAsync(url);
                response.EnsureSuccessStatusCode();
                string responseBody = await response.Content.ReadAsStringAsync();
                return JArray.Parse(responseBody);
            }
        }

        /// <summary>
        /// Looks only at the project's top-level folders, since no folder id is in the path, and
        /// returns the id of the first whose name equals folderName ignoring case. Nested folders
        /// are not searched, and no match gives an empty string.
        /// </summary>
        public static async Task<string> GetChildFolders(string companyId, string projectId, string folderName)
        {
            string accessToken = GetProcoreToken();
            using (HttpClient client = CreateProcoreClient())
            {
                ApplyProcoreAuthHeaders(client, accessToken, companyId);
                string url = apiURL + "/folders?exclude_files=true&project_id=" + projectId;
                HttpResponseMessage response = await client.GetAsync(url);
                response.EnsureSuccessStatusCode();
                string responseBody = await response.Content.ReadAsStringAsync();
                JObject jsonResponse = JObject.Parse(responseBody);
                JToken folders = jsonResponse["folders"];
                foreach (JToken folder in folders)
                {
                    string ifolderName = folder["name"].ToString();
                    if (string.Equals(ifolderName, folderName, StringComparison.OrdinalIgnoreCase))
                    {
                        return folder["id"].ToString();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds the (uid, description, path) entries offered as Procore filing locations.
        /// Projects that already have saved locations reuse them with no folder calls; other
        /// projects are searched from their root for folders whose name contains folderName, down
        /// to ProcoreDiscoveryMaxLevel levels. Newly found folders come first in the result, then
        /// saved locations whose Guid is not already there.
        /// </summary>
        public static async Task<List<Tuple<String, String, String>>> GetFolders(String folderName)
        {
            List<ProcoreLocation> locations = new List<ProcoreLocation>();

            FilingLocationManager<FilingLocation> flm = new FilingLocationManager<FilingLocation>(new Dictionary<string, string> { { "Procore", "\\" } }, true);

            List<Pellenex.ValvaRo.Locations.FilingLocation> existingProcoreLocations = new List<FilingLocation>();

            // Refresh runs before AllLocations is read, so the snapshot reflects the stored
            // locations at this point.
            flm.Refresh();
            ReadOnlyCollection<FilingLocation> allProcoreLocations = flm.AllLocations;

            // A failure here lies outside the try blocks below, so it reaches the caller.
            JArray companies = await GetCompanies();

            foreach (JToken company in companies)
            {
                string companyId = company["id"].ToString();
                string companyName = company["name"].ToString();
                ProcoreLogger.Instance.Log("Retrieving projects in company", companyName, ReportLevelType.Debug);
                // The try wraps one company: a general failure skips the rest of that company's
                // projects and moves on to the next company.
                try
                {
                    JArray projects = await GetProjects(companyId);
                    foreach (JToken project in projects)
                    {
                        string projectId = project["id"].ToString();
                        string projectName = project["name"].ToString();
                        string projectDisplayName = project["display_name"].ToString();
                        string emailsFolderName = UserSettings.ProcoreEmailsFolderName;
                        string projfolderSubpath = "&companyId=" + companyId + "&projectId=" + projectId + "&folderId=";
                        // A saved location belongs to the project when its DisplayPath contains
                        // "&companyId=..&projectId=..&folderId=" after the name part. The test is > 0
                        // because the path always begins with the company name. Bare ids could
                        // match a longer id, for example projectId=12 inside projectId=123, so the
                        // following "&folderId=" part is kept in the pattern.
                        var existingProjectLocations = allProcoreLocations.Where(x => x.DisplayPath.IndexOf(projfolderSubpath, StringComparison.OrdinalIgnoreCase) > 0);
                        if (existingProjectLocations.Count() > 0)
                        {
                            ProcoreLogger.Instance.Log("Returning folders already discovered in project", projectName, ReportLevelType.Debug);
                            existingProcoreLocations.AddRange(existingProjectLocations);
                            continue;
                        }
                        int maxLevel = UserSettings.ProcoreDiscoveryMaxLevel;
                        ProcoreLogger.Instance.Log("Retrieving folders in project", projectName, ReportLevelType.Debug);
                        // An empty folderId makes GetRecursiveFolders list the project's root
                        // folders.
                        List<ProcoreLocation> locations2 = await GetRecursiveFolders(companyName, companyId, projectId, string.Empty, folderName, maxLevel);
                        locations.AddRange(locations2);
                    }
                }
                catch (ThrottledException)
                {
                    // A 429 during discovery ends the walk over all companies; every saved
                    // location is added as a fallback, and folders already found in earlier
                    // projects are still returned.
                    ProcoreLogger.Instance.Log("Throttled Exception exception while traversing company folders: ", companyName, ReportLevelType.Error);
                    existingProcoreLocations.AddRange(allProcoreLocations);
                    break;
                }
                catch (Exception ex)
                {
                    ProcoreLogger.Instance.Log("Unhandled exception while traversing company folders: " + companyName, ex, ReportLevelType.Error);
                }

            }
            List<Tuple<String, String, String>> result = new List<Tuple<string, string, string>>();
            string[] replaceChars = new string[] { "/" };
            foreach (ProcoreLocation location in locations)
            {
                long folderIdNumber = long.Parse(location.FolderId);
                string procorePath = location.FolderPath + "&companyId=" + location.CompanyId + "&projectId=" + location.ProjectId + "&folderId=" + location.FolderId;
                // FolderPath is companyName/name_with_path, so piece 0 is the company:
                // C1/Drawings/Emails gives Drawings - Emails, C1/Drawings gives Drawings, and a
                // path with no slash is used whole.
                string[] replacedString = location.FolderPath.Split(replaceChars, StringSplitOptions.RemoveEmptyEntries);
                string description = string.Empty;
                if (replacedString.Length > 2)
                {
                    description = replacedString[1] + " - " + replacedString[2];
                }
                else if (replacedString.Length > 1)
                {
                    description = replacedString[1];
                }
                else
                {
                    description = location.FolderPath;
                }

                // The folder id text is placed into a fixed template, so the same folder always
                // gets the same uid; the Guid check below compares saved locations against this
                // value.
                string uid = string.Format("b9a66aa0-cc2c-1091-b000-{0:x12}", location.FolderId);
                result.Add(new Tuple<string, string, string>(uid, description, procorePath));
            }

            foreach (FilingLocation existLoc in existingProcoreLocations)
            {
                // A saved location is skipped when a newly built entry has the same Guid, ignoring
                // case, so the folder is not listed twice.
                if (result.Any(a => a.Item1.Equals(existLoc.Guid, StringComparison.OrdinalIgnoreCase)) == false)
                {
                    result.Add(new Tuple<string, string, string>(existLoc.Guid, existLoc.Description, existLoc.DisplayPath));
                }
            }

            return result;
        }


        /// <summary>
        /// Resolves the shared configuration folder setting. Default looks up the ValvaRo project
        /// in any company, and Default:C1 looks it up in company C1; any other value is returned
        /// unchanged and not cached. The lookup blocks on the async call through Result.
        /// </summary>
        public static string DefaultSharedConfigurationFolder(string defaultPath)
        {
            if (string.IsNullOrEmpty(defaultSharedConfigurationFolder))
            {
                if (defaultPath.StartsWith("Default:", StringComparison.OrdinalIgnoreCase))
                {
                    // The regex removes every occurrence of Default:, ignoring case, leaving the
                    // company name, so Default:C1 becomes C1.
                    Regex rex = new Regex("Default:", RegexOptions.IgnoreCase);
                    defaultPath = rex.Replace(defaultPath, string.Empty);
                    defaultSharedConfigurationFolder = Utilities.GetDefaultSharedConfigFolder(defaultPath).Result;
                    
                }
                else
                {
                    if( string.Equals(defaultPath, "Default", StringComparison.OrdinalIgnoreCase))
                    {
                        defaultSharedConfigurationFolder = Utilities.GetDefaultSharedConfigFolder(string.Empty).Result;
                    }
                    else
                    {
                        return defaultPath;
                    }
                }
            }
            return defaultSharedConfigurationFolder;
        }

        /// <summary>
        /// Looks for the first project named "ValvaRo" in the named company, or in any company
        /// when the name is empty. It returns a path in the GetFolders form. folderId is empty when
        /// that project has no root folder called "ValvaRo Config", and the result is empty
        /// when no such project exists.
        /// </summary>
        public static async Task<string> GetDefaultSharedConfigFolder(string inputcompanyName)
        {
            JArray companies = await GetCompanies();
            string defaultfolderName = "ValvaRo Config";
            string defaultProjectName = "ValvaRo";
            foreach (JToken company in companies)
            {
                string companyId = company["id"].ToString();
                string companyName = company["name"].ToString();
                // An empty name matches every company, so the first company holding a ValvaRo
                // project wins, in the order the companies call returns them.
                if (string.IsNullOrEmpty(inputcompanyName) || inputcompanyName.Equals(companyName, StringComparison.OrdinalIgnoreCase))
                {
                    JArray projects = await GetProjects(companyId);
                    foreach (JToken project in projects)
                    {
                        string projectId = project["id"].ToString();
                        string projectName = project["name"].ToString();
                        string projectDisplayName = project["display_name"].ToString();
                        if (projectName.Equals(defaultProjectName, StringComparison.OrdinalIgnoreCase) )
                        {
                            // Returns at the first matching project even when no config folder is
                            // found; for company C1 with id 5, project id 12 and folder id 99 the
                            // result is C1/ValvaRo/ValvaRo
                            // Config&companyId=5&projectId=12&folderId=99.
                            string folderid = await GetChildFolders(companyId, projectId, defaultfolderName);
                            return companyName+"/"+defaultProjectName+"/"+ defaultfolderName+ "&companyId="+ companyId + "&projectId="+projectId + "&folderId="+folderid;
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Searches a project's folder tree for folders whose name contains folderName, ignoring
        /// case. A matching folder is recorded with path companyName/name_with_path and is not
        /// descended into; a non-matching folder with children is searched below. MaxLevel counts
        /// the levels listed, as in GetAllSubFolders. An empty folderName matches every folder,
        /// because IndexOf of an empty string is 0, so only the first level is returned.
        /// </summary>
        public static async Task<List<ProcoreLocation>> GetRecursiveFolders(string companyName, string companyId, string projectId, string folderId, string folderName, int MaxLevel)
        {
            List<ProcoreLocation> locations = new List<ProcoreLocation>();
            if (MaxLevel-- <= 0)
            {
                return locations;
            }
            string accessToken = GetProcoreToken();
            using (HttpClient client = CreateProcoreClient())
            {
                ApplyProcoreAuthHeaders(client, accessToken, companyId);
                string url = apiURL + "/folders/" + folderId + "?exclude_files=true&project_id=" + projectId;
                HttpResponseMessage response = await client.GetAsync(url);
                // A 403 yields no locations for this folder and the parent goes on with its
                // siblings; a 429 throws ThrottledException, which GetFolders catches to stop
                // discovery; other failures throw HttpRequestException.
                if (response.StatusCode == HttpStatusCode.Forbidden)
                {
                    ProcoreLogger.Instance.Log("Forbidden to get project folders: Skipping", string.Empty, ReportLevelType.Warning);
                    return locations;
                }
                if (response.StatusCode == (HttpStatusCode)429)
                {
                    throw new ThrottledException();
                }
                else
                {
                    response.EnsureSuccessStatusCode();
                }
                string responseBody = await response.Content.ReadAsStringAsync();
                JObject jsonResponse = JObject.Parse(responseBody);
                JToken folders = jsonResponse["folders"];
                foreach (JToken folder in folders )
                {
                    string iFolderName = folder["name"].ToString();
                    string folderPath = folder["name_with_path"].ToString();
                    string subFolderId = folder["id"].ToString();
                    ProcoreLogger.Instance.Log("folder", folderPath, ReportLevelType.Debug);
                    if (iFolderName.IndexOf(folderName, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        locations.Add(new ProcoreLocation(companyName + "/" + folderPath, companyId, projectId, subFolderId));
                    }
                    else
                    {
                        bool hasChildren = false;
                        bool.TryParse(folder["has_children_folders"].ToString(), out hasChildren);
                        if ( hasChildren)
                        {
                            ProcoreLogger.Instance.Log("retrieving child folders", iFolderName, ReportLevelType.Debug);
                            List<ProcoreLocation> locations2 = await GetRecursiveFolders(companyName, companyId, projectId, subFolderId, folderName, MaxLevel);
                            locations.AddRange(locations2);
                        }
                    }
                }
            }
            return locations;
        }

    }



}
