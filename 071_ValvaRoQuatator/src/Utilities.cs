using Common.Registry;
using Newtonsoft.Json.Linq;
using Pellenex.Diagnostics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ValvaRo.Quatator
{
    /// <summary>
    /// Calls on the cabinet's folders and documents. Every call carries the stored Bearer token.
    /// </summary>
    public static class Utilities
    {
        #region Properties

        public static string serverPath => UserSettings.QuatatorAPIUrl.TrimEnd('/');

        private static string cabinetPath => serverPath + "/cabinet.public/instances/1";

        #endregion

        #region Public Static Methods

        /// <summary>
        /// A rejected token is reset in the store, so the next lookup asks for a new sign-in.
        /// </summary>
        public static bool VerifyResponse(HttpResponseMessage response)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                UserProfile.ResetAuthentication();
            }

            return response.IsSuccessStatusCode;
        }

        public static async Task<string> GetFolderIdFromPath(string folderPath, string accessToken)
        {
            var folder = (await GetArray(cabinetPath + "/folders", accessToken))
                .FirstOrDefault(f => string.Equals(f["Path"].ToString().Trim('\\'), folderPath.Trim('\\'), StringComparison.OrdinalIgnoreCase));

            if (folder == null)
            {
                QuatatorLogger.Instance.Log("Folder not found", folderPath, ReportLevelType.error);
                throw new DirectoryNotFoundException("Quatator folder not found: " + folderPath);
            }

            return folder["FolderId"].ToString();
        }

        /// <summary>
        /// Returns (template id, intent id) of the folder's intent named by QuatatorFolderIntentName,
        /// or null when the folder has no such intent.
        /// </summary>
        public static async Task<Tuple<string, string>> GetIntentTemplateIdFromFolderId(string folderId)
        {
            var intent = (await GetArray(string.Format("{0}/folders/{1}/intents", cabinetPath, folderId), Authenticate()))
                .FirstOrDefault(i => string.Equals(i["Name"].ToString(), UserSettings.QuatatorFolderIntentName, StringComparison.OrdinalIgnoreCase));

            return intent == null ? null : new Tuple<string, string>(intent["TemplateId"].ToString(), intent["IntentId"].ToString());
        }

        /// <summary>
        /// Documents of the folder changed after lastScannedTime.
        /// </summary>
        public static async Task<List<QuatatorItem>> GetAllDocumentsInFolder(string folderPath, DateTime lastScannedTime)
        {
            string accessToken = Authenticate();
            string folderId = await GetFolderIdFromPath(StripProtocol(folderPath), accessToken);

            return (await GetArray(string.Format("{0}/folders/{1}/documents", cabinetPath, folderId), accessToken))
                .Select(d => new QuatatorItem(d["DocId"].ToString(), d["Filename"].ToString(), folderId, (int)d["Size"], (DateTime)d["Modified"]))
                .Where(i => i.LastModifiedTime > lastScannedTime)
                .ToList();
        }

        /// <summary>
        /// Downloads the document's file into the temp folder and returns its path.
        /// </summary>
        public static async Task<string> DownloadDocument(string documentId)
        {
            string accessToken = Authenticate();

            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", ("Bearer " + accessToken));

                HttpResponseMessage documentResponse = await httpClient.GetAsync(string.Format("{0}/documents/{1}", cabinetPath, documentId));
                if (!VerifyResponse(documentResponse))
                {
                    throw new Exception("Unable to find the document: " + documentResponse.StatusCode.ToString());
                }

                string fileName = JObject.Parse(await documentResponse.Content.ReadAsStringAsync())["Filename"].ToString();

                HttpResponseMessage fileResponse = await httpClient.GetAsync(string.Format("{0}/documents/{1}/file", cabinetPath, documentId));
                if (!VerifyResponse(fileResponse))
                {
                    throw new Exception("Unable to download the document: " + fileResponse.StatusCode.ToString());
                }

                string folder = Path.Combine(Path.GetTempPath(), "QuatatorDownloads", documentId);
                Directory.CreateDirectory(folder);
                string filePath = Path.Combine(folder, fileName);
                File.WriteAllBytes(filePath, await fileResponse.Content.ReadAsByteArrayAsync());

                QuatatorLogger.Instance.Log("Downloaded document", documentId, ReportLevelType.verbose);
                return filePath;
            }
        }

        public static async Task<bool> DeleteItem(string documentId)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", ("Bearer " + Authenticate()));

                return VerifyResponse(await httpClient.DeleteAsync(string.Format("{0}/documents/{1}", cabinetPath, documentId)));
            }
        }

        /// <summary>
        /// Folders named QuatatorEmailsFolderName, one location each.
        /// </summary>
        public static async Task<List<QuatatorLocation>> GetEmailFolders()
        {
            return (await GetArray(cabinetPath + "/folders", Authenticate()))
                .Where(f => string.Equals(f["Name"].ToString(), UserSettings.QuatatorEmailsFolderName, StringComparison.OrdinalIgnoreCase))
                .Select(f => new QuatatorLocation(f["Name"].ToString(), f["FolderId"].ToString(), f["Path"].ToString(), "Quatator:" + f["Path"].ToString()))
                .ToList();
        }

        #endregion

        #region Private Static Methods

        private static string Authenticate()
        {
            UserProfile.AuthenticateFromStore(out string accessToken);

            if (string.IsNullOrEmpty(accessToken))
            {
                QuatatorLogger.Instance.Log("Unable to find authentication details", string.Empty, ReportLevelType.error);
                throw new Exception("Unable to find authentication details");
            }

            return accessToken;
        }

        private static string StripProtocol(string folderPath)
        {
            return folderPath.StartsWith("Quatator:", StringComparison.OrdinalIgnoreCase) ? folderPath.Substring("Quatator:".Length) : folderPath;
        }

        private static async Task<JArray> GetArray(string url, string accessToken)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", ("Bearer " + accessToken));

                HttpResponseMessage response = await httpClient.GetAsync(url);
                if (!VerifyResponse(response))
                {
                    QuatatorLogger.Instance.Log("Request failed", url, ReportLevelType.error);
                    throw new Exception("Request failed: " + response.StatusCode.ToString());
                }

                return JArray.Parse(await response.Content.ReadAsStringAsync());
            }
        }

        #endregion
    }
}
