/*
 * Talks to the service's HTTP API. It lists projects, lists a project's files as QeepItem objects,
 * resolves a file's download URL and fetches a file's content into memory. Every call except
 * GetLocations gets a fresh token through Authenticate inside CreateClient, which logs and throws
 * when there is no valid access token. GetLocations takes its token from the caller.
 */
namespace ValvaRo.Qeep
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using global::Common.Registry;
    using ValvaRo.Authentication;
    using Newtonsoft.Json;

    /// <summary>
    /// Utilities
    /// </summary>
    public class Utilities
    {
        #region Public Methods

        public static async Task<List<Tuple<long, string, string>>> GetLocations(string token)
        {
            Uri url = new Uri($"{UserSettings.QeepUrl}/projects");

            using (var webClient = new WebClient())
            {
                webClient.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + token);

                string response = webClient.DownloadString(url);

                // Each JSON project becomes a tuple of the id parsed as long, "code - name" and a
                // fixed label; for example, id 42, code "A1" and name "Main" give (42, "A1 -
                // Main", label).
                return (from p in JsonConvert.DeserializeObject<IEnumerable<dynamic>>(response) select new Tuple<long, string, string>(long.Parse(p.id.ToString()), $"{p.code.ToString()} - {p.name.ToString()}", "* Qeep Location * ")).ToList();
            }
        }

        public static bool Authenticate(out string token)
        {
            var source = "Qeep";
            var alias = "qeep";

            // Instatiate the authentication info
            IAuthenticationInfo authInfo = AuthenticationInfoProvider.Instance.GetAuthenticationInfo(source, alias);

            // Any status other than a valid access token counts as failure and leaves the token
            // empty.
            var success = authInfo.Status == AuthenticationInfoStatus.ValidAccessToken;

            token = success ? authInfo.AuthenticationTokenAsString : string.Empty;

            return success;
        }

        /// <summary>
        /// Files of the project changed after lastScannedTime.
        /// </summary>
        public static async Task<List<QeepItem>> GetEmails(string projectId, DateTime lastScannedTime)
        {
            using (var client = CreateClient())
            {
                var response = await client.GetAsync($"{UserSettings.QeepUrl}/projects/{projectId}/files");
                response.EnsureSuccessStatusCode();

                // The whole list is fetched and then filtered here. The comparison is strict, so a
                // file modified exactly at lastScannedTime is left out. Each entry needs id, name,
                // size, modified and downloadUrl, or the dynamic access fails.
                return (from f in JsonConvert.DeserializeObject<IEnumerable<dynamic>>(await response.Content.ReadAsStringAsync())
                        select new QeepItem { DocumentId = f.id.ToString(), ItemName = f.name.ToString(), ItemSize = (long)f.size, LastModifiedTime = (DateTime)f.modified, Downloadurl = f.downloadUrl.ToString(), FolderId = projectId })
                        .Where(i => i.LastModifiedTime > lastScannedTime).ToList();
            }
        }

        public static async Task<string> GetDownloadUrl(string documentId)
        {
            using (var client = CreateClient())
            {
                var response = await client.GetAsync($"{UserSettings.QeepUrl}/files/{documentId}");
                response.EnsureSuccessStatusCode();

                return JsonConvert.DeserializeObject<dynamic>(await response.Content.ReadAsStringAsync()).downloadUrl.ToString();
            }
        }

        /// <summary>
        /// The whole file is read into memory, so the stream stays readable after the client is gone.
        /// </summary>
        public static async Task<Stream> DownloadDocument(string url)
        {
            using (var client = CreateClient())
            {
                // The download URL is requested with the same bearer header, and a non-success
                // status throws before any bytes are read.
                var response = await client.GetAsync(url);
                response.EnsureSuccessStatusCode();

                return new MemoryStream(await response.Content.ReadAsByteArrayAsync());
            }
        }

        #endregion

        #region Private Methods

        private static HttpClient CreateClient()
        {
            // Because the client authenticates here, each request reads the token again; the
            // caller's using block disposes the client.
            if (!Authenticate(out string token))
            {
                QeepLogger.Instance.Log("Authentication not successful", string.Empty, Pellenex.Diagnostics.ReportLevelType.Minor);
                throw new Exception("Authentication not successful");
            }

            var client = new HttpClient();
            client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
            return client;
        }

        #endregion
    }
}
