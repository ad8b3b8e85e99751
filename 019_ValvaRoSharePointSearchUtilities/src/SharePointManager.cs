/*
 * Connects to SharePoint sites to list, track changes in and download .msg and .eml items. A site
 * counts as online when its URL contains sharepoint.com; other sites are treated as on-premise and
 * reached with the process's default network credentials. Most public methods first call
 * FetchUserCredentials and resolve server and folder paths through an ExtractDocumentLibraryFolder
 * overload or Utilities.RetrieveServerAndRelativeFolderPaths. They then pick an auth token or an
 * ICredentials object, based on AuthenticationUtility.IsCredManagerEnabled and the site kind,
 * before making REST or client object model calls. SynchronizeFolder fills two instance lists,
 * first the folders from a recursive walk and then the files in each, and downloads the newer
 * items. Two static dictionaries shared by all instances hold per-server login failure counters
 * and per-list counts of items written to the scan cache database.
 */
namespace ValvaRo.SharePoint.SearchUtilities
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text.RegularExpressions;
    using Cyredor.DmLib.Clr;
    using Cyredor.Search;
    using global::Common.Registry;
    using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Client.Utilities;
    using File = System.IO.File;
    using ValvaRo.Authentication;
    using ValvaRo.SharePoint.REST;
    using Pellenex.Diagnostics;
    using Pellenex.ValvaRo.SharePoint;
    using Pellenex.ValvaRo.SharePoint.Base;
    using Newtonsoft.Json.Linq;

    public class SharePointManager    {
        /// <summary>
        /// Folders gathered by BuildFoldersRecursive during SynchronizeFolder, in depth-first
        /// order, which BuildAllFilesUnderSubFolders then lists one by one. It is cleared at the
        /// start of every SynchronizeFolder call, so it holds only the latest walk.
        /// </summary>
        private IList<SharepointListItem> sharePointFoldersList = new List<SharepointListItem>();

        /// <summary>
        /// Files that SynchronizeFolder considers for download: the top folder's files first, then
        /// those of every collected subfolder. Each Concat replaces the list with a new one, so a
        /// reference taken earlier keeps the older contents.
        /// </summary>
        private IList<SharepointListItem> sharePointFilesList = new List<SharepointListItem>();

        /// <summary>
        /// Instance budget of authentication resets on 403 responses in the GetMailItemByName
        /// overloads. The post-decrement in those checks lets the values 3, 2 and 1 through. Once
        /// the value reaches 0, no further reset happens on this instance. A new SharePointManager
        /// starts again at 3.
        /// </summary>
        private int MaxSharepointAuthenticationReset = 3;

        /// <summary>
        /// Per-server login failure counters shared by all instances for the lifetime of the
        /// process, keyed by the regex-matched server prefix. AddFailureCount creates entries,
        /// ShouldContinueToLogin reads them, and only a successful credential-based online login
        /// removes one. LogCounter has to be a reference type, since its fields are assigned
        /// through the dictionary indexer.
        /// </summary>
        private static Dictionary<string, LogCounter> loginFailedLog = new Dictionary<string, LogCounter>();

        /// <summary>
        /// Maps a cache identifier to the number of list items written to the scan cache database
        /// under it so far. A key present here is what lets GetSharePointListItems serve a library
        /// from the database instead of the server. ClearCache and ClearCacheofListId remove
        /// entries, and GetSharePointListItems drops entries whose count stayed below
        /// UserSettings.SharePointScanCacheMinimum.
        /// </summary>
        private static Dictionary<string, int> sharepointItemsCache = new Dictionary<string, int>();


        public bool IsOnlineSite(Uri siteUri)        {
            if (siteUri != null && siteUri.AbsoluteUri.ToLower().IndexOf("sharepoint.com") > 0)            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Empties the in-memory map before touching the database, so no later
        /// GetSharePointListItems call finds a key whose rows are being removed. The database's own
        /// DeleteDatabase runs only when the scan cache setting is on and the file exists.
        /// DeleteCacheDatabase then removes the file whenever the earlier steps did not throw. Any
        /// exception is logged and swallowed, which can leave the map empty while the file remains.
        /// </summary>
        public static void ClearCache()        {
            try
            {
                SharePointLogger.Instance.Log("Clearing cache and deleting cache db if it exists", string.Empty, ReportLevelType.Default);
                sharepointItemsCache.Clear();

                if (UserSettings.UseSharePointScanCache &&
                    File.Exists(SharePointScanCacheDb.ScanCacheDatabasePath))
                {
                    SharePointLogger.Instance.Log("Clearing cache from db", string.Empty, ReportLevelType.Default);
                    using (var sharepointCacheDb = new SharePointScanCacheDb())
                    {
                        sharepointCacheDb.DeleteDatabase();
                    }
                }

                DeleteCacheDatabase();
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("Exception clearing cache", ex, ReportLevelType.Error);
            }
        }

        /// <summary>
        /// Deletes the file at SharePointScanCacheDb.ScanCacheDatabasePath without opening it.
        /// File.Delete does not throw for a missing file, so with no cache present only the log
        /// line is written. Other IO errors, such as the file being in use, are logged and not
        /// raised.
        /// </summary>
        public static void DeleteCacheDatabase()        {
            try
            {
                SharePointLogger.Instance.Log("Deleting sharepoint scan cache db if it exists", string.Empty, ReportLevelType.Default);
                File.Delete(SharePointScanCacheDb.ScanCacheDatabasePath);
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("Exception deleting cache db", ex, ReportLevelType.Error);
            }
        }

        /// <summary>
        /// Removes one identifier from the in-memory map and deletes its rows from the cache
        /// database. When the identifier is not in the map, the database is left as it is, so rows
        /// stored under a key the map no longer holds are not touched here.
        /// </summary>
        public static void ClearCacheofListId(string listId)        {
            if (sharepointItemsCache.ContainsKey(listId))
            {
                SharePointLogger.Instance.Log("Clearing cache of listid", listId, ReportLevelType.Default);
                sharepointItemsCache.Remove(listId);
                using (var sharepointCacheDb = new SharePointScanCacheDb())
                {
                    sharepointCacheDb.DeleteItemData(listId);
                }
            }
        }

        /// <summary>
        /// Returns a temporary file path from MMUtils.GetTemporaryFile with the given prefix and
        /// extension. Callers pass the extension with its dot, such as .eml.
        /// </summary>
        public string GetTempDownloadPath(string extension, string prefix = "SPIdx")        {
            return MMUtils.GetTemporaryFile(prefix, extension, 2, "ValvaRo");
        }

        /// <summary>
        /// Downloads one list item to a new temporary file and returns that file's path. The
        /// temporary file gets .eml when filePath ends with .eml in any casing, and .msg for every
        /// other path. With the credential manager on and an online site, the auth token string is
        /// sent; otherwise an ICredentials built from the fetched user credentials is used.
        /// </summary>
        public string DownloadFile(string serverPath, string filePath)        {
            var urlBuilder = new SharePointUrlBuilder(serverPath);
            var downloadUrl = urlBuilder.GetListItemDownloadUrl(filePath);
            var downloadUri = new Uri(downloadUrl);
            string fileName = string.Empty;

            if (filePath.EndsWith(".eml", StringComparison.OrdinalIgnoreCase))            {
                fileName = GetTempDownloadPath(".eml");
            }            else            {
                fileName = GetTempDownloadPath(".msg");
            }

            var serverUri = new Uri(serverPath);
            SharePointUserCredentials sharepointCredentials = FetchUserCredentials(serverUri);

            if (AuthenticationUtility.IsCredManagerEnabled && IsOnlineSite(serverUri))            {
                Downloader.DownloadDocument(downloadUrl, fileName, sharepointCredentials.AuthTokenAsString);
            }            else            {
                Downloader.DownloadDocument(downloadUrl, fileName, FetchSharePointCredentials(sharepointCredentials));
            }

            return fileName;
        }
        /// <summary>
        /// Downloads one named file from a SharePoint folder URL into destinationFolderPath when
        /// the server copy is newer. Returns true after a download and false when the local copy is
        /// current. A null credentials result throws AuthenticationInfoNotFoundException; the
        /// stored authentication for the folder is reset and the exception rethrown. Every other
        /// exception is logged with the download URL built so far and rethrown, so the method never
        /// returns null.
        /// </summary>
        public bool? SynchronizeFile(string folderName, string fileName, string destinationFolderPath)        {
            bool? returnValue = null;
            // The folder URL is parsed before the try, so a malformed URL throws
            // UriFormatException without any authentication reset or log entry.
            var path = new Uri(folderName);
            var hostPath = path.GetLeftPart(UriPartial.Authority);
            var serverPath = string.Empty;
            string listId = string.Empty;
            var modifiedTime = DateTime.MinValue;
            var itemPath = destinationFolderPath + @"\" + fileName;
            var downloadUrl = string.Empty;

            try
            {
                SharePointUserCredentials sharepointUserCredentials = FetchUserCredentials(path);
                if (sharepointUserCredentials == null)
                {
                    throw new AuthenticationInfoNotFoundException(folderName, "Sharepoint");
                }

                // GetMailItemByName resolves the folder again with freshly fetched credentials.
                // Through serverPath it hands back the corrected server path that the download URL
                // below is built on.
                var fileDetails = GetMailItemByName(folderName, fileName, out serverPath);
                var urlBuilder = new SharePointUrlBuilder(serverPath);

                if (File.Exists(itemPath))
                {
                    modifiedTime = File.GetLastWriteTimeUtc(destinationFolderPath + @"\" + fileName);
                }

                // The local file's last write time is the reference. A missing file compares
                // against DateTime.MinValue, so it is always downloaded.
                if (fileDetails.TimeLastModified > modifiedTime)
                {
                    downloadUrl = urlBuilder.GetListItemDownloadUrl(fileDetails.RelativeUri);

                    // The token goes only to online sites with the credential manager on.
                    // On-premise sites, and every site with the credential manager off, download
                    // with an ICredentials object.
                    if (AuthenticationUtility.IsCredManagerEnabled && IsOnlineSite(path))                    {
                        Downloader.DownloadDocument(downloadUrl, destinationFolderPath + @"\" + fileName, sharepointUserCredentials.AuthTokenAsString);
                    }                    else                    {
                        var sharepointCredentials = FetchSharePointCredentials(sharepointUserCredentials);
                        Downloader.DownloadDocument(downloadUrl, destinationFolderPath + @"\" + fileName, sharepointCredentials);
                    }

                    returnValue = true;
                }                else                {
                    returnValue = false;
                }
            }
            catch (AuthenticationInfoNotFoundException)
            {
                UserProfile.ResetAuthentication(folderName);
                throw;
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("Exception occured in Synchronizefile for url" + downloadUrl, ex, ReportLevelType.Default);
                throw ex;
            }

            return returnValue;
        }

        /// <summary>
        /// Opens the named file as a stream instead of saving it, setting fileStream and returning
        /// true on success. Paths are resolved with the overload that matches the credential kind
        /// and corrected for cross-site personal shares before the file details are looked up.
        /// Every failure is rethrown, so a caller gets either true with a stream or an exception; a
        /// WebException may first reset the stored authentication.
        /// </summary>
        public bool? GetFileStream(string folderName, string fileName, out Stream fileStream)
        {
            SharePointLogger.Instance.Log("About to download stream", string.Format("{0}", folderName + " " + fileName), ReportLevelType.Default);
            Regex replaceRegex = new Regex("Sharepoint:", RegexOptions.IgnoreCase);
            folderName = replaceRegex.Replace(folderName, string.Empty); // Fix for Mail intelligente version 5.0, files were not displaying because path had "Sharepoint//".
            bool? returnValue = null;
            var path = new Uri(folderName);
            var hostPath = path.GetLeftPart(UriPartial.Authority);
            var serverPath = string.Empty;
            string webServerRelativePath = string.Empty;

            try
            {
                SharePointUserCredentials sharepointUserCredentials = FetchUserCredentials(path);
                if (sharepointUserCredentials == null)
                {
                    throw new AuthenticationInfoNotFoundException(folderName, "Sharepoint");
                }

                // With the credential manager on, on-premise sites resolve paths with their
                // network credentials and online sites with the token; with it off, the
                // SharePointUserCredentials overload is used for both. Every non-online site is
                // resolved with the bypassCookieCache argument set to true.
                if (AuthenticationUtility.IsCredManagerEnabled)
                {
                    if (sharepointUserCredentials.IsOnPremiseSite)                    {
                        ExtractDocumentLibraryFolder(path, !IsOnlineSite(path), out webServerRelativePath, out serverPath, sharepointUserCredentials);
                    }                    else                    {
                        ExtractDocumentLibraryFolder(path, !IsOnlineSite(path), out webServerRelativePath, out serverPath, sharepointUserCredentials.AuthTokenAsString);
                    }
                }
                else                {
                    ExtractDocumentLibraryFolder(path, !IsOnlineSite(path), out webServerRelativePath, out serverPath, sharepointUserCredentials);
                }

                string listId = string.Empty;
                // Only the first ref argument, the resolved path handed to the URL builder below,
                // is read afterwards; the second ref starts empty and is not used again.
                ApplyCrossSitePersonalShareCorrection(ref webServerRelativePath, ref listId, serverPath, sharepointUserCredentials.IsOnPremiseSite);

                var urlBuilder = new SharePointUrlBuilder(webServerRelativePath);
                // The two-argument GetMailItemByName fetches credentials and resolves the folder
                // on its own, so it does not reuse the paths computed above.
                var fileDetails = GetMailItemByName(folderName, fileName);
                var modifiedTime = fileDetails.TimeLastModified;
                var downloadUrl = urlBuilder.GetListItemDownloadUrl(fileDetails.RelativeUri);
                if (AuthenticationUtility.IsCredManagerEnabled)
                {
                    if (sharepointUserCredentials.IsOnPremiseSite)
                    {
                        var sharepointCredentials = FetchSharePointCredentials(sharepointUserCredentials);
                        fileStream = Downloader.DownloadDocumentAsStream(downloadUrl, sharepointCredentials);
                    }
                    else
                    {
                        fileStream = Downloader.DownloadDocumentAsStream(downloadUrl, sharepointUserCredentials.AuthTokenAsString);
                    }
                }
                else
                {
                    var sharepointCredentials = FetchSharePointCredentials(sharepointUserCredentials);
                    fileStream = Downloader.DownloadDocumentAsStream(downloadUrl, sharepointCredentials);
                }
                returnValue = true;
            }
            catch (WebException webException)
            {
                // An authentication reset on 401 or 403 happens only with the credential manager
                // on and an online folder. In every case the original WebException is rethrown
                // after logging.
                SharePointLogger.Instance.Log("Web exception while downloading stream" + folderName, webException, ReportLevelType.Error);

                if (SharePointUtility.IsCredManagerEnabled && REST.Utilities.IsOnlineSite(folderName))
                {
                    using (WebResponse response = webException.Response)
                    {
                        HttpWebResponse httpResponse = (HttpWebResponse)response;

                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            SharePointLogger.Instance.Log("UnAuthorized. Resetting the authentication", folderName, ReportLevelType.Default);
                            UserProfile.ResetAuthentication(folderName);
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.Forbidden)        // sometimes if the user enter invalid path ....it will return forbidden so the validation fails  in these cases,better to reset the authentication
                        {
                            // This 403 path does not draw on MaxSharepointAuthenticationReset, so
                            // every forbidden root site leads to a reset while
                            // AllowSharePointForbiddenReset is on.
                            if (UserSettings.AllowSharePointForbiddenReset && Utilities.IsRootSiteForbidden(folderName))
                            {
                                SharePointLogger.Instance.Log("Rootsite Forbidden. Resetting the authentication", folderName, ReportLevelType.Default);
                                UserProfile.ResetAuthentication(folderName);
                            }
                            else
                            {
                                SharePointLogger.Instance.Log("Not resetting the authentication", folderName, ReportLevelType.Default);
                            }
                        }
                    }
                }

                throw;
            }
            catch (AuthenticationInfoNotFoundException)
            {
                throw;
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("Exception occured in GetFileStream method", ex, ReportLevelType.Error);

                throw ex;
            }

            return returnValue;
        }

        /// <summary>
        /// Mirrors the files whose server-relative URL contains .msg or .eml, under a folder URL
        /// and all of its nested subfolders, into destinationFolderPath. Returns true when at least
        /// one file was downloaded. Returns false when no files were found or when any exception
        /// other than AuthenticationInfoNotFoundException occurred. Returns null when files exist
        /// but every local copy was current. With three listed files and one newer on the server
        /// the result is true; with all three current it stays null.
        /// </summary>
        public bool? SynchronizeFolder(string fullPath, string folderName, string destinationFolderPath, DateTime lastScannedTime = default(DateTime))        {
            bool? returnValue = null;
            var serverPath = string.Empty;
            var webServerRelativePath = string.Empty;

            try
            {
                // Each call lists the folder afresh, so an earlier call's files are not taken again.
                sharePointFilesList.Clear();
                sharePointFoldersList.Clear();
                // The full path is parsed inside the try, so a malformed URL is logged and gives
                // false instead of throwing.
                var path = new Uri(fullPath);
                var hostPath = path.GetLeftPart(UriPartial.Authority);

                SharePointUserCredentials sharepointUserCredentials = FetchUserCredentials(path);
                if (sharepointUserCredentials == null)
                {
                    throw new AuthenticationInfoNotFoundException(folderName, "Sharepoint");
                }

                // On-premise sites bypass the cookie cache; online sites do not.
                bool bypassCookieCache = !IsOnlineSite(path);

                // With the credential manager on, the walk and downloads in this branch use the
                // token for online sites and network credentials for on-premise ones. The else
                // branch always works with an ICredentials object.
                if (AuthenticationUtility.IsCredManagerEnabled)                {
                    if (IsOnlineSite(path))
                    {
                        var token = sharepointUserCredentials.AuthTokenAsString;
                        // serverPath, the first out value, is the base for the file listing, the
                        // folder listing and every download URL in this branch.
                        ExtractDocumentLibraryFolder(path, bypassCookieCache, out serverPath, out webServerRelativePath, token);
                    }
                    else
                    {
                        ExtractDocumentLibraryFolder(path, bypassCookieCache, out serverPath, out webServerRelativePath, sharepointUserCredentials);
                    }

                    IList<SharepointListItem> files = new List<SharepointListItem>();
                    // The top folder's own files are listed first, with DateTime.MinValue as the
                    // scan time.
                    files = GetFilesAsList(serverPath, folderName, sharepointUserCredentials, DateTime.MinValue);
                    sharePointFilesList = sharePointFilesList.Concat(files).ToList();

                    // Only the direct subfolders are listed here. BuildFoldersRecursive then adds
                    // them, and every deeper level, to sharePointFoldersList, with one folder
                    // request per folder found.
                    var folderitems = GetAllFolders(new Uri(serverPath), folderName, sharepointUserCredentials, DateTime.MinValue);
                    BuildFoldersRecursive(new Uri(hostPath), folderitems, sharepointUserCredentials);

                    // Runs one file listing per collected folder and appends the results.
                    // sharePointFilesList ends up with the top folder's files followed by each
                    // subfolder's files, in walk order.
                    BuildAllFilesUnderSubFolders(serverPath, folderName, sharepointUserCredentials, lastScannedTime);

                    foreach (var fileget in sharePointFilesList)                    {
                        // Downloads when the local copy is missing or older than the server item,
                        // compared against the local file's last write time in UTC.
                        if (!File.Exists(destinationFolderPath + @"\" + fileget.MessageSubject) || !(fileget.TimeLastModified <= File.GetLastWriteTimeUtc(destinationFolderPath + @"\" + fileget.MessageSubject)))                        {
                            var urlBuilder = new SharePointUrlBuilder(serverPath);
                            var downloadUrl = urlBuilder.GetListItemDownloadUrl(fileget.RelativeUri);
                            // An online site holds only its auth token, as in SynchronizeFile.
                            if (IsOnlineSite(path))                            {
                                Downloader.DownloadDocument(downloadUrl, destinationFolderPath + @"\" + fileget.MessageSubject, sharepointUserCredentials.AuthTokenAsString);
                            }                            else                            {
                                var sharepointCredentials = FetchSharePointCredentials(sharepointUserCredentials);
                                Downloader.DownloadDocument(downloadUrl, destinationFolderPath + @"\" + fileget.MessageSubject, sharepointCredentials);
                            }
                            returnValue = true;
                        }
                    }

                    // A non-empty list in which nothing was newer leaves returnValue null rather
                    // than false.
                    if (sharePointFilesList != null && sharePointFilesList.Count == 0)                    {
                        returnValue = false;
                    }
                }                else                {
                    // This branch matches the one above but always downloads with an ICredentials
                    // object from FetchSharePointCredentials, whatever the site kind.
                    ExtractDocumentLibraryFolder(path, bypassCookieCache, out serverPath, out webServerRelativePath, sharepointUserCredentials);

                    IList<SharepointListItem> files = new List<SharepointListItem>();
                    files = GetFilesAsList(serverPath, folderName, sharepointUserCredentials, DateTime.MinValue);
                    sharePointFilesList = sharePointFilesList.Concat(files).ToList();

                    // For Timestamp and recursive query ...in Sharepoint2016 ,when searched with date range,eventhoug it recursivly looks in all sub folders ... some children are missed only in first level..other level searches are succeeding (with and without recursive)
                    // so get all folders recursively and try getting files from subfolders using this folder list
                    var folderitems = GetAllFolders(new Uri(serverPath), folderName, sharepointUserCredentials, DateTime.MinValue);
                    BuildFoldersRecursive(new Uri(hostPath), folderitems, sharepointUserCredentials);
                    BuildAllFilesUnderSubFolders(serverPath, folderName, sharepointUserCredentials, lastScannedTime);

                    foreach (var fileget in sharePointFilesList)                    {
                        if (!File.Exists(destinationFolderPath + @"\" + fileget.MessageSubject) || !(fileget.TimeLastModified <= File.GetLastWriteTimeUtc(destinationFolderPath + @"\" + fileget.MessageSubject)))                        {
                            var urlBuilder = new SharePointUrlBuilder(serverPath);
                            var downloadUrl = urlBuilder.GetListItemDownloadUrl(fileget.RelativeUri);
                            var sharepointCredentials = FetchSharePointCredentials(sharepointUserCredentials);
                            Downloader.DownloadDocument(downloadUrl, destinationFolderPath + @"\" + fileget.MessageSubject, sharepointCredentials);
                            returnValue = true;
                        }
                    }

                    if (sharePointFilesList != null && sharePointFilesList.Count == 0)                    {
                        returnValue = false;
                    }
                }
            }
            catch (AuthenticationInfoNotFoundException)
            {
                throw;
            }
            catch (Exception ex)
            {
                returnValue = false;
                SharePointLogger.Instance.Log("Exception occured in Synchronizefolder method", ex, ReportLevelType.Default);
            }

            return returnValue;
        }

        public string BuildSharePointUrl(string item, string fileName)        {
            string listId = string.Empty;
            string webServerRelativePath = string.Empty; //this is the path used when extracting the document from document library
            var path = new Uri(item.Replace("*", string.Empty));
            bool bypassCookieCache = false;

            if (!IsOnlineSite(path))            {
                bypassCookieCache = true;
            }

            var sharepointUserCredentials = FetchUserCredentials(path);
            if (sharepointUserCredentials == null)
            {
                throw new AuthenticationInfoNotFoundException(path.AbsoluteUri, "Sharepoint");
            }
            // The folder path output of the lookup is kept in listId. It is both the root passed
            // to the cross-site correction and the prefix checked against fileName below.
            if (AuthenticationUtility.IsCredManagerEnabled)            {
                if (IsOnlineSite(path))                {
                    ExtractDocumentLibraryFolder(path, bypassCookieCache, out webServerRelativePath, out listId, sharepointUserCredentials.AuthTokenAsString);
                }                else                {
                    ExtractDocumentLibraryFolder(path, bypassCookieCache, out webServerRelativePath, out listId, sharepointUserCredentials);
                }
            }            else            {
                ExtractDocumentLibraryFolder(path, bypassCookieCache, out webServerRelativePath, out listId, sharepointUserCredentials);
            }

            string parameter1 = string.Empty;
            ApplyCrossSitePersonalShareCorrection(ref webServerRelativePath, ref parameter1, listId, sharepointUserCredentials.IsOnPremiseSite);

            // fileName is prefixed with listId and a slash unless it already contains listId's
            // decoded form, compared case-insensitively. With listId Docs, x.msg becomes
            // Docs/x.msg, while docs/x.msg is left unchanged.
            if (fileName.ToLower().IndexOf(HttpUtility.UrlKeyValueDecode(listId).ToLower()) < 0)            {
                fileName = listId + "/" + fileName;
            }

            var downloadSiteRelativePath = ScannerSitePath.GetDownloadSiteRelativePath(webServerRelativePath, path.GetLeftPart(UriPartial.Authority), fileName);

            var urlBuilder = new SharePointUrlBuilder(webServerRelativePath);

            return urlBuilder.GetListItemDownloadUrl(downloadSiteRelativePath, fileName);
        }

        /// <summary>
        /// Resolves paths as BuildSharePointUrl does for a scanned location, using its FolderName
        /// with asterisks removed and its ItemName as the file. There is no null-credentials check
        /// here, and no listId prefix is added to the item name.
        /// </summary>
        public string BuildDownloadItemUrl(ScannedLocation item)        {
            string listId = string.Empty;
            string webServerRelativePath = string.Empty; //this is the path used when extracting the document from document library
            string absolutePath = item.FolderName;
            var path = new Uri(absolutePath.Replace("*", string.Empty));
            var sharepointUserCredentials = FetchUserCredentials(path);
            bool bypassCookieCache = false;

            if (!IsOnlineSite(path))            {
                bypassCookieCache = true;
            }

            if (AuthenticationUtility.IsCredManagerEnabled)            {
                if (IsOnlineSite(path))                {
                    ExtractDocumentLibraryFolder(path, bypassCookieCache, out webServerRelativePath, out listId, sharepointUserCredentials.AuthTokenAsString);
                }
                else                {
                    ExtractDocumentLibraryFolder(path, bypassCookieCache, out webServerRelativePath, out listId, sharepointUserCredentials);
                }
            }            else            {
                ExtractDocumentLibraryFolder(path, bypassCookieCache, out webServerRelativePath, out listId, sharepointUserCredentials);
            }

            string parameter1 = string.Empty;
            ApplyCrossSitePersonalShareCorrection(ref webServerRelativePath, ref parameter1, listId, sharepointUserCredentials.IsOnPremiseSite);

            var urlBuilder = new SharePointUrlBuilder(webServerRelativePath);
            var downloadSiteRelativePath = ScannerSitePath.GetDownloadSiteRelativePath(webServerRelativePath, path.GetLeftPart(UriPartial.Authority), item.ItemName);

            return urlBuilder.GetListItemDownloadUrl(downloadSiteRelativePath, item.ItemName);
        }

        /// <summary>
        /// Resolves credentials for a folder URL and returns null when neither the on-premise
        /// attempt nor the online attempt succeeds. A non-online URL is tried first with the
        /// process's default network credentials; on success it returns at once with
        /// IsOnPremiseSite set and no token. A failed on-premise attempt still falls through to the
        /// online attempt. Online, the credential manager mode stores only an auth token; otherwise
        /// the credential record looked up by host name is stored.
        /// </summary>
        public SharePointUserCredentials FetchUserCredentials(Uri sharepointFolderPath)        {
            SharePointUserCredentials sharepointCredentials = null;
            SharePointLogger.Instance.Log("About to fetch user credentials for on premise", string.Format("{0}", sharepointFolderPath), ReportLevelType.Default);
            bool isOnPremiseAthenticationSucceded = false;

            if (!IsOnlineSite(sharepointFolderPath))            {
                isOnPremiseAthenticationSucceded = RetrieveDataUsingNetworkCredentials(sharepointFolderPath.AbsoluteUri);
                if (isOnPremiseAthenticationSucceded)                {
                    sharepointCredentials = new SharePointUserCredentials();
                    sharepointCredentials.IsOnPremiseSite = true;
                    sharepointCredentials.UserNetworkCredentials = CredentialCache.DefaultCredentials;
                    SharePointLogger.Instance.Log("User authentication for on premise successful", string.Format("{0}", sharepointFolderPath), ReportLevelType.Default);
                    return sharepointCredentials;
                }
            }

            SharePointLogger.Instance.Log("On premise unsuccessful. Attempting online", string.Format("{0}", sharepointFolderPath), ReportLevelType.Default);
            SharePointOnlineCredentials sharepointOnlineCredentials = null;

            UserProfile.CREDENTIAL credential = new UserProfile.CREDENTIAL();
            string sharepointAuthTokenAsString = null;
            bool blnOnlineSharepointAuthenticationSucceeded = false;

            // The token overload makes a single Authenticate call; the other overload retries
            // under the per-server failure counters.
            if (AuthenticationUtility.IsCredManagerEnabled)
            {
                blnOnlineSharepointAuthenticationSucceeded = RetrieveDataUsingOnlineCredentials(sharepointFolderPath.AbsoluteUri, out sharepointAuthTokenAsString);
            }
            else
            {
                blnOnlineSharepointAuthenticationSucceeded = RetrieveDataUsingOnlineCredentials(sharepointFolderPath.AbsoluteUri, out sharepointOnlineCredentials, out credential);
            }

            if (blnOnlineSharepointAuthenticationSucceeded)            {
                if (sharepointCredentials == null)                {
                    sharepointCredentials = new SharePointUserCredentials();
                }

                if (AuthenticationUtility.IsCredManagerEnabled)
                {
                    sharepointCredentials.AuthTokenAsString = sharepointAuthTokenAsString;
                }
                else
                {
                    // In this mode the stored credential record, not the
                    // SharePointOnlineCredentials produced by the login, is what later callers
                    // turn back into online credentials.
                    sharepointCredentials.Credentials = UserProfile.GetExistingUserCredentialsByFilter(sharepointFolderPath.Host);
                }
                SharePointLogger.Instance.Log("User authentication successful", string.Format("{0}", sharepointFolderPath), ReportLevelType.Default);
            }            else            {
                SharePointLogger.Instance.Log("User authentication not successful", string.Format("{0}", sharepointFolderPath), ReportLevelType.Error);
            }

            return sharepointCredentials;
        }

        /// <summary>
        /// Returns network credentials or online credentials for a folder URL without building a
        /// SharePointUserCredentials. An on-premise URL whose check fails yields null, while a
        /// failed online login throws, so callers must handle both outcomes.
        /// </summary>
        public ICredentials FetchSharePointCredentials(Uri sharepointFolderPath)        {
            ICredentials credentials = null;

            // if the location is not an online site then make on premise authentication
            if (!IsOnlineSite(sharepointFolderPath))            {
                if (RetrieveDataUsingNetworkCredentials(sharepointFolderPath.AbsoluteUri))                {
                    SharePointLogger.Instance.Log("User authentication for on premise successful", string.Format("{0}", sharepointFolderPath), ReportLevelType.Default);
                    credentials = System.Net.CredentialCache.DefaultCredentials;
                }
            }            else            {
                SharePointLogger.Instance.Log("On premise unsuccessful. Attempting online", string.Format("{0}", sharepointFolderPath), ReportLevelType.Default);

                UserProfile.CREDENTIAL credential = new UserProfile.CREDENTIAL();
                SharePointOnlineCredentials sharePointOnlineCredentials = null;

                if (RetrieveDataUsingOnlineCredentials(sharepointFolderPath.AbsoluteUri, out sharePointOnlineCredentials, out credential))                {
                    credentials = sharePointOnlineCredentials;
                }                else                {
                    throw new Exception("Unable to authenticate user. Online authentication failed");
                }
            }

            return credentials;
        }

        /// <summary>
        /// Turns stored user credentials into an ICredentials: the process default credentials for
        /// on-premise sites, otherwise new online credentials from the stored user name and
        /// credential blob. The online branch needs Credentials to be set, which
        /// FetchUserCredentials does only when the credential manager is off.
        /// </summary>
        public ICredentials FetchSharePointCredentials(SharePointUserCredentials sharepointUserCredentials)        {
            if (sharepointUserCredentials.IsOnPremiseSite)            {
                return System.Net.CredentialCache.DefaultCredentials;
            }            else            {
                return new SharePointOnlineCredentials(sharepointUserCredentials.Credentials.UserName, Downloader.PtrToSecureString(sharepointUserCredentials.Credentials.CredentialBlob));
            }
        }

        public bool RetrieveDataUsingOnlineCredentials(string sharepointFolderPath, out string sharePointAuthToken)
        {
            var returnValue = false;
            var pattern = @"(.*)\.com";
            var match = Regex.Match(sharepointFolderPath, pattern);
            if (match.Success)
            {
                var sharepointServer = match.Value;
                if (string.IsNullOrEmpty(sharepointServer))
                {
                    SharePointLogger.Instance.Log("Display Server path is either null or empty", string.Format("{0}", sharepointFolderPath), ReportLevelType.Error);
                    throw new ArgumentException("Display Server path is either null or empty", sharepointFolderPath);
                }

                returnValue = UserProfile.Authenticate(sharepointFolderPath, out sharePointAuthToken);
                if (returnValue)
                {
                    return returnValue;
                }

                SharePointLogger.Instance.Log("Login failed", string.Format("{0}", sharepointServer), ReportLevelType.Warning);
            }
            else
            {
                sharePointAuthToken = null;
                SharePointLogger.Instance.Log("Server path match Regex failed", string.Format("{0}", sharepointFolderPath), ReportLevelType.Error);
            }

            return returnValue;
        }

        /// <summary>
        /// Credential-based online login that retries under the static failure counters. Each false
        /// result from Authenticate adds one login failure, and the loop repeats while both
        /// counters stay under Utilities.CredentialsRequestLimtPerServerPath; with a limit of N, a
        /// server gets at most N attempts in one call. A URL without .com logs and returns false
        /// without trying.
        /// </summary>
        public bool RetrieveDataUsingOnlineCredentials(string sharepointFolderPath, out SharePointOnlineCredentials credentials, out UserProfile.CREDENTIAL credential)
        {
            var returnValue = false;
            credentials = null;
            credential = new UserProfile.CREDENTIAL();

            var pattern = @"(.*)\.com";
            var match = Regex.Match(sharepointFolderPath, pattern);
            if (match.Success)
            {
                var sharepointServer = match.Value;
                if (string.IsNullOrEmpty(sharepointServer))
                {
                    SharePointLogger.Instance.Log("Display Server path is either null or empty", string.Format("{0}", sharepointFolderPath), ReportLevelType.Error);
                    throw new ArgumentException("Display Server path is either null or empty", sharepointFolderPath);
                }

                // The counters live in a static dictionary and a successful login clears them. Once
                // a server hits the limit, later calls in this process skip the login.
                do
                {
                    if (ShouldContinueToLogin(sharepointServer))
                    {
                        try
                        {
                            returnValue = UserProfile.Authenticate(sharepointFolderPath, sharepointServer, out credentials);
                            if (returnValue)
                            {
                                loginFailedLog.Remove(sharepointServer);
                                return returnValue;
                            }

                            SharePointLogger.Instance.Log("Login failed", string.Format("{0}", sharepointServer), ReportLevelType.Warning);
                            AddFailureCount(sharepointServer, true, 1);
                        }
                        catch (Exception)
                        {
                            // Adding the full limit makes ShouldContinueToLogin false at once for
                            // this server, so an exception counts the same as reaching the cancel
                            // limit. The exception is still rethrown to the caller.
                            AddFailureCount(sharepointServer, false, Utilities.CredentialsRequestLimtPerServerPath);
                            throw;
                        }
                    }
                    else
                    {
                        SharePointLogger.Instance.Log("Login attempts excceded", string.Format("{0}", sharepointFolderPath), ReportLevelType.Warning);
                    }

                    if (returnValue)
                    {
                        break;
                    }
                }
                while (ShouldContinueToLogin(sharepointServer));
            }
            else
            {
                SharePointLogger.Instance.Log("Server path match Regex failed", string.Format("{0}", sharepointFolderPath), ReportLevelType.Error);
            }

            return returnValue;
        }

        /// <summary>
        /// Checks on-premise access with two calls using the process's default credentials: an HTTP
        /// GET on the folder, then a server and folder path lookup. True means both returned
        /// without throwing; any exception inside the try is logged and gives false. The Uri built
        /// before the try is outside it, so a malformed URL throws UriFormatException to the caller
        /// instead of returning false.
        /// </summary>
        public bool RetrieveDataUsingNetworkCredentials(string sharepointFolderPath)        {
            SharePointLogger.Instance.Log("About to  fetch credentials. Url provided is: ", string.Format("{0}", sharepointFolderPath), ReportLevelType.Default);
            var returnVal = false;
            var uri = new Uri(sharepointFolderPath);
            System.Net.ICredentials credentials = System.Net.CredentialCache.DefaultCredentials;
            var pattern = @"(.*)\.com";
            var match = Regex.Match(sharepointFolderPath, pattern);
            var serverPath = match.Value;

            try            {
                if (credentials != null)                {
                    var folderPath = new Uri(sharepointFolderPath);
                    Utilities.HttpGetRequest(credentials, folderPath, true);
                    var serverPathToWebSite = string.Empty;
                    var folderPathToWebSite = string.Empty;
                    var listId = string.Empty;

                    REST.Utilities.RetrieveServerAndRelativeFolderPaths(sharepointFolderPath, credentials, true, out serverPathToWebSite, out folderPathToWebSite, out listId);
                    returnVal = true;
                }
            }
            catch (Exception ex)            {
                SharePointLogger.Instance.Log("Error authenticating using ", string.Format("{0}", sharepointFolderPath + ex.ToString() + ex.StackTrace), ReportLevelType.Error);
                return false;
            }

            return returnVal;
        }

        /// <summary>
        /// Lists the .eml and .msg items under documentLibraryRelativePath in one list, through the
        /// list-items REST endpoint and its odata.nextLink pages, or from the scan cache database
        /// when that list is already cached. A first request fetches the list's Id and ItemCount,
        /// which replace the listId argument and decide the cache key. Pages are cached only for
        /// lists with at least UserSettings.SharePointScanCacheMinimum items. The finally block
        /// discards the cache entry when the call failed or the count written stays under that
        /// minimum.
        /// </summary>
        public IList<SharepointListItem> GetSharePointListItems(string serverPath, string documentLibraryRelativePath, string listId, SharePointUserCredentials sharePointCredentials)        {
            string cacheIdentifier = listId;
            var tryFinallyFlag = false;
            try
            {
                SharePointLogger.Instance.Log("Getting sharepoint list items of: " + documentLibraryRelativePath, listId, ReportLevelType.Default);
                SharepointHttpClient sp = null;
                // ScannerSitePath.BuildGetListUrl gives the list metadata URL from which Id and
                // ItemCount are read.
                string getListUrl = ScannerSitePath.BuildGetListUrl(serverPath, documentLibraryRelativePath);

                if (AuthenticationUtility.IsCredManagerEnabled)
                {
                    sp = new SharepointHttpClient(new Uri(getListUrl), sharePointCredentials.AuthTokenAsString, FormatType.Json);
                }
                else
                {
                    // this function won't get called for onpremise user as currently we are not supporting on premise users to download and rescan libraries above 5000 items .
                    SharePointOnlineCredentials credentials = new SharePointOnlineCredentials(sharePointCredentials.Credentials.UserName, Downloader.PtrToSecureString(sharePointCredentials.Credentials.CredentialBlob));

                    sp = new SharepointHttpClient(new Uri(getListUrl), credentials, FormatType.Json);
                }

                int itemCount = 0;
                using (SharepointHttpClient sharepoint2 = sp)
                {
                    JObject jsonObject;
                    // With both the credential manager and EnableSharepointHttpRest on, the
                    // request goes through Utilities.HttpGetRequestNoMetadata and the client built
                    // above is only disposed; otherwise the client runs the request.
                    if (AuthenticationUtility.IsCredManagerEnabled && UserSettings.EnableSharepointHttpRest)
                    {
                        jsonObject = JObject.Parse(Utilities.HttpGetRequestNoMetadata(sharePointCredentials.AuthTokenAsString, new Uri(getListUrl)));
                    }
                    else
                    {
                        jsonObject = sharepoint2.ExecuteJson(getListUrl);
                    }

                    // The server's Id overwrites the listId argument. int.Parse throws if
                    // ItemCount is not an integer, and the finally block then clears any cache
                    // entry still keyed by the original listId argument.
                    listId = (jsonObject["Id"]).ToString();
                    itemCount = int.Parse((jsonObject["ItemCount"]).ToString());
                    SharePointLogger.Instance.Log("Retrieved listid again" + listId, itemCount.ToString(), ReportLevelType.Default);
                }

                // With UseServerSharepointCache, the key is the server path followed directly by
                // the list Id, so the same list Id on two servers gets separate entries; otherwise
                // the list Id alone is the key.
                if (UserSettings.UseServerSharepointCache)
                {
                    cacheIdentifier = serverPath + listId;
                }
                else
                {
                    cacheIdentifier = listId;
                }

                // A hit returns the pages stored under the key without calling the list-items
                // endpoint. The flag is set first, so the finally block keeps the entry unless its
                // stored count is below the minimum.
                if (UserSettings.UseSharePointScanCache &&
                    sharepointItemsCache.ContainsKey(cacheIdentifier))
                {
                    tryFinallyFlag = true;
                    SharePointLogger.Instance.Log("Extracting messages from scanner cache", documentLibraryRelativePath, ReportLevelType.Default);
                    return ExtractMessagesFromCache(documentLibraryRelativePath, cacheIdentifier);
                }

                // Only the five fields read below are requested. With
                // EnableSharePointScanTopParameter, a chunk setting of 2000 appends &$top=2000,
                // which sets the page size the nextLink paging then follows.
                string urlWithListId = serverPath + "/_api/web/lists('" + listId + "')/Items?$select=FileSizeDisplay,FileDirRef,FileRef,FileLeafRef,Modified";

                if (UserSettings.EnableSharePointScanTopParameter)
                {
                    string topParam = string.Format("&$top={0}", UserSettings.SharePointScannerItemsChunk);
                    urlWithListId += topParam;
                }

                SharePointLogger.Instance.Log("List items url", urlWithListId, ReportLevelType.Default);

                if (AuthenticationUtility.IsCredManagerEnabled)
                {
                    sp = new SharepointHttpClient(new Uri(urlWithListId), sharePointCredentials.AuthTokenAsString, FormatType.Json);
                }
                else
                {
                    // this function won't get called for onpremise user as currently we are not supporting on premise users to download and rescan libraries above 5000 items .
                    SharePointOnlineCredentials credentials = new SharePointOnlineCredentials(sharePointCredentials.Credentials.UserName, Downloader.PtrToSecureString(sharePointCredentials.Credentials.CredentialBlob));
                    sp = new SharepointHttpClient(new Uri(urlWithListId), credentials, FormatType.Json);
                }

                IList<SharepointListItem> sharePointListItems = new List<SharepointListItem>();
                JToken odataNextLinkAttribute = null;

                using (SharepointHttpClient sharepoint2 = sp)
                {
                    SharePointLogger.Instance.Profile();
                    JObject jsonObject;
                    if (AuthenticationUtility.IsCredManagerEnabled && UserSettings.EnableSharepointHttpRest)
                    {
                        jsonObject = JObject.Parse(Utilities.HttpGetRequestNoMetadata(sharePointCredentials.AuthTokenAsString, new Uri(urlWithListId)));
                    }
                    else
                    {
                        jsonObject = sharepoint2.ExecuteJson(urlWithListId);
                    }

                    SharePointLogger.Instance.Profile();
                    // A response without a value array throws here, before anything is cached or
                    // collected.
                    var jsonResults = jsonObject["value"].ToList();

                    // The first page is cached only when the whole list, by ItemCount, reaches the
                    // minimum. The map records this page's count, and ExtractListItems adds later
                    // pages' counts under the same key. The early return above means a cached key
                    // never reaches this Add, which would throw on a duplicate.
                    if (UserSettings.UseSharePointScanCache &&
                        itemCount >= UserSettings.SharePointScanCacheMinimum)
                    {
                        SharePointLogger.Instance.Log("Adding to scan cache db", cacheIdentifier, ReportLevelType.Default);
                        sharepointItemsCache.Add(cacheIdentifier, jsonResults.Count);
                        using (var sharepointCacheDb = new SharePointScanCacheDb())
                        {
                            sharepointCacheDb.setItemData(cacheIdentifier, jsonObject["value"].ToString());
                        }
                    }

                    foreach (JToken token2 in jsonResults)
                    {
                        SharepointListItem messageItem = new SharepointListItem();
                        var filename = token2["FileLeafRef"].ToString();
                        var folderPath = token2["FileDirRef"].ToString().ToLower();
                        var documentLibPath = documentLibraryRelativePath;

                        // folder path comes from sharepoint with a / in the beginning and doc lib path is having / at the end . it fails to see the sub-items
                        if (folderPath.StartsWith("/") && !documentLibPath.StartsWith("/"))
                        {
                            // Gives the library path the leading slash that FileDirRef values
                            // carry, so the containment test below compares like with like.
                            documentLibPath = "/" + documentLibraryRelativePath;
                        }

                        if (!folderPath.EndsWith("/"))
                        {
                            folderPath = folderPath + "/";
                        }

                        if (!documentLibPath.EndsWith("/"))
                        {
                            documentLibPath = documentLibPath + "/";
                        }

                        // There can be more than one item in the library . but we need it only for iterest
                        // this step is required for ondedrive share where it return all items in the folder when user is given access to the subfolder alone..
                        // hence the search should be limited to items inside the given folder , not all items at any folders under specified folder
                        if (WebUtility.UrlDecode(folderPath).ToLower().IndexOf(WebUtility.UrlDecode(documentLibPath).ToLower()) >= 0)                        {
                            // Items reach this point when their folder path contains the
                            // normalized library path after URL decoding and lower-casing. For
                            // library Docs/Mail and FileDirRef /sites/a/Docs/Mail, the paths
                            // compare as /sites/a/docs/mail/ and /docs/mail/, so the item is kept.
                            // The name test then keeps names containing .eml or .msg anywhere, in
                            // any casing.
                            if (filename.ToLower().IndexOf(".eml") >= 0 || filename.ToLower().IndexOf(".msg") >= 0)                            {
                                messageItem.MessageSubject = token2["FileLeafRef"].ToString();
                                messageItem.RelativeUri = token2["FileRef"].ToString();

                                // With SharepointLastModifiedTimeAssumeUniversal on, a Modified
                                // value without an offset is taken as UTC, so 10:00 stays 10:00.
                                // With it off, DateTime.Parse leaves the value Unspecified and
                                // ToUniversalTime treats it as local time, so on a UTC+2 machine
                                // 10:00 becomes 08:00. A value ending in Z gives the same UTC time
                                // either way.
                                if (UserSettings.SharepointLastModifiedTimeAssumeUniversal)
                {
                    var mt=DateTime.Parse(token2["Modified"].ToString());
                    if (mt.Kind == DateTimeKind.Unspecified)
                    {
                        // if parse failed ..locating as unspecified kind..
                        mt = DateTime.SpecifyKind(mt,DateTimeKind.Utc);
                    }
                    messageItem.TimeLastModified = mt.ToUniversalTime();
                }
                else
                                {
                                    messageItem.TimeLastModified = DateTime.Parse(token2["Modified"].ToString()).ToUniversalTime();
                                }

                                int length = 0;
                                // A FileSizeDisplay value that is not a plain integer leaves the
                                // length at 0 instead of failing the scan.
                                int.TryParse(token2["FileSizeDisplay"].ToString(), out length);
                                messageItem.Length = length;

                                sharePointListItems.Add(messageItem);
                            }
                        }
                    }

                    // The next-page link is read before the client is disposed; a missing
                    // attribute ends paging at once.
                    odataNextLinkAttribute = jsonObject["odata.nextLink"];
                }

                string nextPage = string.Empty;
                if (odataNextLinkAttribute != null)                {
                    nextPage = odataNextLinkAttribute.ToString();
                }

                // Each ExtractListItems call fetches one page, appends its matching items to the
                // same list and returns the next link, or an empty string after the last page.
                while (!string.IsNullOrEmpty(nextPage))                {
                    nextPage = ExtractListItems(cacheIdentifier, nextPage, sharePointListItems, sharePointCredentials, documentLibraryRelativePath);
                }

                tryFinallyFlag = true;

                return sharePointListItems;
            }
            finally
            {
                // Runs on every exit, including the cached return and exceptions. With a minimum
                // of 5000, a 6000-item list read in pages of 2000 ends with a count of 6000 and is
                // kept. An exception on the second page leaves a count of 2000 and the flag false,
                // so both the map entry and its database rows are removed.
                if (UserSettings.UseSharePointScanCache)
                {
                    if (!tryFinallyFlag ||
                        (sharepointItemsCache.ContainsKey(cacheIdentifier) &&
                        sharepointItemsCache[cacheIdentifier] < UserSettings.SharePointScanCacheMinimum))
                    {
                        ClearCacheofListId(cacheIdentifier);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches one page from nextUrl, appends its .eml and .msg items under
        /// documentLibraryRelativePath to sharePointListItems, and returns the following page's
        /// link, or an empty string when there is none. A page is written to the cache, and its
        /// count added, only when the first page created the cache entry, so an uncached list stays
        /// uncached across all its pages.
        /// </summary>
        private string ExtractListItems(string cacheIdentifier, string nextUrl, IList<SharepointListItem> sharePointListItems, SharePointUserCredentials sharePointUserCredentials, string documentLibraryRelativePath)        {
            SharepointHttpClient sharepoint = null;
            Uri nextPageUri = new Uri(nextUrl);

            if (AuthenticationUtility.IsCredManagerEnabled)
            {
                sharepoint = new SharepointHttpClient(nextPageUri, sharePointUserCredentials.AuthTokenAsString, FormatType.Json);
            }
            else
            {
                SharePointOnlineCredentials credentials = new SharePointOnlineCredentials(sharePointUserCredentials.Credentials.UserName, Downloader.PtrToSecureString(sharePointUserCredentials.Credentials.CredentialBlob));
                sharepoint = new SharepointHttpClient(nextPageUri, credentials, FormatType.Json);
            }

            JToken odataNextLinkAttribute = null;

            using (sharepoint)
            {
                JObject jsonObject;
                if (AuthenticationUtility.IsCredManagerEnabled && UserSettings.EnableSharepointHttpRest)
                {
                    jsonObject = JObject.Parse(Utilities.HttpGetRequestNoMetadata(sharePointUserCredentials.AuthTokenAsString, new Uri(nextUrl)));
                }
                else
                {
                    jsonObject = sharepoint.ExecuteJson(nextUrl);
                }

                SharePointLogger.Instance.Profile();
                var jsonResults = jsonObject["value"].ToList();

                if (UserSettings.UseSharePointScanCache &&
                    sharepointItemsCache.ContainsKey(cacheIdentifier))
                {
                    sharepointItemsCache[cacheIdentifier] += jsonResults.Count;
                    using (var sharepointCacheDb = new SharePointScanCacheDb())
                    {
                        sharepointCacheDb.setItemData(cacheIdentifier, jsonObject["value"].ToString());
                    }
                }

                foreach (JToken token2 in jsonResults)
                {
                    var filename = token2["FileLeafRef"].ToString();
                    var folderPath = token2["FileDirRef"].ToString().ToLower();
                    var documentLibPath = documentLibraryRelativePath;

                    // folder path comes from sharepoint with a / in the beginning and doc lib path is having / at the end . it fails to see the sub-items
                    if (folderPath.StartsWith("/") && !documentLibPath.StartsWith("/"))
                    {
                        documentLibPath = "/" + documentLibraryRelativePath;
                    }

                    if (!folderPath.EndsWith("/"))
                    {
                        folderPath = folderPath + "/";
                    }

                    if (!documentLibPath.EndsWith("/"))
                    {
                        documentLibPath = documentLibPath + "/";
                    }

                    // There can be more than one item in the library . but we need it only for iterest
                    // this step is required for ondedrive share where it return all items in the folder when user is given access to the subfolder alone..
                    // hence the search should be limited to items inside the given folder , not all items at any folders under specified folder
                    if (WebUtility.UrlDecode(folderPath).ToLower().IndexOf(WebUtility.UrlDecode(documentLibPath).ToLower()) >= 0)                    {
                        if (filename.ToLower().IndexOf(".eml") >= 0 || filename.ToLower().IndexOf(".msg") >= 0)                        {
                            SharepointListItem messageItem = new SharepointListItem();
                            messageItem.MessageSubject = token2["FileLeafRef"].ToString();
                            messageItem.RelativeUri = token2["FileRef"].ToString();
                            // As on the first page, the SharepointLastModifiedTimeAssumeUniversal
                            // setting takes a Modified value without an offset as UTC.
                            var modified = DateTime.Parse(token2["Modified"].ToString());
                            messageItem.TimeLastModified = (UserSettings.SharepointLastModifiedTimeAssumeUniversal && modified.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(modified, DateTimeKind.Utc) : modified).ToUniversalTime();

                            int length = 0;
                            int.TryParse(token2["FileSizeDisplay"].ToString(), out length);
                            messageItem.Length = length;

                            sharePointListItems.Add(messageItem);
                        }
                    }
                }

                odataNextLinkAttribute = jsonObject["odata.nextLink"];
            }

            // An absent odata.nextLink ends the caller's paging loop through the empty string
            // returned below.
            if (odataNextLinkAttribute != null)            {
                return odataNextLinkAttribute.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Rebuilds the item list from cached pages without any network call. Each stored string is
        /// one page's value array, parsed and filtered with the same folder and extension rules as
        /// the live path. The Modified value is converted with DateTime.Parse and ToUniversalTime
        /// only, so a value without an offset is read as local time.
        /// </summary>
        private static IList<SharepointListItem> ExtractMessagesFromCache(string documentLibraryRelativePath, string cacheIdentifier)        {
            List<SharepointListItem> sharePointListItems = new List<SharepointListItem>();
            using (var sharepointCacheDb = new SharePointScanCacheDb())
            {
                foreach (string cachedValue in sharepointCacheDb.getItemData(cacheIdentifier))
                {
                    foreach (JToken token2 in JArray.Parse(cachedValue))
                    {
                        var filename = token2["FileLeafRef"].ToString();
                        var folderPath = token2["FileDirRef"].ToString().ToLower();
                        var documentLibPath = documentLibraryRelativePath;

                        // folder path comes from sharepoint with a / in the beginning and doc lib path is having / at the end . it fails to see the sub-items
                        if (folderPath.StartsWith("/") && !documentLibPath.StartsWith("/"))
                        {
                            documentLibPath = "/" + documentLibraryRelativePath;
                        }

                        if (!folderPath.EndsWith("/"))
                        {
                            folderPath = folderPath + "/";
                        }

                        if (!documentLibPath.EndsWith("/"))
                        {
                            documentLibPath = documentLibPath + "/";
                        }

                        // There can be more than one item in the library . but we need it only for iterest
                        // this step is required for ondedrive share where it return all items in the folder when user is given access to the subfolder alone..
                        // hence the search should be limited to items inside the given folder , not all items at any folders under specified folder
                        if (WebUtility.UrlDecode(folderPath).ToLower().IndexOf(WebUtility.UrlDecode(documentLibPath).ToLower()) >= 0)
                        {
                            if (filename.ToLower().IndexOf(".eml") >= 0 || filename.ToLower().IndexOf(".msg") >= 0)
                            {
                                SharepointListItem messageItem = new SharepointListItem();
                                messageItem.MessageSubject = token2["FileLeafRef"].ToString();
                                messageItem.RelativeUri = token2["FileRef"].ToString();
                                messageItem.TimeLastModified = DateTime.Parse(token2["Modified"].ToString()).ToUniversalTime();

                                int length = 0;
                                int.TryParse(token2["FileSizeDisplay"].ToString(), out length);
                                messageItem.Length = length;

                                sharePointListItems.Add(messageItem);
                            }
                        }
                    }
                }

                return sharePointListItems;
            }
        }

        /// <summary>
        /// Resolves server and folder paths for a library URL with an auth token; the list Id that
        /// the lookup also yields is discarded.
        /// </summary>
        public void ExtractDocumentLibraryFolder(Uri documentLibraryUri, bool bypassCookieCache, out string serverPath, out string folderPath, string authTokenAsString)        {
            string listId = string.Empty;
            Utilities.RetrieveServerAndRelativeFolderPaths(documentLibraryUri.AbsoluteUri, authTokenAsString, bypassCookieCache, out serverPath, out folderPath, out listId);
        }

        /// <summary>
        /// Same lookup with an ICredentials built from the stored user credentials: the process
        /// default credentials on-premise, otherwise online credentials from the stored user name
        /// and blob. The online branch needs Credentials to be set on the user credentials.
        /// </summary>
        public void ExtractDocumentLibraryFolder(Uri documentLibraryUri, bool bypassCookieCache, out string serverPath, out string folderPath, SharePointUserCredentials sharePointCredentials)        {
            string listId = string.Empty;
            ICredentials credential = null;

            if (sharePointCredentials.IsOnPremiseSite)            {
                credential = CredentialCache.DefaultCredentials;
            }            else            {
                credential = new SharePointOnlineCredentials(sharePointCredentials.Credentials.UserName, Downloader.PtrToSecureString(sharePointCredentials.Credentials.CredentialBlob));
            }

            Utilities.RetrieveServerAndRelativeFolderPaths(documentLibraryUri.AbsoluteUri, credential, bypassCookieCache, out serverPath, out folderPath, out listId);
        }

        /// <summary>
        /// Variant that also returns the web server-relative path, passing the token straight to
        /// the lookup.
        /// </summary>
        public void ExtractDocumentLibraryFolder(Uri documentLibraryUri, bool bypassCookieCache, out string serverPath, out string folderPath, out string webServerRelativePath, string authTokenAsString)        {
            Utilities.RetrieveServerAndRelativeFolderPaths(documentLibraryUri.AbsoluteUri, authTokenAsString, bypassCookieCache, out serverPath, out folderPath, out webServerRelativePath);
        }

        /// <summary>
        /// Variant that returns the web server-relative path and the list Id as well, using a
        /// token.
        /// </summary>
        public void ExtractDocumentLibraryFolder(Uri documentLibraryUri, bool bypassCookieCache, out string serverPath, out string folderPath, out string webServerRelativePath, out string listId, string authTokenAsString)        {
            Utilities.RetrieveServerAndRelativeFolderPaths(documentLibraryUri.AbsoluteUri, authTokenAsString, bypassCookieCache, out serverPath, out folderPath, out webServerRelativePath, out listId);
        }

        /// <summary>
        /// Variant that returns the web server-relative path, with the ICredentials chosen as in
        /// the two-path credentials overload.
        /// </summary>
        public void ExtractDocumentLibraryFolder(Uri documentLibraryUri, bool bypassCookieCache, out string serverPath, out string folderPath, out string webServerRelativePath, SharePointUserCredentials sharePointCredentials)        {
            ICredentials credential = null;

            if (sharePointCredentials.IsOnPremiseSite)            {
                credential = CredentialCache.DefaultCredentials;
            }            else            {
                credential = new SharePointOnlineCredentials(sharePointCredentials.Credentials.UserName, Downloader.PtrToSecureString(sharePointCredentials.Credentials.CredentialBlob));
            }

            Utilities.RetrieveServerAndRelativeFolderPaths(documentLibraryUri.AbsoluteUri, credential, bypassCookieCache, out serverPath, out folderPath, out webServerRelativePath);
        }

        /// <summary>
        /// Asks ScannerSitePath whether the path is a personal share reached across sites. If so,
        /// it replaces both ref values with the corrected pair and logs the change. When no
        /// correction applies, both ref values stay exactly as passed in, so a caller can pass a
        /// throwaway variable as the second ref.
        /// </summary>
        internal static void ApplyCrossSitePersonalShareCorrection(ref string serverPath, ref string webServerRelativePath, string rootFolderPath, bool isOnPremiseSite)        {
            string correctedServerPath = string.Empty;
            string correctedWebServerRelativePath = string.Empty;

            if (ScannerSitePath.TryCorrectCrossSitePersonalShare(serverPath, rootFolderPath, isOnPremiseSite, out correctedServerPath, out correctedWebServerRelativePath))
            {
                SharePointLogger.Instance.Log("Corrected server path for cross-site OneDrive share", serverPath + " -> " + correctedServerPath, ReportLevelType.Default);
                serverPath = correctedServerPath;
                webServerRelativePath = correctedWebServerRelativePath;
            }
        }

        public IList<SharepointListItem> GetDeletedItems(string locationPath, DateTime lastScannedTime)        {
            List<SharepointListItem> messageItemsInrecycleBin = new List<SharepointListItem>();
            try
            {
                var serverPath = string.Empty;
                var webServerRelativePath = string.Empty;
                Uri path = new Uri(locationPath);
                bool bypassCookieCache = !IsOnlineSite(path);

                SharePointUserCredentials sharepointCredentials = FetchUserCredentials(path);
                string url;
                // With the credential manager on, the client uses the token for online sites and
                // the stored network credentials for on-premise ones.
                if (AuthenticationUtility.IsCredManagerEnabled)
                {
                    ExtractDocumentLibraryFolder(path, bypassCookieCache, out serverPath, out webServerRelativePath, sharepointCredentials.AuthTokenAsString);

                    url = new SharePointUrlBuilder(serverPath).GetQueryForDeletedItems(lastScannedTime);

                    SharepointHttpClient sp = null;
                    if (IsOnlineSite(path))
                    {
                        sp = new SharepointHttpClient(new Uri(url), sharepointCredentials.AuthTokenAsString);
                    }
                    else
                    {
                        sp = new SharepointHttpClient(new Uri(url), sharepointCredentials.UserNetworkCredentials);
                    }

                    using (sp)
                    {
                        var result = sp.ExecuteJson(url);
                        // A response without d.results throws, and the outer catch then returns an
                        // empty list.
                        var jsonResults = result["d"]["results"].ToList();

                        foreach (var item in jsonResults)
                        {
                            string fileWithDirectory = webServerRelativePath;
                            string fileName = item["Title"].Value<string>();
                            if (fileName.IndexOf(".msg", StringComparison.InvariantCultureIgnoreCase) >= 0 || fileName.IndexOf(".eml", StringComparison.InvariantCultureIgnoreCase) >= 0)
                            {
                                if (item["DirNamePath"] != null && (item["DirNamePath"]["DecodedUrl"] != null) && (item["DirNamePath"]["DecodedUrl"].Value<string>() != null))
                                {
                                    fileWithDirectory = item["DirNamePath"]["DecodedUrl"].Value<string>();
                                }
                                else if (item["DirName"] != null)
                                {
                                    fileWithDirectory = item["DirName"].ToString();
                                }

                                // Value<DateTime>() throws when DeletedDate cannot be read as a
                                // date, and the outer catch turns that into a partial result.
                                DateTime deletedDate = item["DeletedDate"].Value<DateTime>();
                                Uri pathOfRemovedItem = new Uri(path.Scheme + "://" + path.Host + "/" + fileWithDirectory + "/" + fileName);

                                SharepointListItem sharepointListItem = new SharepointListItem();
                                sharepointListItem.RelativeUri = fileWithDirectory;
                                sharepointListItem.MessageSubject = fileName;
                                sharepointListItem.Uri = pathOfRemovedItem.ToString();
                                sharepointListItem.TimeLastModified = deletedDate;

                                messageItemsInrecycleBin.Add(sharepointListItem);
                            }
                        }
                    }
                }
                else
                {
                    // Without the credential manager, the ICredentials are fetched before path
                    // resolution and reused for the recycle-bin request.
                    ICredentials credentials = FetchSharePointCredentials(sharepointCredentials);
                    ExtractDocumentLibraryFolder(path, bypassCookieCache, out serverPath, out webServerRelativePath, sharepointCredentials);
                    url = new SharePointUrlBuilder(serverPath).GetQueryForDeletedItems(lastScannedTime);
                    using (var sharepoint = new SharepointHttpClient(new Uri(url), credentials))
                    {
                        var result = sharepoint.ExecuteJson(url);
                        var jsonResults = result["d"]["results"].ToList();

                        foreach (var item in jsonResults)
                        {
                            string fileWithDirectory = webServerRelativePath;
                            string fileName = item["Title"].Value<string>();
                            // As in the branch above, both .msg and .eml recycle-bin entries are
                            // reported.
                            if (fileName.IndexOf(".msg", StringComparison.InvariantCultureIgnoreCase) >= 0 || fileName.IndexOf(".eml", StringComparison.InvariantCultureIgnoreCase) >= 0)
                            {
                                if (item["DirNamePath"] != null && (item["DirNamePath"]["DecodedUrl"] != null) && (item["DirNamePath"]["DecodedUrl"].Value<string>() != null))
                                {
                                    fileWithDirectory = item["DirNamePath"]["DecodedUrl"].Value<string>();
                                }
                                else if (item["DirName"] != null)
                                {
                                    fileWithDirectory = item["DirName"].ToString();
                                }

                                DateTime deletedDate = item["DeletedDate"].Value<DateTime>();
                                Uri pathOfRemovedItem = new Uri(path.Scheme + "://" + path.Host + "/" + fileWithDirectory + "/" + fileName);

                                SharepointListItem sharepointListItem = new SharepointListItem();
                                sharepointListItem.RelativeUri = fileWithDirectory;
                                sharepointListItem.MessageSubject = fileName;
                                sharepointListItem.Uri = pathOfRemovedItem.ToString();
                                sharepointListItem.TimeLastModified = deletedDate;

                                messageItemsInrecycleBin.Add(sharepointListItem);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log(string.Format("Exception occured while getting deleted items {0}", locationPath), ex, ReportLevelType.Error);
            }

            return messageItemsInrecycleBin;
        }

        /// <summary>
        /// Returns the direct subfolders of folderPath under hostUri, each with its metadata,
        /// server-relative URL in RelativeUri, name in MessageSubject and last-modified time.
        /// On-premise sites get the builder's on-premise form of the folders URL. A WebException is
        /// rethrown, after a 401 has reset the stored authentication. Any other exception is logged
        /// and the folders read so far are returned.
        /// </summary>
        public IList<SharepointListItem> GetAllFolders(Uri hostUri, string folderPath, SharePointUserCredentials userCredentials, DateTime lastScannedTime)        {
            var folders = new List<SharepointListItem>();
            Uri folderGetUri = null;
            try
            {
                var currentSite = hostUri.Host;
                string accessToken = null;
                SharePointUrlBuilder urlBuilder = new SharePointUrlBuilder(hostUri.AbsoluteUri);
                ICredentials credentials = null;

                if (AuthenticationUtility.IsCredManagerEnabled)
                {
                    if (IsOnlineSite(hostUri))                    {
                        accessToken = userCredentials.AuthTokenAsString;
                    }
                }
                else                {
                    credentials = FetchSharePointCredentials(userCredentials);
                }

                if (userCredentials.IsOnPremiseSite)
                {
                    folderGetUri = new Uri(urlBuilder.GetFoldersUrl(folderPath, true));
                }
                else
                {
                    folderGetUri = new Uri(urlBuilder.GetFoldersUrl(folderPath));
                }

                // With the credential manager on, BuildHttpClient picks network credentials or the
                // token from IsOnPremiseSite; otherwise the client uses the ICredentials fetched
                // above.
                if (AuthenticationUtility.IsCredManagerEnabled)
                {
                    using (var sharepoint = BuildHttpClient(folderGetUri, userCredentials))
                    {
                        var getFolderUrl = folderGetUri.OriginalString;
                        var result = sharepoint.ExecuteJson(getFolderUrl);

                        var jsonResults = result["d"]["Folders"]["results"].ToList();

                        foreach (var item in jsonResults)
                        {
                            DateTime modifiedTime = Convert.ToDateTime(item["TimeLastModified"]);
                            SharepointListItem sharepointListItem = new SharepointListItem();

                            // The __metadata object is deserialized into the SharepointListItem
                            // that is returned, replacing the instance created just above; the
                            // fields set after this line overwrite what came from the metadata.
                            sharepointListItem = item["__metadata"].ToObject<SharepointListItem>();
                            sharepointListItem.RelativeUri = item["ServerRelativeUrl"].ToString();
                            sharepointListItem.MessageSubject = item["Name"].ToString();
                            sharepointListItem.TimeLastModified = modifiedTime;
                            folders.Add(sharepointListItem);
                        }
                    }
                }
                else
                {
                    using (var sharepoint = new SharepointHttpClient(folderGetUri, credentials))
                    {
                        var getFolderUrl = folderGetUri.OriginalString;
                        var result = sharepoint.ExecuteJson(getFolderUrl);

                        var jsonResults = result["d"]["Folders"]["results"].ToList();

                        foreach (var item in jsonResults)
                        {
                            DateTime modifiedTime = Convert.ToDateTime(item["TimeLastModified"]);
                            SharepointListItem sharepointListItem = new SharepointListItem();

                            sharepointListItem = item["__metadata"].ToObject<SharepointListItem>();
                            sharepointListItem.RelativeUri = item["ServerRelativeUrl"].ToString();
                            sharepointListItem.MessageSubject = item["Name"].ToString();
                            sharepointListItem.TimeLastModified = modifiedTime;
                            folders.Add(sharepointListItem);
                        }
                    }
                }
            }
            catch (WebException webEx)
            {
                // webEx.Response is disposed here before the rethrow; only a 401 leads to a reset.
                using (WebResponse response = webEx.Response)
                {
                    var httpResponse = (HttpWebResponse)response;
                    if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        SharePointLogger.Instance.Log("UnAuthorized exception occured for location" + folderPath, webEx, ReportLevelType.Default);
                        UserProfile.ResetAuthentication(folderPath);
                    }
                }

                throw webEx;
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("Error occured getting folders for url " + folderGetUri, ex, ReportLevelType.Default);
            }

            return folders;
        }

        /// <summary>
        /// Lists the .msg and .eml files in the folder at folderUrl after the URL builder attaches
        /// its folder filter, in on-premise or online form. Any failure is logged and the items
        /// added before it are returned, which is an empty list when the request itself failed.
        /// </summary>
        public IList<SharepointListItem> GetMailsAsList(string folderUrl, SharePointUserCredentials userCredentials, DateTime lastScannedTime)        {
            IList<SharepointListItem> messageItemsCollection = new List<SharepointListItem>();
            try
            {
                SharePointUrlBuilder urlBuilder = new SharePointUrlBuilder(new Uri(folderUrl));
                folderUrl = urlBuilder.AttachFolderFilter(userCredentials.IsOnPremiseSite).GetConstructedUrl();

                if (AuthenticationUtility.IsCredManagerEnabled)
                {
                    SharepointHttpClient sharepoint = null;
                    // On-premise sites get the process default credentials; online ones get the
                    // token.
                    if (userCredentials.IsOnPremiseSite)                    {
                        ICredentials credentials = FetchSharePointCredentials(userCredentials);
                        sharepoint = new SharepointHttpClient(new Uri(folderUrl), credentials);
                    }
                    else                    {
                        sharepoint = new SharepointHttpClient(new Uri(folderUrl), userCredentials.AuthTokenAsString);
                    }

                    using (sharepoint)
                    {
                        var result = sharepoint.ExecuteJson(folderUrl);
                        ExtractMailItemsFromJsonObject(result, lastScannedTime, ref messageItemsCollection);
                    }
                }
                else
                {
                    ICredentials credentials = FetchSharePointCredentials(userCredentials);
                    using (var sharepoint = new SharepointHttpClient(new Uri(folderUrl), credentials))
                    {
                        var result = sharepoint.ExecuteJson(folderUrl);
                        ExtractMailItemsFromJsonObject(result, lastScannedTime, ref messageItemsCollection);
                    }
                }
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("Error accessing the folder " + string.Format("{0}", folderUrl), ex, ReportLevelType.Error);
            }

            return messageItemsCollection;
        }

        /// <summary>
        /// Same listing built from a host and a folder name; on-premise sites use the builder's
        /// on-premise folder form. Both AttachFolderName calls here pass true, while GetFilesAsList
        /// passes false.
        /// </summary>
        public IList<SharepointListItem> GetMailsAsList(string hostName, string folderName, SharePointUserCredentials userCredentials, DateTime lastScannedTime)        {
            IList<SharepointListItem> messageItemsCollection = new List<SharepointListItem>();
            try
            {
                var urlBuilder = new SharePointUrlBuilder(hostName);
                if (userCredentials.IsOnPremiseSite)
                {
                    urlBuilder.AttachFolderNameForOnPremiseSite(folderName, true);
                }
                else
                {
                    urlBuilder.AttachFolderName(folderName, true);
                }

                var folderUrl = urlBuilder.GetListItemUrl();

                if (AuthenticationUtility.IsCredManagerEnabled)
                {
                    if (userCredentials.IsOnPremiseSite)
                    {
                        ICredentials credentials = FetchSharePointCredentials(userCredentials);
                        using (var sharepoint = new SharepointHttpClient(new Uri(folderUrl), credentials))
                        {
                            var result = sharepoint.ExecuteJson(folderUrl);
                            ExtractMailItemsFromJsonObject(result, lastScannedTime, ref messageItemsCollection);
                        }
                    }
                    else
                    {
                        using (var sharepoint = new SharepointHttpClient(new Uri(folderUrl), userCredentials.AuthTokenAsString))
                        {
                            var result = sharepoint.ExecuteJson(folderUrl);
                            ExtractMailItemsFromJsonObject(result, lastScannedTime, ref messageItemsCollection);
                        }
                    }
                }
                else
                {
                    ICredentials credentials = FetchSharePointCredentials(userCredentials);
                    using (var sharepoint = new SharepointHttpClient(new Uri(folderUrl), credentials))
                    {
                        var result = sharepoint.ExecuteJson(folderUrl);
                        ExtractMailItemsFromJsonObject(result, lastScannedTime, ref messageItemsCollection);
                    }
                }
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("Error accessing the folder " + string.Format("{0}", folderName), ex, ReportLevelType.Error);
            }

            return messageItemsCollection;
        }

        /// <summary>
        /// Lists the .msg and .eml files in one folder for SynchronizeFolder and its subfolder
        /// pass. Failures are logged and whatever was added before them is returned, so one
        /// unreadable folder does not stop the folder walk.
        /// </summary>
        public IList<SharepointListItem> GetFilesAsList(string hostName, string folderName, SharePointUserCredentials userCredentials, DateTime lastScannedTime)        {
            IList<SharepointListItem> messageItemsCollection = new List<SharepointListItem>();
            try
            {
                var urlBuilder = new SharePointUrlBuilder(hostName);
                urlBuilder.AttachFolderName(folderName, false);

                var folderUrl = urlBuilder.GetListItemUrl();

                if (AuthenticationUtility.IsCredManagerEnabled)
                {
                    using (var sharepoint = BuildHttpClient(new Uri(folderUrl), userCredentials))
                    {
                        var result = sharepoint.ExecuteJson(folderUrl);
                        ExtractMailItemsFromJsonObject(result, lastScannedTime, ref messageItemsCollection);
                    }
                }
                else
                {
                    ICredentials credentials = FetchSharePointCredentials(userCredentials);
                    using (var sharepoint = new SharepointHttpClient(new Uri(folderUrl), credentials))
                    {
                        var result = sharepoint.ExecuteJson(folderUrl);
                        ExtractMailItemsFromJsonObject(result, lastScannedTime, ref messageItemsCollection);
                    }
                }
            }
            catch (Exception ex)
            {
                SharePointLogger.Instance.Log("Error accessing the folder " + string.Format("{0}", folderName), ex, ReportLevelType.Error);
            }

            return messageItemsCollection;
        }

        /// <summary>
        /// Looks up one file in a folder and returns it with its server-relative URI, length and
        /// last-modified time, passing out the corrected server path used for the lookup. Online
        /// sites resolve paths with the token or online credentials; on-premise sites use default
        /// credentials and bypass the cookie cache. The cross-site personal share correction is
        /// then applied. A WebException may reset authentication before it is rethrown, and every
        /// exception propagates.
        /// </summary>
        public SharepointListItem GetMailItemByName(string folderPath, string emailName, out string serverPath)        {
            var url = string.Empty;
            try
            {
                SharepointListItem mailItem = new SharepointListItem();
                Uri path = new Uri(folderPath);
                // Query and fragment are cut off, so credentials are fetched for the folder path
                // alone.
                string uri = path.GetLeftPart(UriPartial.Path);

                var serverRelativePathOfFolder = string.Empty;
                var relativePathOfFolder = string.Empty;
                var webServerRelativePath = string.Empty;

                // gets here after library login..give the user credentials
                SharePointUserCredentials sharepointUserCredentials = FetchUserCredentials(new Uri(uri));
                ICredentials credentials = null;
                bool isOnlineSite = IsOnlineSite(path);
                if (isOnlineSite)
                {
                    if (AuthenticationUtility.IsCredManagerEnabled)
                    {
                        Utilities.RetrieveServerAndRelativeFolderPaths(folderPath, sharepointUserCredentials.AuthTokenAsString, false, out serverRelativePathOfFolder, out relativePathOfFolder, out webServerRelativePath);
                    }
                    else
                    {
                        credentials = new SharePointOnlineCredentials(sharepointUserCredentials.Credentials.UserName, Downloader.PtrToSecureString(sharepointUserCredentials.Credentials.CredentialBlob));
                        Utilities.RetrieveServerAndRelativeFolderPaths(folderPath, credentials, false, out serverRelativePathOfFolder, out relativePathOfFolder, out webServerRelativePath);
                    }
                }
                else
                {
                    credentials = System.Net.CredentialCache.DefaultCredentials;

                    // for onpremise user
                    Utilities.RetrieveServerAndRelativeFolderPaths(folderPath, credentials, true, out serverRelativePathOfFolder, out relativePathOfFolder, out webServerRelativePath);
                }

                // The negation of isOnlineSite is the on-premise flag, so the correction and the
                // file-details URL treat every host without sharepoint.com as on-premise.
                ApplyCrossSitePersonalShareCorrection(ref serverRelativePathOfFolder, ref webServerRelativePath, relativePathOfFolder, !isOnlineSite);

                serverPath = serverRelativePathOfFolder;

                var urlBuilder = new SharePointUrlBuilder(serverRelativePathOfFolder);
                var fileName = serverRelativePathOfFolder.Replace(new Uri(serverRelativePathOfFolder).GetLeftPart(UriPartial.Authority), string.Empty);
                url = urlBuilder.GetFileDetailsUrl(webServerRelativePath, relativePathOfFolder, emailName, !isOnlineSite);

                if (AuthenticationUtility.IsCredManagerEnabled)
                {
                    JObject jsonResults;
                    if (UserSettings.EnableSharepointHttpRest)
                    {
                        // With EnableSharepointHttpRest, the token request goes through
                        // Utilities.HttpGetRequest; otherwise BuildHttpClient picks the client's
                        // authentication from IsOnPremiseSite.
                        jsonResults = JObject.Parse(Utilities.HttpGetRequest(sharepointUserCredentials.AuthTokenAsString, new Uri(url), false));
                    }
                    else
                    {
                        using (var sharepoint = BuildHttpClient(new Uri(url), sharepointUserCredentials))
                        {
                            jsonResults = sharepoint.ExecuteJson(url);
                        }
                    }

                    // The web path is dropped when the folder path already contains it, so it is
                    // not repeated. With web path sites/a and folder sites/a/Docs the URI is
                    // /sites/a/Docs/x.msg; with folder Docs it is /sites/a + /Docs/x.msg, also
                    // /sites/a/Docs/x.msg. An empty web path always matches, since every string
                    // contains the empty string.
                    if (WebUtility.UrlDecode(relativePathOfFolder).IndexOf(WebUtility.UrlDecode(webServerRelativePath), StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        webServerRelativePath = string.Empty;
                    }

                    if (webServerRelativePath != string.Empty)
                    {
                        if (!webServerRelativePath.StartsWith("/"))
                        {
                            webServerRelativePath = "/" + webServerRelativePath;
                        }

                        mailItem.RelativeUri = webServerRelativePath + "/" + relativePathOfFolder + "/" + jsonResults["d"]["Name"].ToString();
                    }
                    else
                    {
                        mailItem.RelativeUri = "/" + relativePathOfFolder + "/" + jsonResults["d"]["Name"].ToString();
                    }

                    // Convert turns a missing Length into 0 and a missing TimeLastModified into
                    // DateTime.MinValue, since both treat a null object that way.
                    mailItem.Length = Convert.ToInt64(jsonResults["d"]["Length"]);
                    mailItem.TimeLastModified = Convert.ToDateTime(jsonResults["d"]["TimeLastModified"]);
                }
                else
                {
                    using (var sharepoint = new SharepointHttpClient(new Uri(url), credentials))
                    {
                        var jsonResults = sharepoint.ExecuteJson(url);
                        if (WebUtility.UrlDecode(relativePathOfFolder).IndexOf(WebUtility.UrlDecode(webServerRelativePath), StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            webServerRelativePath = string.Empty;
                        }

                        if (webServerRelativePath != string.Empty)
                        {
                            if (!webServerRelativePath.StartsWith("/"))
                            {
                                webServerRelativePath = "/" + webServerRelativePath;
                            }

                            mailItem.RelativeUri = webServerRelativePath + "/" + relativePathOfFolder + "/" + jsonResults["d"]["Name"].ToString();
                        }
                        else
                        {
                            mailItem.RelativeUri = "/" + relativePathOfFolder + "/" + jsonResults["d"]["Name"].ToString();
                        }

                        mailItem.Length = Convert.ToInt64(jsonResults["d"]["Length"]);
                        mailItem.TimeLastModified = Convert.ToDateTime(jsonResults["d"]["TimeLastModified"]);
                    }
                }

                return mailItem;
            }
            catch (WebException ex)            {
                // Only online folders with the credential manager on can reset authentication
                // here. On 403, the reset also needs the forbidden-reset setting, a forbidden root
                // site and a remaining reset budget.
                if (SharePointUtility.IsCredManagerEnabled && REST.Utilities.IsOnlineSite(folderPath))
                {
                    using (WebResponse response = ex.Response)
                    {
                        HttpWebResponse httpResponse = (HttpWebResponse)response;

                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            SharePointLogger.Instance.Log("UnAuthorized. Resetting the authentication", folderPath, ReportLevelType.Default);
                            UserProfile.ResetAuthentication(folderPath);
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.Forbidden)
                        {
                            // Only a reset that is taken uses up one of the three resets on this
                            // instance.
                            if (UserSettings.AllowSharePointForbiddenReset && Utilities.IsRootSiteForbidden(folderPath) && MaxSharepointAuthenticationReset-- > 0)
                            {
                                // The logged count is the value after the decrement, so the three
                                // allowed resets log 2, 1 and 0.
                                SharePointLogger.Instance.Log("Rootsite Forbidden. Resetting the authentication: " + MaxSharepointAuthenticationReset.ToString(), folderPath, ReportLevelType.Default);
                                UserProfile.ResetAuthentication(folderPath);
                            }
                            else
                            {
                                SharePointLogger.Instance.Log("Not resetting the authentication", folderPath, ReportLevelType.Default);
                            }
                        }
                    }
                }

                throw;
            }            catch (Exception ex)            {
                SharePointLogger.Instance.Log("Error getting mail item details" + string.Format("{0}", url), ex, ReportLevelType.Error);
                throw;
            }
        }

        /// <summary>
        /// Same lookup as the overload with serverPath, without handing the path out. In the
        /// credential manager mode, the ServerRelativeUrl from the response becomes the item's URI
        /// when present, and only otherwise is the URI composed from the web and folder paths.
        /// </summary>
        public SharepointListItem GetMailItemByName(string folderPath, string emailName)        {
            var url = string.Empty;
            try
            {
                SharepointListItem mailItem = new SharepointListItem();
                Uri path = new Uri(folderPath);
                string uri = path.GetLeftPart(UriPartial.Path);

                var serverRelativePathOfFolder = string.Empty;
                var relativePathOfFolder = string.Empty;
                var webServerRelativePath = string.Empty;

                //// gets here after library login..give the user credentials
                SharePointUserCredentials sharepointUserCredentials = FetchUserCredentials(new Uri(uri));
                ICredentials credentials = null;
                bool isOnlineSite = IsOnlineSite(path);
                if (isOnlineSite)
                {
                    if (AuthenticationUtility.IsCredManagerEnabled)
                    {
                        Utilities.RetrieveServerAndRelativeFolderPaths(folderPath, sharepointUserCredentials.AuthTokenAsString, false, out serverRelativePathOfFolder, out relativePathOfFolder, out webServerRelativePath);
                    }
                    else
                    {
                        credentials = new SharePointOnlineCredentials(sharepointUserCredentials.Credentials.UserName, Downloader.PtrToSecureString(sharepointUserCredentials.Credentials.CredentialBlob));
                        Utilities.RetrieveServerAndRelativeFolderPaths(folderPath, credentials, false, out serverRelativePathOfFolder, out relativePathOfFolder, out webServerRelativePath);
                    }
                }
                else
                {
                    credentials = System.Net.CredentialCache.DefaultCredentials;

                    //// for onpremise user
                    Utilities.RetrieveServerAndRelativeFolderPaths(folderPath, credentials, true, out serverRelativePathOfFolder, out relativePathOfFolder, out webServerRelativePath);
                }

                ApplyCrossSitePersonalShareCorrection(ref serverRelativePathOfFolder, ref webServerRelativePath, relativePathOfFolder, !isOnlineSite);

                var urlBuilder = new SharePointUrlBuilder(serverRelativePathOfFolder);
                var fileName = serverRelativePathOfFolder.Replace(new Uri(serverRelativePathOfFolder).GetLeftPart(UriPartial.Authority), string.Empty);
                url = urlBuilder.GetFileDetailsUrl(webServerRelativePath, relativePathOfFolder, emailName, !isOnlineSite);

                if (AuthenticationUtility.IsCredManagerEnabled)
                {
                    JObject jsonResults;
                    if (UserSettings.EnableSharepointHttpRest)
                    {
                        jsonResults = JObject.Parse(Utilities.HttpGetRequest(sharepointUserCredentials.AuthTokenAsString, new Uri(url), false));
                    }
                    else
                    {
                        using (var sharepoint = BuildHttpClient(new Uri(url), sharepointUserCredentials))
                        {
                            jsonResults = sharepoint.ExecuteJson(url);
                        }
                    }

                    // The folder path gets a leading slash, checked after URL decoding, so %2FDocs
                    // is left as it is and Docs becomes /Docs.
                    relativePathOfFolder = EnsurePrefixSlashExists(relativePathOfFolder);
                    mailItem.RelativeUri = jsonResults["d"]["ServerRelativeUrl"] == null ? null : jsonResults["d"]["ServerRelativeUrl"].ToString();

                    if (mailItem.RelativeUri == null)
                    {
                        if (WebUtility.UrlDecode(relativePathOfFolder).IndexOf(WebUtility.UrlDecode(webServerRelativePath), StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            webServerRelativePath = string.Empty;
                        }
                        else if (!webServerRelativePath.StartsWith("/") && !webServerRelativePath.ToUpper().StartsWith("%2F"))
                        {
                            webServerRelativePath = "/" + webServerRelativePath;
                        }

                        // The folder path already starts with a slash here, so none is added
                        // between the parts: web path sites/a, not contained in /Docs, gives
                        // /sites/a + /Docs + /x.msg. A web path starting with %2F in either case
                        // counts as already slashed.
                        mailItem.RelativeUri = webServerRelativePath + relativePathOfFolder + "/" + jsonResults["d"]["Name"].ToString();
                    }

                    mailItem.Length = Convert.ToInt64(jsonResults["d"]["Length"]);
                    mailItem.TimeLastModified = Convert.ToDateTime(jsonResults["d"]["TimeLastModified"]);
                }
                else
                {
                    using (var sharepoint = new SharepointHttpClient(new Uri(url), credentials))
                    {
                        var jsonResults = sharepoint.ExecuteJson(url);
                        // Same rule as the credential manager branch of the other overload: the
                        // web path is dropped when the decoded folder path contains it.
                        if (WebUtility.UrlDecode(relativePathOfFolder).IndexOf(WebUtility.UrlDecode(webServerRelativePath), StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            webServerRelativePath = string.Empty;
                        }

                        if (webServerRelativePath != string.Empty)
                        {
                            if (!webServerRelativePath.StartsWith("/"))
                            {
                                webServerRelativePath = "/" + webServerRelativePath;
                            }

                            mailItem.RelativeUri = webServerRelativePath + "/" + EnsurePrefixSlashExists(relativePathOfFolder) + "/" + jsonResults["d"]["Name"].ToString();
                        }
                        else
                        {
                            mailItem.RelativeUri = "/" + EnsurePrefixSlashExists(relativePathOfFolder) + "/" + jsonResults["d"]["Name"].ToString();
                        }

                        mailItem.Length = Convert.ToInt64(jsonResults["d"]["Length"]);
                        mailItem.TimeLastModified = Convert.ToDateTime(jsonResults["d"]["TimeLastModified"]);
                    }
                }

                return mailItem;
            }            catch (WebException ex)            {
                if (SharePointUtility.IsCredManagerEnabled && REST.Utilities.IsOnlineSite(folderPath))
                {
                    using (WebResponse response = ex.Response)
                    {
                        HttpWebResponse httpResponse = (HttpWebResponse)response;

                        if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            SharePointLogger.Instance.Log("UnAuthorized. Resetting the authentication", folderPath, ReportLevelType.Default);
                            UserProfile.ResetAuthentication(folderPath);
                        }
                        else if (httpResponse.StatusCode == HttpStatusCode.Forbidden)
                        {
                            if (UserSettings.AllowSharePointForbiddenReset && Utilities.IsRootSiteForbidden(folderPath) && MaxSharepointAuthenticationReset-- > 0)
                            {
                                SharePointLogger.Instance.Log("Rootsite Forbidden. Resetting the authentication: " + MaxSharepointAuthenticationReset.ToString(), folderPath, ReportLevelType.Default);
                                UserProfile.ResetAuthentication(folderPath);
                            }
                            else
                            {
                                SharePointLogger.Instance.Log("Not resetting the authentication", folderPath, ReportLevelType.Default);
                            }
                        }
                    }
                }

                throw;
            }
            catch (Exception ex)            {
                SharePointLogger.Instance.Log("Error getting mail item details" + string.Format("{0}", url), ex, ReportLevelType.Error);
                throw;
            }
        }

        /// <summary>
        /// Collects .msg and .eml items added or updated since lastScannedTime across the lists of
        /// the web at rootSitePath, using client object model change queries. Online sites in the
        /// credential manager mode send the token as the Cookie header on every request; otherwise
        /// the context gets an ICredentials. Each list takes one query and each changed item two
        /// more round trips, so cost grows with the number of changes. Only ServerException is
        /// caught and logged; other exceptions, including a malformed rootSitePath, reach the
        /// caller.
        /// </summary>
        public IList<SharepointListItem> GetChangesFromLocation(string rootSitePath, string rootFolder, SharePointUserCredentials userCredentials, DateTime lastScannedTime)        {
            var modifiedItemsCollection = new List<SharepointListItem>();
            IList<string> changedCollections = null;
            try
            {
                SharePointLogger.Instance.Log("About to get changes for location " + string.Format("{0}", rootFolder), rootFolder, ReportLevelType.Default);
                Uri uri = new Uri(rootSitePath);
                // A leading Lists/ is removed before the builder formats the folder name, so
                // Lists/Mail becomes Mail.
                if (rootFolder.StartsWith("Lists/"))
                {
                    rootFolder = rootFolder.Replace("Lists/", string.Empty);
                }

                SharePointUrlBuilder urlBuilder = new SharePointUrlBuilder(rootSitePath);
                rootFolder = urlBuilder.GetFormattedChangeQueryFolder(rootFolder);

                ClientContext clientContext = new ClientContext(rootSitePath);
                string token = string.Empty;

                if (AuthenticationUtility.IsCredManagerEnabled)
                {
                    if (IsOnlineSite(uri))
                    {
                        // The handler runs for every request the context executes, so each query
                        // below carries the token.
                        clientContext.ExecutingWebRequest += delegate (object sender, WebRequestEventArgs e)
                        {
                            e.WebRequestExecutor.WebRequest.Headers[HttpRequestHeader.Cookie] = userCredentials.AuthTokenAsString;
                        };
                    }
                    else
                    {
                        ICredentials credentials = FetchSharePointCredentials(userCredentials);
                        clientContext.Credentials = credentials;
                    }

                    clientContext.ExecuteQuery();
                }
                else
                {
                    clientContext.Credentials = FetchSharePointCredentials(userCredentials);
                    clientContext.ExecuteQuery();
                }

                var lists = clientContext.Web.Lists;
                // LoadQuery returns every list of the web, so the change scan covers all of them
                // rather than only rootFolder's list.
                var affectedLists = clientContext.LoadQuery(lists);
                clientContext.ExecuteQuery();
                changedCollections = new List<string>();

                foreach (List list in affectedLists)
                {
                    changedCollections.Add(list.Title);

                    // create query
                    ChangeQuery changeQuery = new ChangeQuery(false, false);
                    changeQuery.Item = true;
                    changeQuery.Add = true;
                    changeQuery.Update = true;

                    changeQuery.ChangeTokenStart = new ChangeToken();

                    // The start token is built from the list's Id and lastScannedTime in ticks, so
                    // the starting point follows lastScannedTime for each list.
                    changeQuery.ChangeTokenStart.StringValue = string.Format("1;3;{0};{1};-1", list.Id.ToString(), lastScannedTime.Ticks.ToString());

                    // Get changes
                    var changes = list.GetChanges(changeQuery);
                    clientContext.Load(changes);

                    clientContext.ExecuteQuery();

                    foreach (Microsoft.SharePoint.Client.Change change in changes)
                    {
                        if (change is Microsoft.SharePoint.Client.ChangeItem)
                        {
                            var changeItem = (Microsoft.SharePoint.Client.ChangeItem)change;
                            var changeType = change.ChangeType;
                            var item = list.GetItemById(changeItem.ItemId);
                            clientContext.Load(item);
                            clientContext.ExecuteQuery();

                            // Items are deduplicated by file name alone. A second change to the
                            // same file is skipped, and so is a different file with the same name
                            // in another folder.
                            if (modifiedItemsCollection.Any(alreadyIdentifiedChanges => alreadyIdentifiedChanges.MessageSubject == item.FieldValues["FileLeafRef"].ToString()) == false)
                            {
                                // The item's fields were loaded above, before the check read its
                                // file name; they are read again here.
                                if (item.FieldValues == null || item.FieldValues.Count > 0)
                                {
                                    clientContext.Load(item);
                                    clientContext.ExecuteQuery();
                                    // The file type is tested on FileRef containing .msg or .eml
                                    // anywhere. The modified time comes from Last_x0020_Modified
                                    // converted to UTC and the size from File_x0020_Size.
                                    // long.Parse throws if the size is not an integer, and that
                                    // exception propagates past the ServerException catch.
                                    if (item.FieldValues.Count > 0 && (item.FieldValues["FileRef"].ToString().ToLower().IndexOf(".msg") >= 0 || item.FieldValues["FileRef"].ToString().ToLower().IndexOf(".eml") >= 0))
                                    {
                                        SharepointListItem sharepointListItem = new SharepointListItem();
                                        sharepointListItem.RelativeUri = item.FieldValues["FileRef"].ToString();
                                        sharepointListItem.MessageSubject = item.FieldValues["FileLeafRef"].ToString();
                                        sharepointListItem.TimeLastModified = Convert.ToDateTime(item.FieldValues["Last_x0020_Modified"].ToString()).ToUniversalTime();
                                        sharepointListItem.Length = long.Parse(item.FieldValues["File_x0020_Size"].ToString());
                                        modifiedItemsCollection.Add(sharepointListItem);
                                    }
                                }
                            }
                        }
                        else if (change is ChangeList)
                        {
                            var changeList = change as ChangeList;
                            var listTitle = changeList.Title;
                        }
                    }
                }

                SharePointLogger.Instance.Log("Total changes for rescanned location ", modifiedItemsCollection.Count.ToString(), ReportLevelType.Default);
            }
            catch (ServerException serverEx)
            {
                SharePointLogger.Instance.Log("Exception while getting changes for location" + rootFolder, serverEx, ReportLevelType.Error);
            }

            return modifiedItemsCollection;
        }

        /// <summary>
        /// Forwards to REST.Uploader.DeleteItem and returns its result.
        /// </summary>
        public static bool DeleteItem(string sharepointFolderPath, string sharepointItemName)        {
            return REST.Uploader.DeleteItem(sharepointFolderPath, sharepointItemName);
        }

        /// <summary>
        /// Copies a null-terminated UTF-16 string from unmanaged memory into a read-only
        /// SecureString, reading two bytes per character until a zero character. The pointer must
        /// point to such a string.
        /// </summary>
        private static SecureString PtrToSecureString(System.IntPtr p)        {
            var ss = new SecureString();

            for (int i = 0; true; ++i)
            {
                char c = (char)Marshal.ReadInt16(p, i * 2);
                if (c == 0)
                {
                    break;
                }

                ss.AppendChar(c);
            }

            ss.MakeReadOnly();
            return ss;
        }

        /// <summary>
        /// Appends the .msg and .eml entries of a d.results response to listItemsCollection as they
        /// are read. The time is converted for every entry before the extension test, and the
        /// extension must appear after the first character of ServerRelativeUrl. A failing
        /// conversion, such as a non-numeric Length, throws with the earlier items already in the
        /// collection.
        /// </summary>
        private void ExtractMailItemsFromJsonObject(JObject resultAsJsonJObject, DateTime lastScannedTime, ref IList<SharepointListItem> listItemsCollection)        {
            var jsonResults = resultAsJsonJObject["d"]["results"].ToList();
            foreach (var item in jsonResults)
            {
                DateTime modifiedTime = Convert.ToDateTime(item["TimeLastModified"]);

                // showing user only msg and eml files
                if (item["ServerRelativeUrl"].ToString().IndexOf(".msg", StringComparison.InvariantCultureIgnoreCase) > 0 || item["ServerRelativeUrl"].ToString().IndexOf(".eml", StringComparison.InvariantCultureIgnoreCase) > 0)                {
                    SharepointListItem sharepointListItem = new SharepointListItem();
                    sharepointListItem = item["__metadata"].ToObject<SharepointListItem>();
                    sharepointListItem.RelativeUri = item["ServerRelativeUrl"].ToString();
                    sharepointListItem.MessageSubject = item["Name"].ToString();
                    sharepointListItem.TimeLastModified = modifiedTime;
                    sharepointListItem.Length = long.Parse(item["Length"].ToString());
                    listItemsCollection.Add(sharepointListItem);
                }
            }
        }

        /// <summary>
        /// A server with no entry may always try. Otherwise both counters must stay below
        /// Utilities.CredentialsRequestLimtPerServerPath; with a limit of 3, a login failure count
        /// of 3 stops further attempts even with no cancellations.
        /// </summary>
        private bool ShouldContinueToLogin(string locationPath)        {
            if (!loginFailedLog.Keys.Contains(locationPath))            {
                return true;
            }

            var logCounter = loginFailedLog[locationPath];
            if (logCounter.CancelDialogCount < Utilities.CredentialsRequestLimtPerServerPath &&
                logCounter.LoginFailedCount < Utilities.CredentialsRequestLimtPerServerPath)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds counterValue to either the login-failure counter or the cancel counter for a
        /// server, creating a zeroed counter on first use. The new counter is stored before it is
        /// updated, and the update goes through the dictionary entry, so both paths change the same
        /// stored object.
        /// </summary>
        private void AddFailureCount(string locationPath, bool isLoginFailure, int counterValue)        {
            LogCounter counter = new LogCounter();
            if (loginFailedLog.Keys.Contains(locationPath))            {
                counter = loginFailedLog[locationPath];
            }            else            {
                loginFailedLog.Add(locationPath, counter);
            }

            if (isLoginFailure)            {
                loginFailedLog[locationPath].LoginFailedCount = loginFailedLog[locationPath].LoginFailedCount + counterValue;
            }            else            {
                loginFailedLog[locationPath].CancelDialogCount = loginFailedLog[locationPath].CancelDialogCount + counterValue;
            }
        }

        /// <summary>
        /// Depth-first walk: each folder is added to sharePointFoldersList before its own children
        /// are fetched and walked, so a parent always comes before its descendants. Each folder
        /// costs one GetAllFolders call, and the recursion is as deep as the folder nesting. A
        /// folder whose listing fails with a non-web error contributes only the children read
        /// before the failure, while a WebException ends the whole walk.
        /// </summary>
        private void BuildFoldersRecursive(Uri sharepointSiteUrl, IList<SharepointListItem> folderItems, SharePointUserCredentials userCredentials)        {
            foreach (var folderItem in folderItems)
            {
                this.sharePointFoldersList.Add(folderItem);
                var folderitems = this.GetAllFolders(sharepointSiteUrl, folderItem.RelativeUri, userCredentials, DateTime.MinValue);
                this.BuildFoldersRecursive(sharepointSiteUrl, folderitems, userCredentials);
            }
        }

        /// <summary>
        /// Appends each collected folder's mail listing, fetched by the folder's Uri through
        /// GetMailsAsList, to sharePointFilesList.
        /// </summary>
        private void BuildMailItemsUnderSubFolders(SharePointUserCredentials credentials, DateTime lastScannedTime)        {
            foreach (var folder in sharePointFoldersList)            {
                SharePointManager manager = new SharePointManager();
                var files = manager.GetMailsAsList(folder.Uri, credentials, lastScannedTime);
                sharePointFilesList = sharePointFilesList.Concat(files).ToList();
            }
        }

        /// <summary>
        /// Lists files in every collected folder and appends them to sharePointFilesList.
        /// </summary>
        private void BuildAllFilesUnderSubFolders(string serverPath, string folderName, SharePointUserCredentials credentials, DateTime lastScannedTime)        {
            // Each folder is listed through a new SharePointManager whose own lists stay empty;
            // only this instance's sharePointFilesList grows, by one concatenation per folder.
            foreach (var folder in sharePointFoldersList)            {
                SharePointManager manager = new SharePointManager();

                var files = manager.GetFilesAsList(serverPath, folder.RelativeUri, credentials, lastScannedTime);
                sharePointFilesList = sharePointFilesList.Concat(files).ToList();
            }
        }

        /// <summary>
        /// Adds a leading slash unless the decoded value already starts with one. The encoded form
        /// is what gets returned, so %2Fa stays %2Fa and a becomes /a.
        /// </summary>
        private string EnsurePrefixSlashExists(string mailPart)        {
            if (WebUtility.UrlDecode(mailPart).StartsWith("/"))
            {
                return mailPart;
            }

            mailPart = "/" + mailPart;
            return mailPart;
        }

        /// <summary>
        /// Chooses the client's authentication from IsOnPremiseSite: stored network credentials
        /// on-premise, the token otherwise. Neither value is fetched here, so the credentials
        /// object must come from the matching path of FetchUserCredentials.
        /// </summary>
        private SharepointHttpClient BuildHttpClient(Uri path, SharePointUserCredentials userCredentials)        {
            SharepointHttpClient sharepoint = null;
            if (userCredentials.IsOnPremiseSite)
            {
                sharepoint = new SharepointHttpClient(path, userCredentials.UserNetworkCredentials);
            }
            else            {
                sharepoint = new SharepointHttpClient(path, userCredentials.AuthTokenAsString);
            }

            return sharepoint;
        }
    }
}
