namespace ValvaRo.SharePoint.REST
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;

    using Microsoft.SharePoint.Client;
    using Newtonsoft.Json.Linq;
    using Pellenex.Diagnostics;
    using Pellenex.ValvaRo.SharePoint.Base;

    /// <summary>
    /// Files documents into SharePoint libraries through the REST API. A location is a folder URL,
    /// optionally behind the "SharePoint:" protocol prefix; on-premise sites are reached with the
    /// Windows logon, online sites with the token held in the authentication store.
    /// </summary>
    public static class Uploader
    {
        /// <summary>
        /// Uploads a file into the SharePoint folder and sets the metadata columns the library has.
        /// </summary>
        /// <returns>True when the file was stored</returns>
        public static bool Upload(string sharepointFolderPath, string sourceFilePath, string fileName, Dictionary<string, string> fields)
        {
            return Upload(sharepointFolderPath, sourceFilePath, fileName, fields, out string htmlDisplayFormUrl);
        }

        /// <summary>
        /// Uploads a file into the SharePoint folder and gives the address of the item's display form.
        /// </summary>
        public static bool Upload(string sharepointFolderPath, string sourceFilePath, string fileName, Dictionary<string, string> fields, out string htmlDisplayFormUrl)
        {
            string path = SharePointPathUtility.TrimProtocol(sharepointFolderPath).TrimEnd('*');
            string folderUrl = ResolveFolder(path, out string serverPath, true);
            return UploadFile(path, serverPath, folderUrl, sourceFilePath, fileName, fields, out htmlDisplayFormUrl);
        }

        /// <summary>
        /// Uploads a file to a Json location: the site address and the folder path below it
        /// (server-relative when it starts with '/', as a library urn does).
        /// </summary>
        public static bool Upload(string site, string folderPath, string sourceFilePath, string fileName, Dictionary<string, string> fields)
        {
            string folderUrl = folderPath.StartsWith("/") ? folderPath : global::Common.Utilities.JsonLocation.MergeStrings(Uri.UnescapeDataString(new Uri(site).AbsolutePath), folderPath);
            return UploadFile(site, site.TrimEnd('/'), folderUrl.TrimEnd('/'), sourceFilePath, fileName, fields, out string htmlDisplayFormUrl);
        }

        /// <summary>
        /// Deletes an item: a server-relative path (starting with '/') or a name inside the folder.
        /// Failures are logged and give false.
        /// </summary>
        public static bool DeleteItem(string sharepointFolderPath, string itemPath)
        {
            try
            {
                string path = SharePointPathUtility.TrimProtocol(sharepointFolderPath).TrimEnd('*');
                string folderUrl = ResolveFolder(path, out string serverPath, false);
                string fileUrl = itemPath.StartsWith("/") ? itemPath : folderUrl + "/" + itemPath;

                Authenticate(path, out ICredentials credentials, out string authTokenAsString);
                string formDigest = GetFormDigest(serverPath, credentials, authTokenAsString);
                Utilities.DeleteItem(credentials, authTokenAsString, FileUri(serverPath, fileUrl, string.Empty), formDigest);
                return true;
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("DeleteItem failed for " + itemPath, ex, ReportLevelType.Error);
                return false;
            }
        }

        /// <summary>
        /// Creates each folder of subfolder ('/' or '\' separated) below the SharePoint folder; folders
        /// that exist already are kept.
        /// </summary>
        public static void EnsureSharePointFolderExist(string sharepointFolderPath, string subfolder)
        {
            string path = SharePointPathUtility.TrimProtocol(sharepointFolderPath).TrimEnd('*');
            string folderUrl = ResolveFolder(path, out string serverPath, false);

            Authenticate(path, out ICredentials credentials, out string authTokenAsString);
            string formDigest = GetFormDigest(serverPath, credentials, authTokenAsString);
            foreach (string folder in subfolder.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                folderUrl += "/" + folder;
                Post(credentials, authTokenAsString, new Uri($"{serverPath}/_api/web/folders/add('{Utilities.GetProperDecodedPath(folderUrl)}')"), new byte[0], formDigest, false);
            }
        }

        /// <summary>
        /// When the file is in the folder already, its metadata columns are updated from fields.
        /// </summary>
        /// <returns>True when the file exists</returns>
        public static bool CheckFileExistsAndUpdateMetadata(string sharepointFolderPath, string fileName, Dictionary<string, string> fields, out string htmlDisplayFormUrl)
        {
            htmlDisplayFormUrl = string.Empty;
            string path = SharePointPathUtility.TrimProtocol(sharepointFolderPath).TrimEnd('*');
            string folderUrl = ResolveFolder(path, out string serverPath, false);

            Authenticate(path, out ICredentials credentials, out string authTokenAsString);
            try
            {
                htmlDisplayFormUrl = UpdateMetadata(credentials, authTokenAsString, serverPath, folderUrl + "/" + fileName, fields, null);
                return true;
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the site answers with the Windows logon of the current user (on-premise).
        /// </summary>
        public static bool RetrieveDataUsingNetworkCredentials(string sharepointFolderPath)
        {
            return Utilities.OnPremiseAuthentication(sharepointFolderPath);
        }

        /// <summary>
        /// Gets the token stored for the site's host; true when it is ready for use.
        /// </summary>
        public static bool RetrieveDataUsingOnlineCredentials(string sharepointFolderPath, out string sharePointAuthToken)
        {
            return UserProfile.Authenticate(sharepointFolderPath, out sharePointAuthToken);
        }

        /// <summary>
        /// Signs in with the credentials saved for the site (asking for them when none are saved).
        /// </summary>
        public static bool RetrieveDataUsingOnlineCredentials(string sharepointFolderPath, out SharePointOnlineCredentials credentials)
        {
            credentials = Manager.Login(sharepointFolderPath);
            return credentials != null;
        }

        /// <summary>
        /// Finds the site of a folder location and the folder's server-relative URL.
        /// </summary>
        private static string ResolveFolder(string path, out string serverPath, bool routePersonalShare)
        {
            Utilities.RetrieveSharePointFolderDetails(path, out serverPath, out string documentlibrary, out string folder);
            if (routePersonalShare)
            {
                Utilities.TryCorrectFolderDetailsForCrossSitePersonalShare(ref serverPath, ref documentlibrary, ref folder);
            }

            serverPath = serverPath.TrimEnd('/');
            string folderUrl = Uri.UnescapeDataString(new Uri(serverPath).AbsolutePath).TrimEnd('/') + "/" + documentlibrary.Trim('/');
            return string.IsNullOrEmpty(folder) ? folderUrl : folderUrl + "/" + folder.Trim('/');
        }

        private static bool UploadFile(string path, string serverPath, string folderUrl, string sourceFilePath, string fileName, Dictionary<string, string> fields, out string htmlDisplayFormUrl)
        {
            SharePointLogger.Instance.Log("Uploading " + fileName, folderUrl, ReportLevelType.Detail);

            Authenticate(path, out ICredentials credentials, out string authTokenAsString);
            string formDigest = GetFormDigest(serverPath, credentials, authTokenAsString);
            var addUri = new Uri($"{serverPath}/_api/web/GetFolderByServerRelativeUrl('{Utilities.GetProperDecodedPath(folderUrl)}')/Files/add(url='{Utilities.GetProperDecodedPath(fileName)}',overwrite=true)");
            JObject file = JObject.Parse(Post(credentials, authTokenAsString, addUri, File.ReadAllBytes(sourceFilePath), formDigest, false));

            htmlDisplayFormUrl = UpdateMetadata(credentials, authTokenAsString, serverPath, file["d"]["ServerRelativeUrl"].ToString(), fields, formDigest);
            return true;
        }

        /// <summary>
        /// Sets the fields that the file's list item has (matched by internal name, where a space is
        /// _x0020_) and gives the item's display form address. A missing file throws a 404 WebException.
        /// </summary>
        private static string UpdateMetadata(ICredentials credentials, string authTokenAsString, string serverPath, string fileUrl, Dictionary<string, string> fields, string formDigest)
        {
            JObject item = (JObject)JObject.Parse(Get(credentials, authTokenAsString, FileUri(serverPath, fileUrl, "/ListItemAllFields")))["d"];
            var properties = new ListItemProperties(item["__metadata"]["uri"].ToString(), item["__metadata"]["type"].ToString(), new Dictionary<string, string>());
            foreach (var field in fields ?? properties.FieldList)
            {
                string internalName = field.Key.Replace(" ", "_x0020_");
                if (item.Property(internalName) != null)
                {
                    properties.FieldList[internalName] = field.Value;
                }
            }

            if (properties.FieldList.Count > 0)
            {
                var payload = new JObject { ["__metadata"] = new JObject { ["type"] = properties.DocumentType } };
                foreach (var field in properties.FieldList)
                {
                    payload[field.Key] = field.Value;
                }

                Post(credentials, authTokenAsString, new Uri(properties.Endpoint), Encoding.UTF8.GetBytes(payload.ToString()), formDigest ?? GetFormDigest(serverPath, credentials, authTokenAsString), true);
            }

            string listId = Regex.Match(properties.Endpoint, @"Lists\(guid'([^']+)'\)", RegexOptions.IgnoreCase).Groups[1].Value;
            return $"{serverPath}/_layouts/15/listform.aspx?PageType=4&ListId={{{listId}}}&ID={item["Id"]}";
        }

        private static Uri FileUri(string serverPath, string fileUrl, string resource)
        {
            return new Uri($"{serverPath}/_api/web/GetFileByServerRelativeUrl('{Utilities.GetProperDecodedPath(fileUrl)}'){resource}");
        }

        /// <summary>
        /// On-premise sites take the Windows logon; otherwise the stored token is used, or without
        /// the credential manager the cookie of the saved credentials.
        /// </summary>
        private static void Authenticate(string path, out ICredentials credentials, out string authTokenAsString)
        {
            credentials = null;
            authTokenAsString = null;
            if (!Utilities.IsOnlineSite(path) && RetrieveDataUsingNetworkCredentials(path))
            {
                credentials = CredentialCache.DefaultCredentials;
            }
            else if (SharePointUtility.IsCredManagerEnabled)
            {
                RetrieveDataUsingOnlineCredentials(path, out authTokenAsString);
            }
            else if (RetrieveDataUsingOnlineCredentials(path, out SharePointOnlineCredentials onlineCredentials))
            {
                authTokenAsString = onlineCredentials.GetAuthenticationCookie(new Uri(path), true);
            }
        }

        private static string GetFormDigest(string serverPath, ICredentials credentials, string authTokenAsString)
        {
            return authTokenAsString != null ? Utilities.GetFormDigest(serverPath, authTokenAsString) : Utilities.GetFormDigest(serverPath, credentials);
        }

        private static string Get(ICredentials credentials, string authTokenAsString, Uri uri)
        {
            return authTokenAsString != null ? Utilities.HttpGetRequest(authTokenAsString, uri, true) : Utilities.HttpGetRequest(credentials, uri, true);
        }

        private static string Post(ICredentials credentials, string authTokenAsString, Uri uri, byte[] binary, string formDigest, bool fieldsupdate)
        {
            return authTokenAsString != null
                ? Utilities.HttpPostRequest(authTokenAsString, uri, binary, formDigest, fieldsupdate)
                : Utilities.HttpPostRequest(credentials, uri, binary, formDigest, fieldsupdate);
        }
    }
}
