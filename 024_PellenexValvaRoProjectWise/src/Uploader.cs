using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Common.Registry;
using Pellenex.Diagnostics;
using Pellenex.ProjectWise;

namespace Pellenex.ValvaRo.ProjectWise
{
    /// <summary> Uploads documents to ProjectWise </summary>
    public class Uploader : IDisposable
    {
        /// <summary>
        /// Owns the native session set up in the constructor. Dispose releases it once, and every
        /// public entry point that checks the disposed flag throws ObjectDisposedException after
        /// that.
        /// </summary>
        private readonly PwDotNet projectWiseDotNetWrapper;
        /// <summary>
        /// Static, so every Uploader in the process shares one token. It is fetched on the first
        /// IMS login that finds it empty, and cleared when a login with it fails, so the next login
        /// fetches a new one.
        /// </summary>
        private static string projectWiseToken;

        private bool disposed;

        /// <summary> Initializes a new instance of the <see cref="Uploader" /> class. </summary>
        public Uploader()
        {
            this.projectWiseDotNetWrapper = new PwDotNet();
            // Runs before any other call on the wrapper. Dispose undoes it with Uninitialize, so
            // each instance should be disposed exactly once.
            this.projectWiseDotNetWrapper.Initialize();
        }

        /// <summary>Uploads a document, given a local filepath and writable Projectwise path</summary>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="projectWiseLocation">The project wise location.</param>
        /// <returns>Project wise item to determine if the file has been uploaded or not</returns>
        public ProjectWiseItem UploadDocument(string sourceFilePath, string fileName, string projectWiseLocation)
        {
            ProjectWiseItem projectWiseItem = null;

            ProjectWiseLogger.Instance.Log("UploadDocument start", projectWiseLocation, ReportLevelType.InformationMessage);

            this.CheckDisposed();

            // The login path is built from the file name alone. For example, a location
            // "pw:\\srv\\Folder" and a file name "C:\\tmp\\a.msg" give "pw:\\srv\\Folder\\a.msg".
            // Only the data source part of this path matters for choosing credentials.
            var destinationDocumentAddress = Path.Combine(projectWiseLocation, Path.GetFileName(fileName));

            try
            {
                // Login must come before CreateDocument, because the project id and application id
                // lookups run on the logged-in session.
                this.LoginToProjectWise(destinationDocumentAddress);
                projectWiseItem = this.CreateDocument(sourceFilePath, fileName, projectWiseLocation);
            }
            catch (Exception exception)
            {
                ProjectWiseLogger.Instance.Log("Failed to create document", exception, ReportLevelType.ApplicationError);
                // The exception is rethrown after logging, so callers see the original failure and
                // stack.
                throw;
            }

            return projectWiseItem;
        }

        /// <summary>
        /// Delete document given the project wise location and old filename
        /// </summary>
        /// <param name="filePath">Local file path with path</param>
        /// <param name="projectWiseLocation">The project wise location.</param>
        public void DeleteItem(string filePath, string projectWiseLocation)
        {
            try
            {
                ProjectWiseLogger.Instance.Log("DeleteItem start", projectWiseLocation, ReportLevelType.InformationMessage);

                this.CheckDisposed();

                // The login path is the ProjectWise folder, as for uploads. The credential prompt
                // takes the data source from the sixth character of this string onward.
                this.LoginToProjectWise(projectWiseLocation);

                var projectId = PwDotNet.GetProjectIdByExactPath(projectWiseLocation);

                if (projectId == 0)
                {
                    var errorMessage = this.GetLastErrorCompleteDetails();
                    throw new ArgumentNullException("Project Id is zero. Error: " + errorMessage);
                }

                var numberOfDocuments = 0;
                var documentId = 0;

                // This selection fills a native result buffer that aaApi_GetDocumentId reads by
                // index. Any other select call before the loop ends would replace it.
                numberOfDocuments = PwDotNet.aaApi_SelectDocumentsByProjectId(projectId);

                for (var i = 0; i < numberOfDocuments; i++)
                {
                    documentId = PwDotNet.aaApi_GetDocumentId(i);
                    
                    var fileFromProjectFolder =
                        PwDotNet.GetDocumentNamePath(projectId, documentId);

                    // The stored name path must end filePath after a separator, so a stored "a.msg"
                    // matches neither "data.msg" nor "a.msg.msg", and an empty name matches nothing.
                    if (filePath.EndsWith("\\" + fileFromProjectFolder, StringComparison.Ordinal))
                    {
                        break;
                    }

                    // Reset on each miss so that, after the loop, zero means no document matched,
                    // including when the folder is empty.
                    documentId = 0;
                }

                if (documentId == 0)
                {
                    // ArgumentNullException is used here, and in the other zero-id checks, as a
                    // general failure signal. Callers that catch by type will see that exception
                    // type.
                    throw new ArgumentNullException("Document Id is zero. Error: Document Id cannot be found");
                }

                // The DOCDEL_Local mask is passed to aaApi_DeleteDocument together with the folder
                // and document ids.
                if (PwDotNet.aaApi_DeleteDocument(PwDotNet.DocumentDeleteMasks.DOCDEL_Local, projectId, documentId) == false)
                {
                    var errorMessage = this.GetLastErrorCompleteDetails();
                    throw new ArgumentNullException("Failed to delete document. Error: " + errorMessage);
                }
            }
            catch (Exception exception)
            {
                ProjectWiseLogger.Instance.Log("Failed to delete document", exception, ReportLevelType.ApplicationError);
                throw;
            }
        }

        /// <summary>
        /// Login to project wise
        /// </summary>
        /// <param name="destinationDocumentAddress"></param>
        public void LoginToProjectWise(string destinationDocumentAddress)
        {
            // This is very important because other users would have logged in
            // from outlook(or the same user might have logged in from another instance)
            // before this instance runs
            if (!PwDotNet.IsLoggedIn(destinationDocumentAddress))
            {
                var loginSuccessful = PwDotNet.LoginToProjectWiseWithDefaultCreds(destinationDocumentAddress);

                if (!loginSuccessful)
                {
                    ProjectWiseLogger.Instance.Log("Not able to login with default creds", this.GetLastErrorCompleteDetails(), ReportLevelType.InformationMessageWithStackStrace);
                    // Read before the fallbacks run, because later calls overwrite the last error.
                    var loginErrorId = PwDotNet.aaApi_GetLastErrorId();

                    if (UserSettings.EnableProjectWiseCredentialsPrompt)
                    {
                        // This can throw OnDialogCancelException, or throw when the attempt limit
                        // is reached. Both pass straight up to the caller.
                        var isAuthenticated = UserProfile.AuthenticateProjectWise(destinationDocumentAddress);
                        if (isAuthenticated == false)
                        {
                            var errorMessage = this.GetLastErrorCompleteDetails();
                            throw new InvalidOperationException("Could not login into Projectwise with given credentials. Error: " + errorMessage);
                        }
                    }
                    else if (UserSettings.AllowBentleyIMSAuthentication)
                    {
                        // Get token only when login fails
                        if (string.IsNullOrEmpty(projectWiseToken))
                        {
                            // A token that is empty, or a login with the token that fails, leaves
                            // no retry within this call.
                            projectWiseToken = ConnectionClientToken.GetLoginToken(destinationDocumentAddress);
                        }

                        if (string.IsNullOrEmpty(projectWiseToken))
                        {
                            throw new InvalidOperationException(string.Format("Unable to get login token from Connection Client. Error: {0}", this.GetLastErrorCompleteDetails()));
                        }

                        var loginSuccessFull = PwDotNet.LoginToProjectWiseUsingToken(destinationDocumentAddress, projectWiseToken);
                        if (loginSuccessFull == false)
                        {
                            projectWiseToken = null;
                            throw new InvalidOperationException(string.Format("Could not login into Projectwise using Bentley IMS. Error: {0}", this.GetLastErrorCompleteDetails()));
                        }
                    }
                    else
                    {
                        throw new InvalidOperationException(string.Format("Could not login into Projectwise. Error: {0}", this.GetLastErrorCompleteDetails()));
                    }
                }
            }
        }

        /// <summary>
        /// Check if a document exists in the projectwise location
        /// </summary>
        /// <param name="destinationDocumentAddress">Location of the file including filename and extension</param>
        /// <returns>True if the document does already exist in the projectwise location</returns>
        public bool DoesDocumentExists(string destinationDocumentAddress)
        {
            // The check does not log in first, so it depends on a session opened by an earlier
            // call.
            var documentExists = PwDotNet.IsDocumentExists(destinationDocumentAddress);

            if (documentExists)
            {
                // An existing document is treated as already filed, not as an error. The message
                // is logged at information level.
                var errorMessage = "File already exists in the ProjectWise location. Marking as successfully filed";
                ProjectWiseLogger.Instance.Log(errorMessage, destinationDocumentAddress, ReportLevelType.InformationMessageWithStackStrace);
            }

            return documentExists;
        }

        /// <summary> Dispose of ProjectWise reference </summary>
        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary> Dispose of managed
        /// and unmanaged resources </summary>
        /// <param name="disposing">Whether to dispose of managed resources</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the disposing path releases the native session. There is no finalizer, so an
            // undisposed instance never calls Uninitialize.
            if (disposing && !this.disposed)
            {
                this.projectWiseDotNetWrapper.Uninitialize();

                this.disposed = true;
            }
        }

        /// <summary>Builds the application id.</summary>
        /// <param name="path">The path.</param>
        /// <returns>An integer Application id.</returns>
        /// <exception cref="System.ArgumentNullException">path</exception>
        private int BuildApplicationIdFromPath(string path)
        {
            ProjectWiseLogger.Instance.Log("Build ApplicationId from path", path, ReportLevelType.InformationMessage);

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            // Only the extension matters. "C:\\tmp\\a.msg" gives ".msg", and a path with no
            // extension throws ArgumentNullException from BuildApplicationId.
            return this.BuildApplicationId(Path.GetExtension(path));
        }

        /// <summary>Builds the application id.</summary>
        /// <param name="extension">The extension.</param>
        /// <returns>An integer Application id.</returns>
        /// <exception cref="System.ArgumentNullException">extension</exception>
        private int BuildApplicationId(string extension)
        {
            ProjectWiseLogger.Instance.Log("Build ApplicationId - extension", extension, ReportLevelType.InformationMessage);

            if (string.IsNullOrWhiteSpace(extension))
            {
                throw new ArgumentNullException("extension");
            }

            this.CheckDisposed();

            // Zero means no application is registered for the extension. In that case it falls
            // back to the default application, which can itself be zero, and the callers reject
            // that.
            var applicationId = PwDotNet.aaApi_GetFExtensionApplication(extension);

            if (applicationId == 0)
            {
                applicationId = PwDotNet.aaApi_GetFExtensionDefaultApplication();
            }

            ProjectWiseLogger.Instance.Log("Built ApplicationId", applicationId.ToString(), ReportLevelType.InformationMessage);
            return applicationId;
        }

        /// <summary>Creates the document.</summary>
        /// <param name="sourceFilePath">The source file path.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="projectWiseLocation">The project wise location.</param>
        /// <returns>The project wise item of the created document.</returns>
        private ProjectWiseItem CreateDocument(string sourceFilePath, string fileName, string projectWiseLocation)
        {
            ProjectWiseLogger.Instance.Log("CreateDocument - High level", fileName, ReportLevelType.InformationMessage);
            var applicationId = this.BuildApplicationIdFromPath(sourceFilePath);

            if (applicationId == 0)
            {
                var errorMessage = this.GetLastErrorCompleteDetails();
                throw new ArgumentNullException("Application Id is zero. Error: " + errorMessage);
            }

            var projectId = PwDotNet.GetProjectIdByExactPath(projectWiseLocation);

            if (projectId == 0)
            {
                var errorMessage = this.GetLastErrorCompleteDetails();
                throw new ArgumentNullException("Project Id is zero. Error: " + errorMessage);
            }

            // Passing zero as the second argument asks for the workspace profile of the project
            // itself. No zero check is done on the result.
            var workspaceId = PwDotNet.aaApi_GetWorkspaceProfileId(projectId, 0);
            return this.CreateDocument(projectId, applicationId, workspaceId, sourceFilePath, fileName);
        }

        /// <summary>Creates the document.</summary>
        /// <param name="projectId">The project id.</param>
        /// <param name="applicationId">The application id.</param>
        /// <param name="workspaceId">The workspace id.</param>
        /// <param name="sourceFile">The source file.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The project wise item of the created document.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// fileName
        /// </exception>
        private ProjectWiseItem CreateDocument(int projectId, int applicationId, int workspaceId, string sourceFile, string fileName)
        {
            ProjectWiseLogger.Instance.Log("CreateDocument - with projectId", fileName, ReportLevelType.InformationMessage);

            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            this.CheckDisposed();
            // The same file name is used for both the stored file name and the document name, and
            // the name without its extension becomes the description. For example, "a.msg" gives
            // the name "a.msg" and the description "a".
            return this.CreateDocument(projectId, applicationId, workspaceId, sourceFile, fileName, fileName, Path.GetFileNameWithoutExtension(fileName));
        }

        /// <summary>Creates the document.</summary>
        /// <param name="projectId">The project id.</param>
        /// <param name="applicationId">The application id.</param>
        /// <param name="workspaceId">The workspace id.</param>
        /// <param name="sourceFile">The source file.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <returns>The project wise item of the created document.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">projectId - Project ID cannot be zero.</exception>
        /// <exception cref="System.ArgumentNullException">
        /// sourceFile
        /// or
        /// fileName
        /// or
        /// name
        /// or
        /// description
        /// </exception>
        /// <exception cref="System.ArgumentOutOfRangeException">applicationId - Application ID cannot be zero.</exception>
        /// <exception cref="System.Exception">Exception occured during creating document</exception>
        private ProjectWiseItem CreateDocument(
            int projectId,
            int applicationId,
            int workspaceId,
            string sourceFile,
            string fileName,
            string name,
            string description)
        {
            ProjectWiseLogger.Instance.Log("CreateDocument - Base", fileName, ReportLevelType.InformationMessage);

            if (projectId == 0)
            {
                throw new ArgumentOutOfRangeException("projectId", projectId, "Project ID cannot be zero");
            }

            if (applicationId == 0)
            {
                throw new ArgumentOutOfRangeException("applicationId", applicationId, "Application ID cannot be zero");
            }

            if (string.IsNullOrWhiteSpace(sourceFile))
            {
                throw new ArgumentNullException("sourceFile");
            }

            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            if (string.IsNullOrWhiteSpace(description))
            {
                throw new ArgumentNullException("description");
            }

            this.CheckDisposed();

            const int MaximumComment = 512;
            // The capacity is also the maximum, so the native call cannot grow the comment buffer
            // past 512 characters. The same value is passed as the buffer size.
            var comment = new StringBuilder(MaximumComment, MaximumComment);

            var documentId = 0;
            var isSuccess = 0;

            // The second 0 is the document id hint. DOCCRE_DontSetRO keeps the uploaded file
            // writable. The comment buffer and the final out value are ignored.
            isSuccess = PwDotNet.aaApi_CreateDocument(
                out documentId,
                projectId,
                0,
                103,
                PwDotNet.DocumentType.DOCTYPE_WithContent,
                applicationId,
                0,
                workspaceId,
                sourceFile,
                fileName,
                name,
                description,
                null,
                false,
                PwDotNet.DocumentCreationFlag.DOCCRE_DontSetRO,
                comment,
                MaximumComment,
                out _);

            // Zero means failure. In that case documentId is not used, and the last ProjectWise
            // error becomes the exception message.
            if (isSuccess == 0)
            {
                var errorMessage = this.GetLastErrorCompleteDetails();
                ProjectWiseLogger.Instance.Log(errorMessage, string.Empty, ReportLevelType.ApplicationError);
                throw new Exception(errorMessage);
            }

            var projectWiseItem = new ProjectWiseItem();

            projectWiseItem.ProjectWiseId = documentId;
            // The folder id is returned alongside the document id so that callers can address the
            // item later without a path lookup.
            projectWiseItem.ProjectWiseFolderId = projectId;
            ProjectWiseLogger.Instance.Log("File uploaded sucessfully to the projectwise location.", string.Empty, ReportLevelType.InformationMessage);
            return projectWiseItem;
        }

        /// <summary>
        /// The get last error
        /// </summary>
        /// <returns>The projectwise error message</returns>
        private string GetLastErrorCompleteDetails()
        {
            // All three parts come from the last ProjectWise call on this thread. Any call made
            // between the failure and this method would change them.
            var lastErrorId = PwDotNet.aaApi_GetLastErrorId();
            var lastErrorDetail = PwDotNet.aaApi_GetLastErrorDetail();
            var lastErrorMessage = PwDotNet.aaApi_GetLastErrorMessage();

            return string.Format(CultureInfo.InvariantCulture, "ProjectWise returned the following. {0}; {1}; Error code:{2}", lastErrorMessage, lastErrorDetail, lastErrorId);
        }

        /// <summary>Checks if disposed.</summary>
        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        /// <summary>
        /// Downloads all documents from the project wise location and its child
        /// </summary>
        /// <param name="projectWiseLocation">The project wise location.</param>
        /// <param name="downloadDirectory">The download directory.</param>
        private void DownloadDocumentsIncludingChildProjects(string projectWiseLocation, string downloadDirectory)
        {
            var projectId = PwDotNet.GetProjectIdByExactPath(projectWiseLocation);
            ProjectWiseLogger.Instance.Log("Project Id of the location", projectId.ToString(), ReportLevelType.InformationMessage);

            if (projectId == 0)
            {
                var errorMessage = this.GetLastErrorCompleteDetails();
                throw new ArgumentNullException("Project Id is zero. Error: " + errorMessage);
            }

            // The parent folder is downloaded before its children are selected. DownloadDocuments
            // runs its own document select, and doing that after selecting the children would
            // overwrite the child result buffer.
            this.DownloadDocuments(projectWiseLocation, downloadDirectory);

            // Minus one means the select failed. Zero children simply ends the recursion.
            var numberOfChildProjects = PwDotNet.aaApi_SelectChildProjects(projectId);
            if (numberOfChildProjects == -1)
            {
                var errorMessage = this.GetLastErrorCompleteDetails();
                throw new ArgumentNullException("Error selecting the child projects: " + errorMessage);
            }

            // The ids are copied out before recursing, because each recursive call runs new
            // selects that replace the shared native result buffer.
            var childProjectIds = new List<int>();
            for (var i = 0; i < numberOfChildProjects; i++)
            {
                var childProjectId = PwDotNet.aaApi_GetProjectId(i);
                if (childProjectId > 0)
                {
                    childProjectIds.Add(childProjectId);
                }
            }

            foreach (var childProjectId in childProjectIds)
            {
                var childProjectPath = PwDotNet.GetProjectExactPathById(childProjectId);
                // There is no depth or cycle guard. The recursion follows the folder tree as
                // ProjectWise reports it, and every file lands in the same flat download
                // directory.
                this.DownloadDocumentsIncludingChildProjects(childProjectPath, downloadDirectory);
            }
        }

        /// <summary>
        /// Downloads all documents from the project wise location
        /// </summary>
        /// <param name="projectWiseLocation">The project wise location.</param>
        /// <param name="downloadDirectory">The download directory.</param>
        private void DownloadDocuments(string projectWiseLocation, string downloadDirectory)
        {
            var projectId = PwDotNet.GetProjectIdByExactPath(projectWiseLocation);
            ProjectWiseLogger.Instance.Log("Project Id of the location", projectId.ToString(), ReportLevelType.InformationMessage);

            if (projectId == 0)
            {
                var errorMessage = this.GetLastErrorCompleteDetails();
                throw new ArgumentNullException("Project Id is zero. Error: " + errorMessage);
            }

            // Only documents whose application matches the one resolved for ".msg" are selected.
            var applicationId = this.BuildApplicationId(".msg");
            if (applicationId == 0)
            {
                var errorMessage = this.GetLastErrorCompleteDetails();
                throw new ArgumentNullException("Application Id is zero. Error: " + errorMessage);
            }

            var numberOfDocuments = PwDotNet.aaApi_SelectDocumentsByProp(
                projectId,
                0,
                103,
                10,
                applicationId,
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

            // Minus one signals an error, while zero documents is a valid empty folder.
            if (numberOfDocuments == -1)
            {
                var errorMessage = this.GetLastErrorCompleteDetails();
                throw new ArgumentNullException("Error selecting the documents: " + errorMessage);
            }

            ProjectWiseLogger.Instance.Log("Document count in project", numberOfDocuments.ToString(), ReportLevelType.InformationMessage);

            var maximumSize = 512;
            var destinationFile = new StringBuilder(maximumSize, maximumSize);
            var fileName = string.Empty;
            var documentId = 0;

            // Failures for a single document are logged, and the loop continues. One bad item does
            // not stop the rest of the folder.
            for (var j = 0; j < numberOfDocuments; j++)
            {
                fileName = string.Empty;
                documentId = PwDotNet.aaApi_GetDocumentId(j);

                // A zero id is logged but still passed to the copy-out call below, whose failure
                // is then logged too.
                if (documentId == 0)
                {
                    var errorMessage = this.GetLastErrorCompleteDetails();
                    ProjectWiseLogger.Instance.Log("Error getting the documentId: " + j.ToString(), errorMessage, ReportLevelType.ApplicationError);
                }

                // Copy out writes the path it used into the shared 512-character buffer. The
                // buffer is read only when the call succeeds.
                var copyOutStatus = PwDotNet.aaApi_CopyOutDocument(
                    projectId,
                    documentId,
                    downloadDirectory,
                    destinationFile,
                    maximumSize);

                if (copyOutStatus == false)
                {
                    var errorMessage = this.GetLastErrorCompleteDetails();
                    ProjectWiseLogger.Instance.Log("Error copying the document: " + documentId.ToString(), errorMessage, ReportLevelType.ApplicationError);
                }
                else
                {
                    fileName = destinationFile.ToString();
                    ProjectWiseLogger.Instance.Log("Document copy out: Success " + documentId.ToString(), fileName, ReportLevelType.InformationMessage);
                }
            }
        }
    }
}
