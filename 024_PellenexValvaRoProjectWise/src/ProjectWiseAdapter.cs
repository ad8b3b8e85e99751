/*
 * Finds e-mail documents (.msg and .eml) in a folder, downloads a document to the temp directory,
 * and discovers folders with a given name across data sources, all through static calls on the
 * PwDotNet wrapper. Each public entry point first normalises its path and calls LoginUser, which
 * tries default credentials and then, as user settings choose, an interactive prompt or a
 * process-wide cached token. The select calls return a count, and the index-based getters that
 * follow read from that most recent selection, so no other select may run between a count and its
 * loop. GetNamedFolders runs GetDataSourceNamedFolders once per data source; each run records in
 * the current user's registry that the data source was discovered, so later runs can take paths
 * from the location cache. The wrapper instance is initialised by the constructor and
 * uninitialised by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Cyredor.DmLib.Clr;
using Microsoft.Win32;
using Pellenex.ValvaRo.Locations;
using Pellenex.ProjectWise;

namespace Pellenex.ValvaRo.ProjectWise
{
    public class ProjectWiseAdapter : IProjectWiseAdapter, IDisposable
    {
        /// <summary>
        /// Set by Dispose(true); from then on CheckDisposed throws ObjectDisposedException.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Only brackets the wrapper's lifetime: Initialize runs in the constructor and
        /// Uninitialize in Dispose, while the API calls themselves are made statically on PwDotNet.
        /// </summary>
        private readonly Pellenex.ProjectWise.PwDotNet projectWiseDotNetWrapper = new PwDotNet();
        /// <summary>
        /// Replaced with a new empty list on each GetAllEmails call and passed to GetAllDocuments
        /// as listOfProjects.
        /// </summary>
        private IList<ProjectWiseItem> projectWiseFolders;
        /// <summary>
        /// Static, so a token obtained once is reused by every instance for later token logins in
        /// the process, until a login with it fails.
        /// </summary>
        private static string projectWiseToken;
        /// <summary>
        /// Pair every instance with Dispose so that Uninitialize runs for each Initialize.
        /// </summary>
        public ProjectWiseAdapter()
        {
            this.projectWiseDotNetWrapper.Initialize();
        }

        /// <summary>
        /// Logs in for the folder, resolves its project id by exact path, collects the e-mail
        /// documents, then logs out of the active data source; an exception from GetAllDocuments
        /// propagates before the logout call.
        /// </summary>
        public IList<ProjectWiseItem> GetAllEmails(string projectWisePath)
        {
            // TrimEnd removes every trailing separator, e.g. "srv:ds\Documents\Mail\\" becomes
            // "srv:ds\Documents\Mail".
            var fixedProjectWisePath = projectWisePath.EndsWith("\\") ? projectWisePath.TrimEnd(Path.DirectorySeparatorChar) : projectWisePath;
            var folderName = Path.GetFileName(fixedProjectWisePath);
            // Keeps the parent directory from its "Documents" segment onward and drops
            // "Documents\", e.g. "srv\Documents\A\Mail" gives "A"; without that segment IndexOf
            // returns -1 and Substring throws ArgumentOutOfRangeException.
            var folderPath = Path.GetDirectoryName(projectWisePath)
                .Substring(Path.GetDirectoryName(projectWisePath).IndexOf("Documents"))
                .Replace("Documents\\", string.Empty);

            // Login uses the trimmed path, but the project lookup below uses the path as passed
            // in, trailing separator included.
            LoginUser("Pw:" + fixedProjectWisePath);
            // A zero id makes GetAllDocuments throw before anything is selected.
            var projectId = PwDotNet.GetProjectIdByExactPath("Pw:" + projectWisePath);

            this.projectWiseFolders = new List<ProjectWiseItem>();

            var projectWiseDocuments = this.GetAllDocuments(this.projectWiseFolders, projectWisePath, projectId);

            // The logout result is not checked.
            PwDotNet.aaApi_LogoutByHandle(PwDotNet.aaApi_GetActiveDatasource());
            return projectWiseDocuments;
        }

        /// <summary>
        /// Selects the project's documents, walks the selection by index, and builds one
        /// ProjectWiseItem per distinct name ending in .msg or .eml. It throws when the project id
        /// is 0, when the application id is 0, and when the select returns -1; a document whose id
        /// cannot be read is logged and skipped.
        /// </summary>
        private IList<ProjectWiseItem> GetAllDocuments(IList<ProjectWiseItem> listOfProjects, string projectWisePath, int projectId)
        {
            var folderDocuments = new List<ProjectWiseItem>();
            if (projectId == 0)
            {
                string errorMMore = GetLastErrorCompleteDetails();
                throw new ArgumentNullException("Project Id is zero. Error: " + errorMMore);
            }

            int docCount = -1;
            // With scan-all set, every document in the project is selected and only the extension
            // test below narrows the result; otherwise the select is filtered by the application
            // id resolved for .msg.
            if (Common.Registry.UserSettings.EnableScanAllProjectwiseFiles)
            {
                int x = PwDotNet.aaApi_SelectDocumentsByProjectId(projectId);
                ProjectWiseLogger.Instance.Log("Total Document count in project", x.ToString(), Diagnostics.ReportLevelType.MethodTrace);
                docCount = x;
            }
            else
            {
                // BuildApplicationId already falls back to the default application, so 0 here
                // means both lookups returned 0.
                int appId = BuildApplicationId(".msg");
                if (appId == 0)
                {
                    string errorMMore = GetLastErrorCompleteDetails();
                    throw new ArgumentNullException("Application Id is zero. Error: " + errorMMore);
                }
                docCount = PwDotNet.aaApi_SelectDocumentsByProp(projectId, 
                                                                0,
                                                                103, // DocumentPropertyId
                                                                10,  // operator
                                                                appId, // app id
                                                                0, 
                                                                null, 
                                                                null, 
                                                                null, 
                                                                null, 
                                                                0, 
                                                                0, 
                                                                0, 
                                                                0, 
                                                                null, 
                                                                0, 
                                                                0);
            }

            // Only -1 counts as a failed select; 0 is an empty selection, the loop does not run,
            // and an empty list is returned.
            if (docCount == -1)
            {
                string errorMMore = GetLastErrorCompleteDetails();
                throw new ArgumentNullException("Error selecting the documents: " + errorMMore);
            }

            ProjectWiseLogger.Instance.Log("Document count in project", docCount.ToString(), Diagnostics.ReportLevelType.MethodTrace);
            const int BufferSize = 512;
            StringBuilder buff = new StringBuilder(BufferSize, BufferSize);
            string pwFolderName = string.Empty;
            int docId = 0;
            // Post-decremented below, so the test sees 5, 4, 3, 2, 1 and logs, then sees 0 and
            // stops; only the first five accepted e-mail items get a trace line.
            int projectWiseLoggingLimit = 5;
            for (int i = 0; i < docCount; i++)
            {
                pwFolderName = string.Empty;
                // Index i addresses the selection made above. A 0 id falls back to the DmsID
                // numeric property for the same index, and a second 0 logs an error and skips the
                // document.
                docId = PwDotNet.aaApi_GetDocumentId(i);
                if (docId == 0)
                {
                    string errorMore = GetLastErrorCompleteDetails();
                    ProjectWiseLogger.Instance.Log("Unable to get documentId: " + i.ToString(), errorMore, Diagnostics.ReportLevelType.Warn);
                    docId = PwDotNet.aaApi_GetDocumentNumericProperty(PwDotNet.DocumentProperty.DmsID, i);
                    if (docId == 0)
                    {
                        errorMore = GetLastErrorCompleteDetails();
                        ProjectWiseLogger.Instance.Log("Error getting the documentId: " + i.ToString(), errorMore, Diagnostics.ReportLevelType.Error);
                        continue;
                    }
                }

                // The two name properties can differ; both are compared against names already
                // collected, and the extension-bearing one becomes the item name when it is
                // non-empty.
                string documentName = PwDotNet.aaApi_GetDocumentStringProperty(PwDotNet.DocumentProperty.DmsFileName, i);
                string fileName = PwDotNet.aaApi_GetDocumentStringProperty(PwDotNet.DocumentProperty.DmsFileNameExt, i);

                // Duplicate names are dropped, so the first document with a given name wins. The
                // comparison is ordinal and case-sensitive, and the scan covers only e-mail items
                // already accepted.
                if (folderDocuments.Any(document => (document.ProjectWiseItemName == documentName) || (document.ProjectWiseItemName == fileName)))
                {
                    ProjectWiseLogger.Instance.Log("File already exists", "FileName" + documentName + " FileName " + fileName, Diagnostics.ReportLevelType.MethodTrace);
                    continue;
                }
                else
                {
                    // If both name properties are empty, the document is skipped without a log
                    // entry.
                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = documentName;
                    }

                    if (!string.IsNullOrEmpty(fileName))
                    {
                        // The test ignores case and trailing whitespace, so "Note.MSG " passes,
                        // while the stored name keeps the whitespace.
                        if (fileName.TrimEnd().EndsWith(".msg", StringComparison.OrdinalIgnoreCase) || fileName.TrimEnd().EndsWith(".eml", StringComparison.OrdinalIgnoreCase))
                        {
                            int fileSize = PwDotNet.aaApi_GetDocumentNumericProperty(PwDotNet.DocumentProperty.DfsFileSize, i);
                            string lastModifiedEmail = PwDotNet.aaApi_GetDocumentStringProperty(PwDotNet.DocumentProperty.DmsLastSaveTime, i);

                            var pwDocument = new ProjectWiseItem();
                            pwDocument.ProjectWiseId = docId;
                            pwDocument.ProjectWiseItemName = fileName;
                            pwDocument.ProjectWiseItemFullPath = projectWisePath + "\\" + fileName;
                            pwDocument.ItemSize = fileSize;

                            DateTime lastModifiedTimeValue = DateTime.MinValue;
                            // TryParse uses the current culture; when parsing fails,
                            // lastModifiedTimeValue is set to DateTime.MinValue.
                            DateTime.TryParse(lastModifiedEmail, out lastModifiedTimeValue);

                            pwDocument.ProjectWiseFolderId = projectId;
                            // The parsed value has Kind Unspecified. With assume-local it is
                            // tagged Local and converted, so 10:00 in a UTC+2 zone becomes 08:00
                            // UTC; otherwise the same wall-clock value is only tagged Utc.
                            if (Common.Registry.UserSettings.ProjectwiseLastModifiedTimeAssumeLocal)
                            {
                                pwDocument.LastModifiedTime = DateTime.SpecifyKind(lastModifiedTimeValue, DateTimeKind.Local).ToUniversalTime();
                            }
                            else
                            {
                                pwDocument.LastModifiedTime = DateTime.SpecifyKind(lastModifiedTimeValue, DateTimeKind.Utc);
                            }

                            if (projectWiseLoggingLimit-- > 0)
                            {
                                ProjectWiseLogger.Instance.Log(" fileSize: " + fileSize.ToString() + 
                                                               " last modified: " + lastModifiedEmail + 
                                                               " id: " + docId.ToString(), fileName, Diagnostics.ReportLevelType.MethodTrace);
                            }

                            folderDocuments.Add(pwDocument);
                        }
                    }
                }
            }

            return folderDocuments;
        }

        /// <summary>
        /// Creates a temporary .msg name under "ValvaRo". Only its file name is derived below;
        /// the fetch itself writes to the system temp path.
        /// </summary>
        public string GetTempDownloadPath(string prefix = "PWIdx")
        {
            string temporaryFileName = MMUtils.GetTemporaryFile(prefix, ".msg", 2, "ValvaRo");

            return temporaryFileName;
        }

        /// <summary>
        /// Finds a document by name in a folder and hands its id to the id-based overload; when
        /// several documents match, the first in the selection is downloaded.
        /// </summary>
        public string DownloadDocument(string folderPath, string fileName)
        {
            ProjectWiseLogger.Instance.Log("About to download " + folderPath, folderPath, Diagnostics.ReportLevelType.MethodTrace);
            folderPath = EnsureProtocolPrefix(folderPath);
            LoginUser(folderPath);

            long folderId = PwDotNet.GetProjectIdByExactPath(folderPath);
            long docCount = PwDotNet.aaApi_SelectDocumentsByNameProp((int)folderId, fileName, null, null, null);
            int docIdForDownload = 0;
            // A count of 0 or -1 leaves the id at 0, which leads to the exception below.
            if (docCount > 0)
            {
                docIdForDownload = PwDotNet.aaApi_GetDocumentId(0);
            }

            if (docIdForDownload > 0)
            {
                // The overload runs the prefix normalisation and LoginUser again; LoginUser logs
                // in only when IsLoggedIn reports false.
                return this.DownloadDocument(folderPath, (int)folderId, docIdForDownload);
            }
            else
            {
                throw new ArgumentNullException("Document Id is not fetched for fileName" + fileName, "foldername: " + folderPath);
            }
        }

        /// <summary>
        /// Fetches one document into the system temp directory and returns the path the fetch wrote
        /// into buff, not the temporary name created below.
        /// </summary>
        public string DownloadDocument(string projectWiseLocation, int projectId, int documentIdForDownload)
        {
            string downloadedLocation = string.Empty;
            projectWiseLocation = EnsureProtocolPrefix(projectWiseLocation);
            LoginUser(projectWiseLocation);

            string tempDownloadDirectory = GetTempDownloadPath("PWIdx");
            string tempDirectoryPath = Path.GetTempPath();
            var eFileName = Path.GetFileName(tempDownloadDirectory);

            ProjectWiseLogger.Instance.Log("Project Id of the location", projectId.ToString(), Diagnostics.ReportLevelType.MethodTrace);
            // This check comes after the login and temp-name steps, so those steps run even when
            // the project id is 0.
            if (projectId == 0)
            {
                string errorMMore = GetLastErrorCompleteDetails();
                throw new ArgumentNullException("Project Id is zero. Error: " + errorMMore);
            }

            const int BufferSize = 1024;
            // The maximum capacity equals BufferSize, so the builder cannot grow past 1024
            // characters.
            StringBuilder buff = new StringBuilder(BufferSize, BufferSize);
            // On failure the error is logged and buff is still read: if it names an existing file,
            // that path is returned as a success; otherwise a plain Exception carries the error
            // details.
            if (!PwDotNet.aaApi_FetchDocumentFromServer(PwDotNet.FetchDocumentFlags.FetchDocumentDefault, projectId, documentIdForDownload, tempDirectoryPath, buff, BufferSize))
            {
                string errorMore = GetLastErrorCompleteDetails();
                ProjectWiseLogger.Instance.Log("Error copying the document: " + documentIdForDownload.ToString(), errorMore, Diagnostics.ReportLevelType.Error);
                downloadedLocation = buff.ToString();
                if (File.Exists(downloadedLocation))
                {
                    return downloadedLocation;
                }
                else
                {
                    throw new Exception("Error occured while copying document:" + errorMore);
                }
            }

            downloadedLocation = buff.ToString();
            return downloadedLocation;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A repeated Dispose(true) does nothing because of the flag, and Dispose(false) does
        /// nothing at all.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !this.disposed)
            {
                this.projectWiseDotNetWrapper.Uninitialize();
                this.disposed = true;
            }
        }

        /// <summary>
        /// GetExtension keeps the dot, so "a\b.msg" gives ".msg"; a path without an extension gives
        /// "", and BuildApplicationId then throws ArgumentNullException.
        /// </summary>
        private int BuildApplicationIdFromPath(string path)
        {
            ProjectWiseLogger.Instance.Log("Build ApplicationId from path", path, Diagnostics.ReportLevelType.MethodTrace);

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            return this.BuildApplicationId(Path.GetExtension(path));
        }

        /// <summary>
        /// Looks up the application registered for the extension and, when that returns 0, the
        /// default application; 0 can still come back if both lookups fail. Throws on blank input
        /// and after Dispose.
        /// </summary>
        private int BuildApplicationId(string extension)
        {
            ProjectWiseLogger.Instance.Log("Build ApplicationId - extension", extension, Diagnostics.ReportLevelType.MethodTrace);

            if (string.IsNullOrWhiteSpace(extension))
            {
                throw new ArgumentNullException("extension");
            }

            this.CheckDisposed();

            int appid = PwDotNet.aaApi_GetFExtensionApplication(extension);
            if (0 == appid)
            {
                appid = PwDotNet.aaApi_GetFExtensionDefaultApplication();
            }

            ProjectWiseLogger.Instance.Log("Built ApplicationId", appid.ToString(), Diagnostics.ReportLevelType.MethodTrace);

            return appid;
        }

        /// <summary>
        /// Reads the last error id, detail and message from the wrapper and formats them with the
        /// invariant culture; the text reflects whatever the wrapper holds as last error at the
        /// moment of the call.
        /// </summary>
        private static string GetLastErrorCompleteDetails()
        {
            int errorCode = PwDotNet.aaApi_GetLastErrorId();
            string errorDetails = PwDotNet.aaApi_GetLastErrorDetail();
            string errorMessage = PwDotNet.aaApi_GetLastErrorMessage();
            return string.Format(CultureInfo.InvariantCulture, "ProjectWise returned the following. {0}; {1}; Error code:{2}", errorMessage, errorDetails, errorCode);
        }

        /// <summary>
        /// Adds "Pw:" unless the path already starts with it in any case, then trims one trailing
        /// double backslash, e.g. "srv:ds\Docs\\" becomes "Pw:srv:ds\Docs"; a single trailing
        /// backslash is kept. Null or empty input throws.
        /// </summary>
        private static string EnsureProtocolPrefix(string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                throw new ArgumentNullException("Folder Path is null or empty");
            }

            if (folderPath.ToLower().StartsWith("pw:") == false && folderPath.ToLower().StartsWith("pw:") == false)
            {
                folderPath = "Pw:" + folderPath;
            }

            // Only the last pair is removed, so three trailing backslashes leave one.
            if (folderPath.EndsWith("\\\\"))
            {
                folderPath = folderPath.Remove(folderPath.LastIndexOf("\\\\"));
            }

            return folderPath;
        }

        /// <summary>
        /// Returns at once when already logged in. Otherwise it tries default credentials, and if
        /// they fail it uses the first enabled option, the credentials prompt or else token login;
        /// with neither enabled it throws. Each failure branch here throws
        /// InvalidOperationException.
        /// </summary>
        private static void LoginUser(string destinationDocumentAddress)
        {
            if (!PwDotNet.IsLoggedIn(destinationDocumentAddress))
            {
                bool loginSuccess;
                loginSuccess = PwDotNet.LoginToProjectWiseWithDefaultCreds(destinationDocumentAddress);

                if (!loginSuccess)
                {
                    PwDotNet.aaApi_GetLastErrorId();
                    // The prompt setting takes precedence: with both settings enabled, token login
                    // is never tried.
                    if (Common.Registry.UserSettings.EnableProjectWiseCredentialsPrompt)
                    {
                        if (!UserProfile.Authenticate(destinationDocumentAddress))
                        {
                            string errorMore = GetLastErrorCompleteDetails();
                            ProjectWiseLogger.Instance.Log("Error occured while authenticating user", errorMore, Diagnostics.ReportLevelType.Error);
                            throw new InvalidOperationException("Could not login into Projectwise with given credentials. Error: " + errorMore);
                        }
                    }
                    else if (Common.Registry.UserSettings.AllowBentleyIMSAuthentication)
                    {
                        // The token is requested when there is none and reused after that; a
                        // login that fails with it clears it, so the next login asks for a new one.
                        if (string.IsNullOrEmpty(projectWiseToken))
                        {
                            projectWiseToken = ConnectionClientToken.GetLoginToken(destinationDocumentAddress);
                        }

                        if (string.IsNullOrEmpty(projectWiseToken))
                        {
                            throw new InvalidOperationException("Unable to get login token from Connection Client. Error: " + GetLastErrorCompleteDetails());
                        }

                        if (!PwDotNet.LoginToProjectWiseUsingToken(destinationDocumentAddress, projectWiseToken))
                        {
                            projectWiseToken = null;
                            throw new InvalidOperationException("Could not login into Projectwise using Bentley IMS. Error: " + GetLastErrorCompleteDetails());
                        }
                    }
                    else
                    {
                        string errorMore = GetLastErrorCompleteDetails();
                        ProjectWiseLogger.Instance.Log("Error occured while authenticating user", errorMore, Diagnostics.ReportLevelType.Error);
                        throw new InvalidOperationException("Could not login into Projectwise. Error: " + errorMore);
                    }
                }
            }
        }

        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        /// <summary>
        /// Collects folders named foldername from the comma-separated configured data sources, or
        /// from every data source the server lists when discover-all is set. A failure in one data
        /// source is logged at trace level and the others continue; an empty combined result
        /// throws.
        /// </summary>
        public IList<ProjectWiseItem> GetNamedFolders(string foldername)
        {
            var projectWiseFolderLocations = new List<ProjectWiseItem>();

            string projectWiseDataSourceAll = Common.Registry.UserSettings.ProjectWiseDataSource;
            ProjectWiseLogger.Instance.Log("Initialized Projectwise Data Source", projectWiseDataSourceAll, Diagnostics.ReportLevelType.MethodTrace);

            // E.g. " a, b,,a " gives [a, b]; Distinct is case-sensitive, so "A" and "a" both stay.
            List<string> projectWiseDataSources = projectWiseDataSourceAll.Split(',')
                                                                          .Select(x => x.Trim())
                                                                          .Where(x => !string.IsNullOrEmpty(x))
                                                                          .Distinct()
                                                                          .ToList();
            ProjectWiseLogger.Instance.Log("Distinct datasources", string.Join(",", projectWiseDataSources), Diagnostics.ReportLevelType.MethodTrace);

            if (Common.Registry.UserSettings.DiscoverAllDataSourceLocations)
            {
                // find all datasource locations.
                ProjectWiseLogger.Instance.Log("Retrieving locations for all Data Sources", "", Diagnostics.ReportLevelType.MethodTrace);
                // First() throws InvalidOperationException when the setting holds no names; only
                // this first entry is used, to log in before the data sources are listed.
                string firstDataSourceFullPath = projectWiseDataSources.First();

                if (!firstDataSourceFullPath.StartsWith("Pw:\\\\", StringComparison.OrdinalIgnoreCase)
                 && !firstDataSourceFullPath.StartsWith("Pw://", StringComparison.OrdinalIgnoreCase))
                {
                    firstDataSourceFullPath = "Pw:\\\\" + firstDataSourceFullPath;
                }

                LoginUser(firstDataSourceFullPath);

                int dataSourceCount = PwDotNet.aaApi_SelectDatasources();
                ProjectWiseLogger.Instance.Log("Data Sources count", dataSourceCount.ToString(), Diagnostics.ReportLevelType.MethodTrace);
                var dataSources = new List<string>();
                // Every full name is read from the data-source selection before the loop below
                // runs, because each GetDataSourceNamedFolders call makes selections of its own.
                for (int i = 0; i < dataSourceCount; i++)
                {
                    string dataSourceGotten = PwDotNet.aaApi_GetDatasourceFullName(i);
                    dataSources.Add(dataSourceGotten);
                }
                ProjectWiseLogger.Instance.Log("All Data Sources", string.Join(",", dataSources), Diagnostics.ReportLevelType.MethodTrace);

                // iterate through all data sources found.
                foreach (string projectWiseDataSource in dataSources)
                {
                    ProjectWiseLogger.Instance.Log("Retrieving locations for datasource", projectWiseDataSource, Diagnostics.ReportLevelType.MethodTrace);

                    try
                    {
                        // On success each call ends by logging out of the active data source, so
                        // the next data source starts with its own login.
                        IList<ProjectWiseItem> discoveredFolders = this.GetDataSourceNamedFolders(projectWiseDataSource, foldername);
                        projectWiseFolderLocations.AddRange(discoveredFolders);
                    }
                    catch (Exception ex)
                    {
                        ProjectWiseLogger.Instance.Log("Error in retrieving locations locations for datasource: " + projectWiseDataSource, ex, Diagnostics.ReportLevelType.MethodTrace);
                    }
                }
            }
            else
            {
                // iterate through above data sources.
                foreach (string projectWiseDataSource in projectWiseDataSources)
                {
                    try
                    {
                        ProjectWiseLogger.Instance.Log("Retrieving locations for one Data Source", projectWiseDataSource, Diagnostics.ReportLevelType.MethodTrace);

                        IList<ProjectWiseItem> discoveredFolders = this.GetDataSourceNamedFolders(projectWiseDataSource, foldername);
                        projectWiseFolderLocations.AddRange(discoveredFolders);                        
                    }
                    catch (Exception ex)
                    {
                        ProjectWiseLogger.Instance.Log("Error in retrieving locations locations for the datasource: " + projectWiseDataSource, ex, Diagnostics.ReportLevelType.MethodTrace);
                    }
                }
            }

            // Throws a plain Exception rather than returning an empty list, so callers must treat
            // "no locations" as an error.
            if (projectWiseFolderLocations.Count == 0)
            {
                ProjectWiseLogger.Instance.Log("No Projectwise Locations found", string.Empty, Diagnostics.ReportLevelType.MethodTrace);
                throw new Exception("No Projectwise Locations found");
            }

            return projectWiseFolderLocations;
        }

        /// <summary>
        /// Returns true only when both the subkey and the value exist. The value is converted with
        /// Convert.ToBoolean, so a stored DWord 1 reads as true and 0 as false; when either is
        /// missing, value stays false.
        /// </summary>
        public static bool GetCurrentUserRegistryValue(string registryPath, string key, out bool value)
        {
            bool result = false;
            value = false;
            var foundKey = Registry.CurrentUser.OpenSubKey(registryPath);
            if (foundKey != null)
            {
                var foundValue = foundKey.GetValue(key);
                if (foundValue != null)
                {
                    value = Convert.ToBoolean(foundValue, CultureInfo.InvariantCulture);
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Creates the subkey if needed and stores the bool as a DWord of 1 or 0, which the getter
        /// above converts back to a bool.
        /// </summary>
        public static void SetCurrentUserRegistryValue(string registryPath, string key, bool value)
        {
            var providedKey = Registry.CurrentUser.CreateSubKey(registryPath);
            if (providedKey != null)
            {
                providedKey.SetValue(key, value, RegistryValueKind.DWord);
            }
            else
            {
                ProjectWiseLogger.Instance.Log("Unable to create a registry sub key.", registryPath, Diagnostics.ReportLevelType.Warn);
            }
        }

        /// <summary>
        /// Logs in to one data source, selects the projects matching foldername, and returns one
        /// item per match with id, guid, path and read-only flag. It then marks the data source as
        /// discovered in the current user's registry and logs out.
        /// </summary>
        public IList<ProjectWiseItem> GetDataSourceNamedFolders(string projectwiseDataSource, string foldername)
        {
            var projectWiseFolderLocations = new List<ProjectWiseItem>();
            ProjectWiseLogger.Instance.Log("Projectwise Data Source", projectwiseDataSource, Diagnostics.ReportLevelType.MethodTrace);
            projectwiseDataSource = projectwiseDataSource.EndsWith("\\") ? projectwiseDataSource.TrimEnd(Path.DirectorySeparatorChar) : projectwiseDataSource;
            
            if (!projectwiseDataSource.StartsWith("Pw:\\\\", StringComparison.OrdinalIgnoreCase) 
             && !projectwiseDataSource.StartsWith("Pw://", StringComparison.OrdinalIgnoreCase))
            {
                projectwiseDataSource = "Pw:\\\\" + projectwiseDataSource;
            }     

            LoginUser(projectwiseDataSource);
            ProjectWiseLogger.Instance.Log("Projectwise logged in", projectwiseDataSource, Diagnostics.ReportLevelType.MethodTrace);

            var dictionary = new Dictionary<string, string>();
            dictionary["Pw"] = "\\";
            // After Refresh, AllLocations is searched below for Guid values of the form "PW" plus
            // the project guid.
            var locationManager = new FilingLocationManager<FilingLocation>(dictionary, false);
            locationManager.Refresh();

            var allLocationsKnown = locationManager.AllLocations;
            bool discoveryViaRegitryFirst = false;
            // The registry value name is the normalised data-source name, and its value is true
            // once an earlier call finished discovery for it; when the value is absent, the flag
            // stays false.
            GetCurrentUserRegistryValue("Software\\ValvaRo\\PWDiscovery", projectwiseDataSource, out discoveryViaRegitryFirst);

            var searchStringNamed = foldername;
            // The returned count drives the index loop, and the getters inside it read this
            // selection.
            int projectsCount = PwDotNet.aaApi_SelectProjectsByProp(null, searchStringNamed, null, null);
            ProjectWiseLogger.Instance.Log("Number of locations with folder: " + foldername, projectsCount.ToString(), Diagnostics.ReportLevelType.MethodTrace);

            for (int projectIndex = 0; projectIndex < projectsCount; ++projectIndex)
            {
                // With the write-only setting off, ReadOnly stays false for every folder. With it
                // on, the result ends up either derived from the access mask or null for a cached
                // path.
                bool? projectReadOnlyStatus = false;
                if (Common.Registry.UserSettings.DiscoverProjectWiseWriteOnlyFolders)
                {
                    projectReadOnlyStatus = true;
                }

                var projectGuid = PwDotNet.aaApi_GetProjectGuidProperty((int)PwDotNet.ProjectProperty.ProjectGuid, projectIndex);
                var projectId = PwDotNet.aaApi_GetProjectNumericProperty(PwDotNet.ProjectProperty.ProjectId, projectIndex);
                
                // The access mask is checked on the first discovery of the data source, or when the
                // folder is not in the cache. Later passes take paths from the cache and leave
                // ReadOnly null, meaning unknown.
                if (Common.Registry.UserSettings.DiscoverProjectWiseWriteOnlyFolders && (!discoveryViaRegitryFirst || !allLocationsKnown.Any(a => a.Guid == "PW" + projectGuid.ToString())))
                {
                    // A folder is read-only only when neither AuthorizationMask nor AddDeleteMask
                    // is set; either flag alone makes it writable.
                    var accessMask = (PwDotNet.AccessMasks)PwDotNet.aaApi_GetProjectNumericProperty(PwDotNet.ProjectProperty.AccessMask, projectIndex);
                    if (!accessMask.HasFlag(PwDotNet.AccessMasks.AuthorizationMask) && !accessMask.HasFlag(PwDotNet.AccessMasks.AddDeleteMask))                
                    {
                       ProjectWiseLogger.Instance.Log("No write access folder", projectId.ToString(), Diagnostics.ReportLevelType.MethodTrace);
                        projectReadOnlyStatus = true;
                    }
                    else
                    {
                        projectReadOnlyStatus = false;
                    }
                }
                
                var projectName = string.Empty;
                var dblocationGuid = "PW" + projectGuid.ToString();
                var foundDbLocation = allLocationsKnown.Where(a => a.Guid == dblocationGuid).FirstOrDefault();
                // A cached location is used only when the data source was already discovered. Its
                // DisplayPath gets a lowercase "pw:" prefix; otherwise the path comes from the
                // server by project id.
                if (foundDbLocation != null & discoveryViaRegitryFirst)
                {
                    projectName = "pw:" + foundDbLocation.DisplayPath;
                    if ((Common.Registry.UserSettings.DiscoverProjectWiseWriteOnlyFolders) & discoveryViaRegitryFirst)
                    {
                        projectReadOnlyStatus = null;
                    }
                }
                else
                {
                    projectName = PwDotNet.GetProjectExactPathById(projectId);
                }       

                var projectWiseFolderLocation = new ProjectWiseItem();
                projectWiseFolderLocation.ProjectWiseId = projectId;
                projectWiseFolderLocation.ReadOnly = projectReadOnlyStatus;
                projectWiseFolderLocation.ProjectWiseGuid = projectGuid.ToString();
                projectWiseFolderLocation.ProjectWiseItemFullPath = projectName;
                var lastModifiedEmail = DateTime.MinValue;
                // Folders carry no real time, only DateTime.MinValue tagged Utc.
                projectWiseFolderLocation.LastModifiedTime = DateTime.SpecifyKind(lastModifiedEmail, DateTimeKind.Utc);

                projectWiseFolderLocations.Add(projectWiseFolderLocation);
            }

            ProjectWiseLogger.Instance.Log("Number of locations discovered", projectWiseFolderLocations.Count.ToString(), Diagnostics.ReportLevelType.MethodTrace);
            // The discovered flag is written only after the loop completes, so an exception
            // earlier leaves it unset and the next call does the full access check again.
            SetCurrentUserRegistryValue("Software\\ValvaRo\\PWDiscovery", projectwiseDataSource, true);

            var loggedout = PwDotNet.aaApi_LogoutByHandle(PwDotNet.aaApi_GetActiveDatasource());
            ProjectWiseLogger.Instance.Log("Logged out from datasource: " + loggedout.ToString(), projectwiseDataSource, Diagnostics.ReportLevelType.MethodTrace);

            return projectWiseFolderLocations;
        }
    }
}
