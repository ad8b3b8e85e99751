/*
 * Uploads a local message file as a document into a ViewPoint container. The location string is
 * resolved in one of two ways: as '&'-separated key=value pairs carrying a containerguid, or as a
 * slash-separated enterprise/folder path walked level by level through the query service. Upload
 * validates its arguments, may shorten the name, and searches the container for a same-named
 * document. Depending on what it finds, it adds the file to that document's current revision,
 * skips the upload, or creates a new document, attaches the file and optionally sets a configured
 * status. Resolved folder paths are kept in a static cache shared by all calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FourProjectsAPI;
using Common.Registry;

namespace ValvaRo.Viewpoint
{
    /// <summary>
    /// Entry point to upload message to a viewpoint location.
    /// </summary>
    public static class Uploader
    {
        /// <summary>
        /// Maps a folder path string, exactly as passed after prefix removal, to its resolved
        /// container id. It uses the default case-sensitive comparer, it is filled only after a
        /// complete successful folder walk, and nothing here removes entries.
        /// </summary>
        private static Dictionary<string, string> folderPathContainerGuids = new Dictionary<string, string>();
        private static string Token = string.Empty;
     
        /// <summary>
        /// Main Entry point to upload to ViewPoint
        /// </summary>
        /// <param name="viewPointFolderPath">Folder path where the outlook message is supposed to be saved in the ViewPoint</param>
        /// <param name="sourceFilePath">Local path of the msg document</param>
        /// <param name="destinationFilename">Full name of the document in the ViewPoint</param>
        /// <param name="overWriteFile"> it uploads the attachment files even if the same name already exists.</param>
        public static void Upload(string viewPointFolderPath, string sourceFilePath, string destinationFilename, bool overWriteFile=false)
        {
            Guid guid = Guid.Empty;
            // Delegates to the full overload and discards the resulting document id.
            Upload(viewPointFolderPath, sourceFilePath, destinationFilename, out guid, overWriteFile);
        }

        /// <summary>
        /// Main Entry point to upload to ViewPoint
        /// </summary>
        /// <param name="viewPointFolderPath">Folder path where the outlook message is supposed to be saved in the ViewPoint</param>
        /// <param name="sourceFilePath">Local path of the msg document</param>
        /// <param name="destinationFilename">Full name of the document in the ViewPoint</param>
        /// <param name="overWriteFile"> it uploads the attachment files even if the same name already exists.</param>
        /// <param name="uploadedDocumentId"> Output parameter of Uploaded Message document ID in the view point.</param>
        public static void Upload(string viewPointFolderPath, string sourceFilePath, string destinationFilename, out Guid uploadedDocumentId, bool overWriteFile = false)
        {

            ViewpointLogger.Instance.Log("Upload to ViewPoint started", viewPointFolderPath);


            // Removes every occurrence of the prefix, in any letter case and anywhere in the
            // string, so "ViewPoint:Ent/Proj" becomes "Ent/Proj". A location that is only the
            // prefix ends up empty and fails the check below.
            Regex regex = new Regex("Viewpoint:", RegexOptions.IgnoreCase);
            viewPointFolderPath = regex.Replace(viewPointFolderPath, String.Empty);

            if (string.IsNullOrEmpty(viewPointFolderPath))
            {
                ViewpointLogger.Instance.Log("Folder path is either null or empty", viewPointFolderPath, Pellenex.Diagnostics.ReportLevelType.Error);
                throw new ArgumentException("Folder path is either null or empty", viewPointFolderPath);
            }

            if (string.IsNullOrEmpty(sourceFilePath))
            {
                ViewpointLogger.Instance.Log("Source file path is either null or empty", sourceFilePath, Pellenex.Diagnostics.ReportLevelType.Error);
                throw new ArgumentException("Source file path is either null or empty", sourceFilePath);
            }

            if (string.IsNullOrEmpty(destinationFilename))
            {
                ViewpointLogger.Instance.Log("Destination Filename is either null or empty", destinationFilename, Pellenex.Diagnostics.ReportLevelType.Error);
                throw new ArgumentException("Destination Filename is either null or empty", destinationFilename);
            }

            // Backward Compatibility for the Filename change
            if (destinationFilename.Length > 100)
            {
                // if Filename pattern starts with Date/Time field and we have received file name more than valid length, we need to truncate the filename.
                string datePattern = "%Sent_Y%-%Sent_m%-%Sent_d%_%Sent_H%%Sent_M%%Sent_S%";
                // An unset pattern is the default one, which starts with the date too.
                if ((UserSettings.ReceivedFilenamePattern ?? datePattern).StartsWith(datePattern, StringComparison.OrdinalIgnoreCase))
                {
                    string extension = Path.GetExtension(destinationFilename);
                    // Truncation uses the configured maximum length, not the 100 in the test, and
                    // keeps the extension. With a maximum of 100 and ".msg", the stem is cut to 95
                    // characters, giving 99 in all; a name already shorter than that is kept. A
                    // maximum smaller than the extension length plus one makes Substring throw.
                    destinationFilename = destinationFilename.Substring(0, Math.Min(destinationFilename.Length - extension.Length, UserSettings.ViewPointFileNameMaximumLength - extension.Length-1)) + extension;

                    // Logs the already shortened name, not the one received.
                    ViewpointLogger.Instance.Log("Destination Filename is more than 100 characters", destinationFilename, Pellenex.Diagnostics.ReportLevelType.Warning);
                }
            }

            string containerguid = string.Empty;
            string token = string.Empty;
            var kvps = new Dictionary<string, string>();
            // Only pieces that split on '=' into exactly two non-empty parts are kept, with
            // lower-cased keys. For example "ContainerGuid=abc&x=y" gives containerguid→abc and
            // x→y, while a value that itself contains '=' is dropped. A plain path such as
            // "Ent/Proj" yields no pairs and falls to the folder walk. A key repeated in different
            // letter case makes Add throw.
            var values = viewPointFolderPath.Split("&".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (var pair in values)
            {
                var data = pair.Split("=".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                if (data.Length == 2)
                {
                    var key = data[0];
                    var value = data[1];
                    if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                    {
                        kvps.Add(key.ToLower(), value);
                    }
                }
            }


            // With an explicit container id there is no lookup and nothing is cached.
            // Authentication still has to succeed and return a non-empty token.
            if (kvps.ContainsKey("containerguid"))
            {
                containerguid = kvps["containerguid"].Trim();
                ViewpointLogger.Instance.Log("Retrieved containerguid of the location", containerguid);

                //Validate the credentials.
                if (!Authenticate(out token) || string.IsNullOrEmpty(token))
                {
                    throw new Exception("Unable to authenticate with the ViewPoint credentials");
                }
            }
            else
            {
                ViewpointLogger.Instance.Log("Retrieving the Guid if it is folder structure", viewPointFolderPath);
                GetDetailsFromFolderStructure(viewPointFolderPath, out token, out containerguid);

            }

            // Also catches a containerguid value made only of spaces, which Trim reduces to an
            // empty string.
            if (string.IsNullOrEmpty(containerguid))
            {
                string errorMessage = "Could not retrieve the guid of the Viewpoint location. Check if location path is in correct format";
                ViewpointLogger.Instance.Log(errorMessage, viewPointFolderPath);
                throw new Exception(errorMessage);
            }

            // Throws a FormatException if the text is not in a GUID format.
            Guid containerGUID = new Guid(containerguid);

            // Search the Viewpoint to find whether the document already exists or not
            var results = SdkQueryList.Search(
                        new FourProjectsAPI.QueryListService.QueryListRequestInfo
                        {
                            SearchString = "select id, name from document",
                            SearchContext = containerGUID,
                            RecursiveSearch = false,
                            LatestRevisionOnly = true
                        }, token);

            // If the search itself fails, the duplicate check is skipped and a new document is
            // created anyway.
            if (results.Success)
            {
                var dictionary = SdkQueryList.ResponseToDictionary((FourProjectsAPI.QueryListService.QueryListResponseInfo)results.ResultObject);
                // Compares the possibly truncated name case-insensitively against the names found
                // directly in the container; the first match is used.
                var existingDocument = dictionary.FirstOrDefault(item => string.Compare(destinationFilename, item["Name"], StringComparison.OrdinalIgnoreCase) == 0);
                if (existingDocument != null)
                {
                    // The caller receives the existing document's id even when the upload is
                    // skipped; an id that does not parse leaves Guid.Empty.
                    Guid.TryParse(existingDocument["ID"], out uploadedDocumentId);
                    if (overWriteFile)
                    {
                        OverWriteDocument(token, sourceFilePath, destinationFilename, uploadedDocumentId);
                        return;
                    }
                    else
                    {
                        ViewpointLogger.Instance.Log("File with same name already exists. Skipping uploading", destinationFilename);
                        return;
                    }
                }
            }

            // The new document is only built in memory here; nothing is stored until Save.
            SdkDocument newDocument = new SdkDocument(token);
            newDocument.ParentID = containerGUID;
            newDocument.Name = destinationFilename;

            if (UserSettings.EnableViewPointDescription)
            {
                string description = string.Empty;
                // The description is the text after the last underscore, with ".msg" removed
                // case-sensitively. For example "Report_Budget Review.msg" gives "Budget Review".
                // A name with no underscore keeps the whole name minus ".msg".
                int idxFilenameSeparator = destinationFilename.LastIndexOf("_");
                if (idxFilenameSeparator != -1)
                {
                    idxFilenameSeparator += 1;
                    description = destinationFilename.Substring(idxFilenameSeparator).Replace(".msg", string.Empty);
                }
                else
                {
                    description = destinationFilename.Replace(".msg", string.Empty);
                }

                newDocument.Description = description;
            }

            // The logged-in profile becomes both owner and creator, copied field by field into the
            // document service's UserItem.
            var userProfile = SdkAuthentication.RetrieveLoggedInProfileInformation(token);
            var userItem = new FourProjectsAPI.DocumentService.UserItem
            {
                ID = userProfile.ID,
                JobTitle = userProfile.JobTitle,
                Name = userProfile.Name,
                Organisation = userProfile.Organisation,
                ProfileName = userProfile.ProfileName
            };
            newDocument.Owner = userItem;
            newDocument.CreatedBy = userItem;


            // The container's default status is copied into a StatusItem and applied to the first
            // revision only if the unsaved document already has a revision.
            var containerDefaultStatus = new SdkDocumentContainer(containerGUID, SdkDocumentContainer.IDType.ContainerID, token).DefaultStatus;
            var defaultStatus = new FourProjectsAPI.DocumentService.StatusItem
            {
                ContextID = containerDefaultStatus.ContextID,
                ID = containerDefaultStatus.ID,
                Name = containerDefaultStatus.Name,
                Description = containerDefaultStatus.Description,
                FullPath = containerDefaultStatus.FullPath
            };

            if (newDocument.Revisions.Length > 0)
            {
                newDocument.Revisions[0].Status = defaultStatus;
            }

            // The document is saved before the file is attached to its current revision. A failed
            // save throws, and no file is added.
            var saveResult = newDocument.Save();
            if (saveResult.Success)
            {

                var addResult = newDocument.AddFile(newDocument.CurrentRevisionID, sourceFilePath, true);
                if (addResult.Success)
                {
                    // The out id is set only on this path; every other path through this block
                    // throws.
                    uploadedDocumentId = newDocument.ID;

                    ViewpointLogger.Instance.Log("Upload to ViewPoint is successfully completed", addResult.ObjectID.ToString());

                    // An optional second step reloads the document by id and picks the first
                    // status on its first revision whose name matches the setting
                    // case-insensitively. If there is no revision or no match, nothing happens. A
                    // failed status save is logged but not thrown, so the upload still counts as
                    // done.
                    string statusName = UserSettings.StatusForViewPoint;
                    if (!string.IsNullOrEmpty(statusName))
                    {
                        SdkDocument document = new SdkDocument(uploadedDocumentId, token);
                        if (document.Revisions.Length > 0)
                        {
                            var statusItems = document.Revisions[0].AvailableStatuses.Where(item => item.Name.Equals(statusName, StringComparison.OrdinalIgnoreCase)).ToList();
                            if (statusItems.Count > 0)
                            {
                                var docStatus = statusItems[0];
                                document.Revisions[0].Status = docStatus;
                                var saveStatusResult = document.Save();
                                if (saveStatusResult.Success)
                                {
                                    ViewpointLogger.Instance.Log("Status updated", saveStatusResult.ObjectID.ToString());
                                }
                                else
                                {
                                    ViewpointLogger.Instance.Log("Status update failed", saveStatusResult.Message, Pellenex.Diagnostics.ReportLevelType.Error);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A failed attach throws after the document has already been saved; nothing
                    // here removes that empty document.
                    string errorMessage = "Could not upload message to the document in the ViewPoint Location. Error: " + addResult.Message;
                    ViewpointLogger.Instance.Log(errorMessage, containerguid, Pellenex.Diagnostics.ReportLevelType.Error);
                    throw new Exception(errorMessage);
                }
            }
            else
            {
                string errorMessage = "Could not create a document in the ViewPoint Location. Error: " + saveResult.Message;
                ViewpointLogger.Instance.Log(errorMessage, containerguid);
                throw new Exception(errorMessage);
            }


        }

        /// <summary>
        /// Adds the new file to the current revision of an existing document. Name, description,
        /// owner and status are left unchanged, and a failed add is logged and thrown.
        /// </summary>
        private static void OverWriteDocument(string token, string sourceFilePath, string destinationFilename, Guid uploadedDocumentId)
        {
            SdkDocument document = new SdkDocument(uploadedDocumentId, token);
            var addResult = document.AddFile(document.CurrentRevisionID, sourceFilePath, true);
            if (addResult.Success)
            {
                ViewpointLogger.Instance.Log("Upload to ViewPoint is successfully overwritten and completed", addResult.ObjectID.ToString());
            }
            else
            {
                string errorMessage = "Could not overwrite the document in the ViewPoint Location. Error: " + addResult.Message;
                ViewpointLogger.Instance.Log(errorMessage, destinationFilename, Pellenex.Diagnostics.ReportLevelType.Error);
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// Reads the stored ViewPoint authentication info and returns the token even when the
        /// status is not Valid; the caller checks both the result and the token. Unlike
        /// UserProfile.AuthenticateFromStore, it does not reset stored info on failure.
        /// </summary>
        private static bool Authenticate(out string token)
        {
            string appName = "ViewPoint";
            string appNameInLower = "viewpoint";
            var authInfo = ValvaRo.Authentication.AuthenticationInfoProvider.Instance.GetAuthenticationInfo(appName, appNameInLower);
            token = authInfo.AuthenticationTokenAsString;
            return authInfo.Status == ValvaRo.Authentication.AuthenticationInfoStatus.Valid;
        }

        /// <summary>
        /// Resolves a path such as "Ent/Proj/Docs" to a container id. The first segment is matched
        /// to an enterprise name, and each later segment to a child of the previous level. The
        /// result is cached per path, and the method throws if authentication or any folder lookup
        /// fails.
        /// </summary>
        private static void GetDetailsFromFolderStructure(string folderPath, out string token, out string containerguid)
        {
            containerguid = string.Empty;
            token = string.Empty;

            char[] chars = { '\\', '/' };
            var pathSegments = folderPath.Split(chars, StringSplitOptions.RemoveEmptyEntries);
            // Names are matched against both the trimmed and the raw segments. For example " Ent /
            // Proj " splits into " Ent " and " Proj ", which trim to "Ent" and "Proj", and either
            // form can match.
            var parts = pathSegments.Select(str => str.Trim()).ToArray();

            // Authentication runs before the cache check, so even a cached path yields a token for
            // the later calls.
            if (UserProfile.AuthenticateFromStore(folderPath, out token) == false)
            {
                throw new Exception("Unable to authenticate with the ViewPoint credentials");
            }


            if (folderPathContainerGuids.ContainsKey(folderPath))
            {
                containerguid = folderPathContainerGuids[folderPath];
                ViewpointLogger.Instance.Log("Retrieved containerguid from cache", string.Empty);
                return;
            }

            // Lists the enterprises visible to the token so the first segment can be matched
            // against them.
            var request = new FourProjectsAPI.QueryListService.QueryListRequestInfo();
            request.SearchString = "select id, name from enterprise";
            request.SearchContext = new Guid("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF");
            request.RecursiveSearch = false;
            request.LatestRevisionOnly = true;

            string enterpriseId = string.Empty;
            var result = SdkQueryList.Search(request, token);
            if (result.Success)
            {
                var dictionary = SdkQueryList.ResponseToDictionary((FourProjectsAPI.QueryListService.QueryListResponseInfo)result.ResultObject);
                foreach (var dict in dictionary)
                {
                    if (string.Compare(parts[0], dict["Name"], StringComparison.OrdinalIgnoreCase) == 0
                        || string.Compare(pathSegments[0], dict["Name"], StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        enterpriseId = dict["ID"];
                        ViewpointLogger.Instance.Log("Retrieved enterprise ID with the token", string.Empty);
                        break;
                    }
                }
            }

            // k is the first segment treated as a folder. If the enterprise is found, segment 0 is
            // used up and the walk starts at 1. If it is not found, every segment, including the
            // first, is looked up as a folder under the fallback root id.
            int k = 1;
            if (string.IsNullOrEmpty(enterpriseId))
            {
                ViewpointLogger.Instance.Log("Unable to find Enterprise with the ViewPoint credentials", string.Empty, Pellenex.Diagnostics.ReportLevelType.Warning);
                k = 0;
                enterpriseId = "FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF";
            }

            var parentId = enterpriseId;
            bool found = false;
            // Each step lists the children of the current parent and descends into the first name
            // match. For "Ent/Proj/Docs" with Ent found, i=1 finds Proj under Ent, then i=2 finds
            // Docs under Proj.
            for (int i = k; i < parts.Count(); i++)
            {
                found = false;
                var folder = parts[i];

                var resultSet = SdkQueryList.RetrieveTree(new Guid(parentId), token);
                if (resultSet.Success)
                {
                    var dictionary = SdkQueryList.ResponseToDictionary((FourProjectsAPI.QueryListService.QueryListResponseInfo)resultSet.ResultObject);
                    foreach (var dict in dictionary)
                    {
                        if (string.Compare(parts[i], dict["Name"], StringComparison.OrdinalIgnoreCase) == 0
                            || string.Compare(pathSegments[i], dict["Name"], StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            parentId = dict["ID"];
                            found = true;
                            break;
                        }
                    }
                }

                // A failed tree query also lands here, because found stays false. The message uses
                // the trimmed segment name.
                if (!found || string.IsNullOrEmpty(parentId))
                {
                    throw new Exception("Unable to find the folder " + folder + " inside the Enterprise. Check if location path is in correct format.");
                }
            }

            // The path is cached only after every segment resolved; the earlier ContainsKey check
            // in this call keeps Add from seeing a duplicate key.
            containerguid = parentId;
            folderPathContainerGuids.Add(folderPath, containerguid);
        }
    }
}
