/*
 * Collects SharePoint mail and document entries as FindInfo records. Process and ProcessRescan
 * fetch credentials and resolve the host and document library through SharePointManager. They then
 * either read a flat item list from the large-list service or, for on-premise sites or when that
 * setting is off, walk the folders recursively and gather mail items per folder. Results build up
 * in the shared files list that Files exposes. The ScanDocumentsList methods query the older Lists
 * and SiteData web services with the process's default network credentials, and fill both files
 * and directories from the rows returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Xml;
using Cyredor.Search;
using Pellenex.ValvaRo.SharePoint.Base;
using Pellenex.ValvaRo.SharePoint.Base.WebServiceLists;
using Pellenex.ValvaRo.SharePoint.Base.WebServiceSiteData;
using Diagnostics = Pellenex.Diagnostics;

namespace ValvaRo.SharePoint.SearchUtilities
{
    /// <summary>
    /// One instance holds one scan's results. files, directories and sharePointFoldersList are only
    /// appended to, so repeated calls on the same instance add to what earlier calls found.
    /// </summary>
    public class FileFinder : IStoppable, IFileFinder
    {
        /// <summary>
        /// Raw location: a site URL, optionally followed by '*' and a sub folder name, as split by
        /// ExtractBaseLocationUri.
        /// </summary>
        private string directory;
        private string pattern;
        private List<FindInfo> directories;
        private List<FindInfo> files;
        private bool finish;
        /// <summary>
        /// Site URL part of directory, used as the base path of FindInfo entries from Process() and
        /// ProcessRescan.
        /// </summary>
        private string mainDirectory;
        /// <summary>
        /// Filled by BuildFoldersRecursive and read by BuildMailItemsUnderSubFolders, so the walk
        /// must run first.
        /// </summary>
        private IList<SharepointListItem> sharePointFoldersList = new List<SharepointListItem>();
        private List<FindInfo> deletedItems;
        /// <summary>
        /// Cutoff passed to the folder, mail, change and deleted-item queries so that only newer
        /// entries come back.
        /// </summary>
        private DateTime lastScannedTime;

        /// <summary>
        /// Only stores the arguments; no network work happens until a Process method runs.
        /// </summary>
        public FileFinder(string directory, string pattern, DateTime lastScannedTime)
        {
            this.directory = directory;
            this.pattern = pattern;
            this.files = new List<FindInfo>();
            this.directories = new List<FindInfo>();
            this.deletedItems = new List<FindInfo>();
            this.lastScannedTime = lastScannedTime;
        }

        /// <summary>
        /// Filled only by the ScanDocumentsList methods, from rows that the Lists service marks as
        /// sub folders.
        /// </summary>
        public IEnumerable<FindInfo> Directories
        {
            get { return this.directories; }
        }

        public IEnumerable<FindInfo> Files
        {
            get { return this.files; }
        }

        public bool Finish
        {
            get { return this.finish; }
            set { this.finish = value; }
        }

        public event EventHandler<FindInfoEventArgs> ItemFound;

        /// <summary>
        /// Full scan of the configured location. It logs a critical entry and throws
        /// PellenexSharePointException when no credentials can be fetched.
        /// </summary>
        public void Process()
        {
            string mainDirectoryFolderName = string.Empty;
            string subFolder = string.Empty;
            // Sets mainDirectoryFolderName and this.mainDirectory from the '*'-split directory
            // string.
            Uri sharepointSiteUrl = this.ExtractBaseLocationUri(ref mainDirectoryFolderName, ref subFolder);

            SharePointManager sharepointManager = new SharePointManager();
            SharePointUserCredentials userCredentials =
                sharepointManager.FetchUserCredentials(sharepointSiteUrl);

            if (userCredentials == null)
            {
                SharePointLogger.Instance.Log("Unable to fetch credentials. Stopping the file finder process", string.Empty, Diagnostics.ReportLevelType.Critical);
                throw new PellenexSharePointException("Credential returned null");
            }

            string urlHost = string.Empty;
            string documentLibrary = string.Empty;
            string documentLibraryViewURI = string.Empty;
            string authToken = string.Empty;

            // Online status picks the ExtractDocumentLibraryFolder overload below and is passed on
            // as its offline flag.
            bool isOffLine = !sharepointManager.IsOnlineSite(sharepointSiteUrl);

            // There are three paths. With the credential manager and an online site, the call also
            // yields the view URI and an auth token. With the credential manager and an offline
            // site, it yields only host and library, leaving view URI and token empty. Without the
            // credential manager, the view URI is filled but the token stays empty.
            if (Authentication.AuthenticationUtility.IsCredManagerEnabled)
            {
                if (sharepointManager.IsOnlineSite(sharepointSiteUrl))
                {
                    sharepointManager.ExtractDocumentLibraryFolder(
                        sharepointSiteUrl, isOffLine, out urlHost, out documentLibrary, out documentLibraryViewURI, out authToken, userCredentials.AuthTokenAsString);
                }
                else
                {
                    sharepointManager.ExtractDocumentLibraryFolder(
                        sharepointSiteUrl, isOffLine, out urlHost, out documentLibrary, userCredentials);
                }
            }
            else
            {
                sharepointManager.ExtractDocumentLibraryFolder(
                    sharepointSiteUrl, isOffLine, out urlHost, out documentLibrary, out documentLibraryViewURI, userCredentials);
            }

            // Adjusts host and view URI in place before either indexing path uses them.
            SharePointManager.ApplyCrossSitePersonalShareCorrection(ref urlHost, ref documentLibraryViewURI, documentLibrary, userCredentials.IsOnPremiseSite);

            // New sharepoint indexing.
            if (SharePointUtility.IsLargeListSharePointSite && !userCredentials.IsOnPremiseSite)
            {
                // The large-list path runs only for online sites with the setting on. It reads the
                // items in one call from a folder path built from the view URI and library, and
                // does not pass lastScannedTime.
                string largeListSubFolder = ScannerSitePath.ComposeLargeListFolderPath(documentLibraryViewURI, documentLibrary);
                SharePointLogger.Instance.Log("About to fetch list items from sharepoint site", string.Empty, Diagnostics.ReportLevelType.Info);
                IList<SharepointListItem> fileItems =
                    sharepointManager.GetSharePointListItems(urlHost,
                                                                                        largeListSubFolder,
                                                                                        authToken,
                                                                                        userCredentials);

                foreach (var item in fileItems)
                {
                    this.files.Add(new FindInfo(this.mainDirectory, item.RelativeUri, item.TimeLastModified, item.Length));
                }
            }
            else
            {
                // Old sharepoint Indexing.
                SharePointLogger.Instance.Log("Using legacy sharepoint indexing: " + (userCredentials.IsOnPremiseSite ? "On Premise" : "Variable disabled"), documentLibrary, Diagnostics.ReportLevelType.Info);
                // Order matters here: first the mails directly in the library, then every folder
                // gathered recursively, and only then the mails inside those folders, because
                // BuildMailItemsUnderSubFolders reads the list that BuildFoldersRecursive fills.
                this.BuildMailItemsUnderFolder(mainDirectoryFolderName, new Uri(urlHost), documentLibrary, userCredentials);
                IList<SharepointListItem> subFolders =
                    sharepointManager.GetAllFolders(new Uri(urlHost), documentLibrary, userCredentials, this.lastScannedTime);
                this.BuildFoldersRecursive(new Uri(urlHost), subFolders, userCredentials);
                this.BuildMailItemsUnderSubFolders(this.mainDirectory, userCredentials, this.lastScannedTime);
            }
        }

        /// <summary>
        /// Method to process sharepoint site. except that the serverPath is already extracted from the whole sharepoint url
        /// </summary>
        /// <param name="serverPath">Only should be the server part of the whole sharepoint url.</param>
        public void Process(string serverPath, string fullRelativeFolderPath)
        {
            // Unlike Process(), this overload skips ExtractBaseLocationUri, so mainDirectory is
            // not set. fullRelativeFolderPath serves as both the FindInfo base and the library
            // path queried.
            SharePointManager sharepointManager = new SharePointManager();
            Uri sharepointSiteUrl = new Uri(serverPath);
            SharePointUserCredentials userCredentials =
                sharepointManager.FetchUserCredentials(sharepointSiteUrl);

            if (userCredentials == null)
            {
                SharePointLogger.Instance.Log("Unable to fetch credentials. Stopping the file finder process", string.Empty, Diagnostics.ReportLevelType.Critical);
                throw new PellenexSharePointException("Credential returned null");
            }

            // New sharepoint indexing.
            if (SharePointUtility.IsLargeListSharePointSite && !userCredentials.IsOnPremiseSite)
            {
                // No token is fetched on this path; the empty string goes to
                // GetSharePointListItems.
                string authToken = string.Empty;

                SharePointLogger.Instance.Log("About to fetch list items from sharepoint site", string.Empty, Diagnostics.ReportLevelType.Info);
                IList<SharepointListItem> fileItems =
                    sharepointManager.GetSharePointListItems(serverPath,
                                                                                        fullRelativeFolderPath,
                                                                                        authToken,
                                                                                        userCredentials);

                foreach (var item in fileItems)
                {
                    this.files.Add(new FindInfo(fullRelativeFolderPath, item.RelativeUri, item.TimeLastModified, item.Length));
                }
            }
            else
            {
                // Old sharepoint Indexing.
                SharePointLogger.Instance.Log("Using legacy sharepoint indexing: " + (userCredentials.IsOnPremiseSite ? "On Premise" : "Variable disabled"), fullRelativeFolderPath, Diagnostics.ReportLevelType.Info);
                this.BuildMailItemsUnderFolder(fullRelativeFolderPath, new Uri(serverPath), fullRelativeFolderPath, userCredentials);
                IList<SharepointListItem> subFolders =
                    sharepointManager.GetAllFolders(new Uri(serverPath), fullRelativeFolderPath, userCredentials, this.lastScannedTime);
                this.BuildFoldersRecursive(new Uri(serverPath), subFolders, userCredentials);
                this.BuildMailItemsUnderSubFolders(fullRelativeFolderPath, userCredentials, this.lastScannedTime);
            }
        }

        /// <summary>
        /// Rescanning should always look over the whole folder not a sub folder
        /// </summary>
        public void ProcessRescan()
        {
            string mainDirectoryFolderName = string.Empty;
            string subFolder = string.Empty;
            Uri sharepointSiteUrl = this.ExtractBaseLocationUri(ref mainDirectoryFolderName, ref subFolder);

            SharePointManager sharepointManager = new SharePointManager();
            SharePointUserCredentials userCredentials = sharepointManager.FetchUserCredentials(sharepointSiteUrl);

            if (userCredentials == null)
            {
                SharePointLogger.Instance.Log("Unable to fetch credentials. Stopping the file finder process", string.Empty, Diagnostics.ReportLevelType.Critical);
                throw new PellenexSharePointException("Credential returned null");
            }

            string urlHost = string.Empty;
            string documentLibrary = string.Empty;
            bool isOffLine = !sharepointManager.IsOnlineSite(sharepointSiteUrl);

            if (Authentication.AuthenticationUtility.IsCredManagerEnabled)
            {
                string authToken = string.Empty;

                if (sharepointManager.IsOnlineSite(sharepointSiteUrl))
                {
                    // Calls FetchUserCredentials again and passes only its token string to the
                    // overload that takes a token.
                    authToken = sharepointManager.FetchUserCredentials(sharepointSiteUrl).AuthTokenAsString;
                    sharepointManager.ExtractDocumentLibraryFolder(sharepointSiteUrl, isOffLine, out urlHost, out documentLibrary, authToken);
                }
                else
                {
                    sharepointManager.ExtractDocumentLibraryFolder(sharepointSiteUrl, isOffLine, out urlHost, out documentLibrary, userCredentials);
                }
            }
            else
            {
                sharepointManager.ExtractDocumentLibraryFolder(sharepointSiteUrl, isOffLine, out urlHost, out documentLibrary, userCredentials);
            }

            // Receives the view URI half of the correction, which the rescan does not read; only
            // urlHost is used afterwards.
            string dummy = string.Empty;

            SharePointManager.ApplyCrossSitePersonalShareCorrection(ref urlHost, ref dummy, documentLibrary, userCredentials.IsOnPremiseSite);

            // Returns entries in the library changed since lastScannedTime, in place of the folder
            // walk of a full scan.
            IList<SharepointListItem> mailItems = sharepointManager.GetChangesFromLocation(urlHost, documentLibrary, userCredentials, this.lastScannedTime);

            foreach (var item in mailItems)
            {
                this.files.Add(new FindInfo(this.mainDirectory, item.RelativeUri, item.TimeLastModified, item.Length));
            }
        }

        public void Stop()
        {
            this.Finish = true;
        }

        /// <summary>
        /// Depends on mainDirectory, which stays null until Process() or ProcessRescan has parsed
        /// the directory.
        /// </summary>
        public IList<SharepointListItem> GetDeletedItems()
        {
            SharePointManager objSharePointManager = new SharePointManager();
            return objSharePointManager.GetDeletedItems(this.mainDirectory, this.lastScannedTime);
        }

        /// <summary>
        /// Derives the sub folder segment from the URL and passes it to the private overload that
        /// queries the Lists service.
        /// </summary>
        internal void ScanDocumentsList(Uri documentLibraryUrl, string fileExtensionForFilter)
        {
            string subFolderName = SharePointPathUtility.GetSubFolderSigment(documentLibraryUrl);
            this.ScanDocumentsList(documentLibraryUrl, subFolderName, fileExtensionForFilter);
        }

        /// <summary>
        /// Finds the internal name of the list whose unescaped default view URL appears, ignoring
        /// case, inside the library URL's main part. Every list is checked with no early exit, so
        /// when several match the last one wins. With no match the result is the empty string.
        /// </summary>
        private static string GetDocumentsListID(Uri documentLibraryUrl)
        {
            SharePointPathUtility.ValidateUrl(documentLibraryUrl);

            _sList[] documentLibraryLists;
            SiteData siteDataService = new SiteData();
            siteDataService.PreAuthenticate = true;
            siteDataService.Url = SharePointPathUtility.GetSiteDataServiceURL(documentLibraryUrl);
            siteDataService.Credentials = CredentialCache.DefaultNetworkCredentials;
            siteDataService.GetListCollection(out documentLibraryLists);

            string clistDocumentLibrary = string.Empty;
            string url = Uri.UnescapeDataString(SharePointPathUtility.GetLibraryUrlMainPart(documentLibraryUrl));

            foreach (_sList _list in documentLibraryLists)
            {
                if (url.ToLower().Contains(Uri.UnescapeDataString(_list.DefaultViewUrl.ToLower())))
                {
                    clistDocumentLibrary = _list.InternalName;
                }
            }

            return clistDocumentLibrary;
        }
        /// <summary>
        /// Runs one mail query per collected folder and tags each result with the given main
        /// directory.
        /// </summary>
        private void BuildMailItemsUnderSubFolders(string mainDirectory, SharePointUserCredentials credentials, DateTime lastScannedTime)
        {
            foreach (var item in this.sharePointFoldersList)
            {
                SharePointManager objSharePointManager = new SharePointManager();
                IList<SharepointListItem> mailItems =
                    objSharePointManager.GetMailsAsList(item.Uri, credentials, lastScannedTime);

                foreach (var mailItem in mailItems)
                {
                    this.files.Add(new FindInfo(mainDirectory, mailItem.RelativeUri, mailItem.TimeLastModified, mailItem.Length));
                }
            }
        }

        /// <summary>
        /// Splits directory on '*' and drops empty parts: "A*B" gives main directory A and sub
        /// folder B, while "A" gives only the main directory. With zero or more than two parts, the
        /// ref values and mainDirectory are left unchanged. With the empty strings Process passes
        /// in, new Uri then throws UriFormatException, as it also does for a malformed first part.
        /// </summary>
        private Uri ExtractBaseLocationUri(ref string mainDirectoryFolderName, ref string subFolder)
        {
            string[] del = new[] { "*" };
            string[] directories = this.directory.Split(del, StringSplitOptions.RemoveEmptyEntries);

            if (directories.Length == 1)
            {
                mainDirectoryFolderName = directories[0];
                this.mainDirectory = mainDirectoryFolderName;
            }
            else if (directories.Length == 2)
            {
                mainDirectoryFolderName = directories[0];
                this.mainDirectory = mainDirectoryFolderName;
                subFolder = directories[1];
            }
            return new Uri(mainDirectoryFolderName);
        }
        /// <summary>
        /// Adds the mails found directly under rootFolderPath on the given host, filtered by
        /// lastScannedTime and tagged with mainDirectory.
        /// </summary>
        private void BuildMailItemsUnderFolder(string mainDirectory, Uri folder, string rootFolderPath, SharePointUserCredentials userCredentials)
        {
            SharePointManager objSharePointManager = new SharePointManager();

            IList<SharepointListItem> mailItems =
                objSharePointManager.GetMailsAsList(folder.AbsoluteUri, rootFolderPath,  userCredentials, this.lastScannedTime);

            foreach (var item in mailItems)
            {
                this.files.Add(new FindInfo(mainDirectory, item.RelativeUri, item.TimeLastModified, item.Length));
            }
        }
        /// <summary>
        /// Depth-first walk: each folder is recorded before its children are requested, so parents
        /// come before their descendants in the list. One GetAllFolders call is made per folder,
        /// recursion depth follows the folder nesting, and a branch stops where a call returns no
        /// sub folders.
        /// </summary>
        private void BuildFoldersRecursive(Uri sharepointSiteUrl, IList<SharepointListItem> folderItems, SharePointUserCredentials userCredentials)
        {
            SharePointManager objSharePointManager = new SharePointManager();
            foreach (var folderItem in folderItems)
            {
                this.sharePointFoldersList.Add(folderItem);
                IList<SharepointListItem> subFolderItems = objSharePointManager.GetAllFolders(sharepointSiteUrl, folderItem.RelativeUri, userCredentials, this.lastScannedTime);
                this.BuildFoldersRecursive(sharepointSiteUrl, subFolderItems, userCredentials);
            }
        }

        /// <summary>
        /// Builds a GetListItems request for the library's list ID. Dates are asked for in UTC and,
        /// when a sub folder is given, a Folder option limits the results to that folder.
        /// </summary>
        private void ScanDocumentsList(Uri documentLibraryUrl, string subFolderName, string fileExtensionForFilter)
        {
            SharePointPathUtility.ValidateUrl(documentLibraryUrl);

            Lists i = new Lists();
            i.PreAuthenticate = true;
            i.Url = SharePointPathUtility.GetListsWebServiceURL(documentLibraryUrl);
            i.Credentials = CredentialCache.DefaultNetworkCredentials;
            string libraryUrlMainPart = SharePointPathUtility.GetDocumentLibraryUrlSegmentUnescaped(documentLibraryUrl);
            string listId = GetDocumentsListID(documentLibraryUrl);

            XmlNode viewFields = null;
            XmlNode node = new XmlDocument().CreateNode(XmlNodeType.Element, "QueryOptions", string.Empty);
            node.InnerXml = "<DateInUtc> TRUE </DateInUtc>";
            if (!string.IsNullOrEmpty(subFolderName))
            {
                // The folder path is the library segment plus the sub folder, trimmed of '/' at
                // both ends and XML-escaped before it is inserted.
                string subPath = libraryUrlMainPart + subFolderName;
                node.InnerXml += "<Folder>" + System.Security.SecurityElement.Escape(subPath.Trim('/')) + "</Folder>";
            }

            viewFields = new XmlDocument().CreateNode(XmlNodeType.Element, "ViewFields", string.Empty);

            XmlNode queryResult = null;
            // SOAP and web faults are handed to ExceptionHelper for rethrowing; web faults also
            // carry the library URL.
            try
            {
                queryResult = i.GetListItems(listId, null, null, viewFields, null, node, string.Empty);
            }
            catch (System.Web.Services.Protocols.SoapException soapEx)
            {
                ExceptionHelper.RethrowException(soapEx);
            }
            catch (WebException wex)
            {
                ExceptionHelper.RethrowException(documentLibraryUrl, wex);
            }

            string documentLibraryParentUrl = SharePointPathUtility.GetParentSitePath(documentLibraryUrl);
            this.ScanDocumentsList(documentLibraryUrl, fileExtensionForFilter, documentLibraryParentUrl, queryResult);
        }

        /// <summary>
        /// Loads the SOAP result into a DataSet, where each row element becomes a DataRow whose
        /// ows_ attributes are columns.
        /// </summary>
        private void ScanDocumentsList(Uri documentLibraryUrl, string fileExtensionForFilter, string parentSitePath, XmlNode rootNode)
        {
            XmlTextReader dsXmlTextReader = null;
            dsXmlTextReader = new XmlTextReader(rootNode.OuterXml, XmlNodeType.Element, null);
            // With DTDs prohibited, a response that contains one fails with XmlException instead
            // of being processed.
            dsXmlTextReader.DtdProcessing = DtdProcessing.Prohibit;

            DataSet dsListItemCollection = new DataSet();
            dsListItemCollection.Locale = CultureInfo.InvariantCulture;
            dsListItemCollection.ReadXml(dsXmlTextReader);

            // No row table exists when the response holds no items, so an empty result adds
            // nothing.
            if (dsListItemCollection.Tables["row"] != null)
            {
                string fileUrl, iconInternalName;
                long fileSize;
                DateTime dtModified;
                Uri sharepointSiteUrl;
                string fileFullSitePath;
                FindInfo item;
                foreach (DataRow node in dsListItemCollection.Tables["row"].Rows)
                {
                    // Takes the part between the first '#' and any second '#'; a value without '#'
                    // throws IndexOutOfRangeException.
                    fileUrl = node["ows_FileRef"].ToString().Split(new[] { '#' })[1];

                    string[] objecttype = node["ows_FSObjType"].ToString().Split(new[] { '#' }); //(0 = Document, 1 = Sub Folder

                    // Rows whose type code after '#' is "1" are folders; anything else, including
                    // a missing code, is handled as a document.
                    if (objecttype.Length > 1 && objecttype[1].Equals("1", StringComparison.CurrentCulture))
                    {
                        string[] strSplitter = new[] { SharePointPathUtility.GetDocumentLibraryUrlSegmentUnescaped(documentLibraryUrl).ToLower(CultureInfo.CurrentCulture) };
                        string[] splittedPath = fileUrl.ToLower(CultureInfo.CurrentCulture).Split(strSplitter, StringSplitOptions.RemoveEmptyEntries);

                        // Modified is parsed with the current culture and converted to UTC, with
                        // an unmarked time treated as local.
                        DateTime dtSubFolderModifiedTime = DateTime.Parse(node["ows_Modified"].ToString()).ToUniversalTime();
                        // Splitting the lowercased path on the lowercased library segment leaves
                        // the folder remainder at index 1. It is joined with '*' in the same
                        // library*subfolder form that ExtractBaseLocationUri splits, and its size
                        // is recorded as 0.
                        string subFolderUrl = documentLibraryUrl.OriginalString + "*" + splittedPath[1];
                        FindInfo subFolder = new FindInfo(documentLibraryUrl.OriginalString, subFolderUrl,
                                                           dtSubFolderModifiedTime, 0);

                        this.directories.Add(subFolder);
                    }
                    else
                    {
                        iconInternalName = string.Empty;
                        try
                        {
                            // A missing ows_DocIcon column makes the indexer throw
                            // ArgumentException. The icon then stays empty, and any non-empty
                            // filter will not match.
                            iconInternalName = node["ows_DocIcon"].ToString();
                        }
                        catch (ArgumentException)
                        {
                            // if treatment is not supposed to filter on iconInternalName, just ignore exception
                        }

                        // ows_FileSizeDisplay must parse as a whole number, or FormatException
                        // ends the scan.
                        fileSize = long.Parse(node["ows_FileSizeDisplay"].ToString());
                        dtModified = DateTime.Parse(node["ows_Modified"].ToString()).ToUniversalTime();
                        sharepointSiteUrl = new Uri(parentSitePath);
                        fileFullSitePath = sharepointSiteUrl.Scheme + "://" + sharepointSiteUrl.Authority + "/" + fileUrl;

                        item = new FindInfo(documentLibraryUrl.OriginalString, fileFullSitePath, dtModified, fileSize);
                        // An empty filter keeps every document. Otherwise the icon must equal the
                        // lowercased filter exactly, so filter "MSG" matches icon "msg" but not
                        // icon "MSG".
                        if (String.IsNullOrEmpty(fileExtensionForFilter))
                        {
                            this.files.Add(item);
                        }
                        else if (iconInternalName.Equals(fileExtensionForFilter.ToLower(CultureInfo.CurrentCulture)))
                        {
                            this.files.Add(item);
                        }
                    }
                }
            }
        }
    }
}
