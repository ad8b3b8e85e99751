using Common.Registry;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ValvaRo.Authentication;

namespace ValvaRo.Synergy
{
    /// <summary>
    /// Calls to the Synergy public API (base URL from UserSettings.SynergyAPIBaseUrl, token in the
    /// "access-token" header) and the location path rules. A location path names the organisation,
    /// the project and the folders below it, joined by the browser's separator: Org"\"Project"\"Folder,
    /// optionally after "Synergy:".
    /// </summary>
    public static class Utilities
    {
        /// <summary>The web application, where a project's documents page is opened.</summary>
        public static readonly string synergyAppURL = "https://app.totalsynergy.com";

        /// <summary>Written between names by the locations browser (quote, backslash, quote).</summary>
        private static readonly string PathSeparator = "\"\\\"";

        internal static string ApiURL
        {
            get { return UserSettings.SynergyAPIBaseUrl; }
        }

        /// <summary>
        /// The access token from the stored sign-in, whose token is the token service's JSON. Empty
        /// without a sign-in, and the API then refuses the calls.
        /// </summary>
        internal static string GetSynergyToken()
        {
            IAuthenticationInfo info = AuthenticationInfoProvider.Instance.GetAuthenticationInfo("Synergy", "synergy");
            if (info.Status == AuthenticationInfoStatus.Available)
            {
                return JObject.Parse(info.AuthenticationTokenAsString)["accessToken"].ToString();
            }

            return string.Empty;
        }

        internal static HttpClient CreateSynergyClient()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            HttpClient client = new HttpClient();
            client.DefaultRequestHeaders.Add("access-token", GetSynergyToken());
            return client;
        }

        private static async Task<JToken> GetJson(string resource)
        {
            using (HttpClient client = CreateSynergyClient())
            {
                HttpResponseMessage response = await client.GetAsync(ApiURL + resource);
                response.EnsureSuccessStatusCode();
                return JToken.Parse(await response.Content.ReadAsStringAsync());
            }
        }

        private static async Task<JArray> GetOrganisations()
        {
            return (JArray)await GetJson("/api/v2/profile/GetActiveOrganisations");
        }

        /// <summary>
        /// Every page of the organisation's projects. The first request asks with page size -1 and
        /// later ones with the page size the server returned.
        /// </summary>
        private static async Task<JArray> GetProjects(string slug)
        {
            var projects = new JArray();
            int pageNumber = 0, pageSize = -1;
            bool hasNext = true;
            while (hasNext)
            {
                JToken page = await GetJson($"/api/v2/organisation/{slug}/projects/Index?page={pageNumber}&pageSize={pageSize}");
                foreach (JToken item in page["items"])
                {
                    projects.Add(item);
                }

                hasNext = Convert.ToBoolean(page["hasNext"]);
                pageSize = Convert.ToInt32(page["pageSize"]);
                pageNumber = Convert.ToInt32(page["currentPage"]) + 1;
            }

            return projects;
        }

        /// <summary>The project's whole folder tree: [{id, name, children:[...]}].</summary>
        private static async Task<JArray> GetFolders(string slug, string projectId)
        {
            JToken folders = await GetJson($"/api/v2/organisation/{slug}/Documents/GetFolders?projectId={projectId}&contactId=null&staffId=null");
            return (JArray)folders["data"];
        }

        /// <summary>One page of the folder's documents: [{id, name, size, lastUpdated, folderId}].</summary>
        internal static async Task<JArray> GetDocuments(SynergyFolder folder, int skip, int top)
        {
            JToken documents = await GetJson($"/api/v2/organisation/{folder.Slug}/Documents/GetDocuments?projectId={folder.ProjectId}&folderId={folder.FolderId}&$skip={skip}&$top={top}");
            return (JArray)documents["data"];
        }

        /// <summary>
        /// Saves the document under a new folder in %TEMP%\SynergyDownloads with its own name, and
        /// returns the file's path. The caller owns the file.
        /// </summary>
        internal static async Task<string> DownloadDocument(string slug, string documentId, string fileName)
        {
            string folder = Path.Combine(Path.GetTempPath(), "SynergyDownloads", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string destinationPath = Path.Combine(folder, Path.GetFileName(fileName));
            using (HttpClient client = CreateSynergyClient())
            {
                HttpResponseMessage response = await client.GetAsync($"{ApiURL}/api/v2/organisation/{slug}/Documents/Download?documentId={documentId}");
                response.EnsureSuccessStatusCode();
                using (FileStream fs = File.Create(destinationPath))
                {
                    await response.Content.CopyToAsync(fs);
                }
            }

            return destinationPath;
        }

        /// <summary>Reads a document's last update time as UTC, in the configured format if one is set.</summary>
        internal static DateTime ParseLastUpdated(string value)
        {
            string format = UserSettings.SynergyFileLastUpdatedFormat;
            DateTimeStyles styles = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
            return string.IsNullOrEmpty(format)
                ? DateTime.Parse(value, CultureInfo.InvariantCulture, styles)
                : DateTime.ParseExact(value, format, CultureInfo.InvariantCulture, styles);
        }

        /// <summary>
        /// Resolves a location path to the organisation's slug and the project and folder ids, by
        /// name, ignoring case. A path with fewer than three names, or a name that is not found,
        /// throws.
        /// </summary>
        public static SynergyFolder GetFolderDetails(string synergyFolderPath)
        {
            string path = synergyFolderPath.StartsWith("Synergy:", StringComparison.OrdinalIgnoreCase)
                ? synergyFolderPath.Substring("Synergy:".Length)
                : synergyFolderPath;
            string[] names = path.Split(new[] { PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
            if (names.Length < 3)
            {
                throw new ArgumentException("Synergy location path is not in correct format", nameof(synergyFolderPath));
            }

            JToken organisation = Find(GetOrganisations().Result, names[0], synergyFolderPath);
            string slug = organisation["slug"].ToString();
            string projectId = Find(GetProjects(slug).Result, names[1], synergyFolderPath)["id"].ToString();

            JToken folder = null;
            JToken folders = GetFolders(slug, projectId).Result;
            foreach (string name in names.Skip(2))
            {
                folder = Find(folders, name, synergyFolderPath);
                folders = folder["children"];
            }

            return new SynergyFolder(slug, projectId, folder["id"].ToString());
        }

        private static JToken Find(JToken list, string name, string synergyFolderPath)
        {
            JToken found = (list ?? new JArray()).FirstOrDefault(item => string.Equals(item["name"].ToString(), name, StringComparison.OrdinalIgnoreCase));
            if (found == null)
            {
                throw new DirectoryNotFoundException("Synergy location not found: " + synergyFolderPath + " (" + name + ")");
            }

            return found;
        }

        /// <summary>
        /// Auto-discovery: for each project of each active organisation, the root folder named by
        /// UserSettings.SynergyEmailsFolderName, as (uid, project name, location path). The uid is
        /// made from the folder id, so a renamed folder keeps its uid.
        /// </summary>
        public static async Task<List<Tuple<string, string, string>>> GetSynergyEmailFolders()
        {
            var result = new List<Tuple<string, string, string>>();
            string emailsFolderName = UserSettings.SynergyEmailsFolderName;
            foreach (JToken organisation in await GetOrganisations())
            {
                string slug = organisation["slug"].ToString();
                string organisationName = organisation["name"].ToString();
                foreach (JToken project in await GetProjects(slug))
                {
                    string projectName = project["name"].ToString();
                    JArray folders = await GetFolders(slug, project["id"].ToString());
                    JToken folder = folders.FirstOrDefault(f => string.Equals(f["name"].ToString(), emailsFolderName, StringComparison.OrdinalIgnoreCase));
                    if (folder != null)
                    {
                        string uid = string.Format("5e4e7a1c-0d3b-4c52-9000-{0:x12}", Convert.ToInt64(folder["id"]));
                        string path = organisationName + PathSeparator + projectName + PathSeparator + folder["name"];
                        result.Add(new Tuple<string, string, string>(uid, projectName, path));
                    }
                }
            }

            return result;
        }
    }
}
