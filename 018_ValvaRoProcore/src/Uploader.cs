/*
 * Uploads a local file into a Procore folder in one of two ways. One is a single multipart POST to
 * the files endpoint. The other is a two-step flow that first sends the bytes to storage through
 * an upload slot, then creates or patches the file record with the returned uuid. The synchronous
 * entry points strip the 'Procore:' prefix, resolve company, project and folder ids from the path,
 * and block on the async methods. A registry DWORD picks the flow for new files, while updates
 * always use two steps, and a verbosity value above 5 adds trace logging of request details.
 */
using Common.Registry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ValvaRo.Procore
{
    public class Uploader
    {
        /// <summary>
        /// Read once when the class is first used, so later changes to the setting are not seen by
        /// this process.
        /// </summary>
        static string apiURL = UserSettings.ProcoreAPIUrl;

        public static bool Upload(string procoreFolderPath, string sourceFilePath, string destinationFilename)
        {
            // The save files button adds Procore: to the beginning of the filepath, we need to strip it
            Regex rx = new Regex("Procore:", RegexOptions.IgnoreCase);
            // Regex.Replace removes every match, not only a leading one, so 'procore:A/Procore:B'
            // becomes 'A/B'.
            procoreFolderPath = rx.Replace(procoreFolderPath, String.Empty);

            ProcoreLogger.Instance.Log("Uploading to procore", $"{procoreFolderPath}\\{destinationFilename}", Pellenex.Diagnostics.ReportLevelType.Trace);

            // This is checked after stripping, so a path of just 'Procore:' is rejected here.
            if (string.IsNullOrEmpty(procoreFolderPath))
            {
                ProcoreLogger.Instance.Log("Folder path is either null or empty", string.Empty, Pellenex.Diagnostics.ReportLevelType.Error);
                throw new ArgumentException("Folder path is either null or empty", string.Empty);
            }

            Utilities.GetFolderDetails(procoreFolderPath, out string companyId, out string projectId, out string folderId);


            // With the registry key or value absent, this takes the two-step branch.
            if (!UseOneStepUploads())
            {
                // .Result blocks the caller, and exceptions thrown inside the task arrive wrapped
                // in AggregateException.
                return CreateUpload(companyId, projectId, folderId, destinationFilename, sourceFilePath).Result;
            }
            else
            {
                return CreateOneStepUpload(companyId, projectId, folderId, destinationFilename, sourceFilePath).Result;
            }

        }

        /// <summary>
        /// Sends the name, tracking flag, parent folder and file bytes in one multipart request.
        /// Returns true on success or when the API reports the name as taken. Any other error
        /// status gives false rather than an exception.
        /// </summary>
        public static async Task<bool> CreateOneStepUpload(string companyId, string project_id, string folder_id, string fileName, string sourceFilePath)
        {
            int logVerbosity = GetLogVerbosity();
            // Each call builds its own HttpClient, so the token is applied per client rather than
            // shared.
            string accessToken = Utilities.GetProcoreToken();

            MultipartFormDataContent multipartFormData = new MultipartFormDataContent();
            multipartFormData.Add(new StringContent(fileName), "file[name]");
            multipartFormData.Add(new StringContent("true"), "file[is_tracked]");
            multipartFormData.Add(new StringContent(folder_id), "file[parent_id]");
            // The file handle is owned by the multipart content, which is disposed with the client,
            // so the file is closed once the upload ends.
            StreamContent fileContent = new StreamContent(File.Open(sourceFilePath, FileMode.Open, FileAccess.Read));
            // The part name and file name are both 'file[data]'; the stored name comes from the
            // file[name] field.
            multipartFormData.Add(fileContent, "file[data]", "file[data]");

            using (multipartFormData)
            using (var client = Utilities.CreateProcoreClient())
            {
                Utilities.ApplyProcoreAuthHeaders(client, accessToken, companyId);
                if (logVerbosity > 5)
                {
                    ProcoreLogger.Instance.Log("CreateOneStepUpload Procore-Company-Id", companyId, Pellenex.Diagnostics.ReportLevelType.Trace);
                    ProcoreLogger.Instance.Log("CreateOneStepUpload apiURL", apiURL, Pellenex.Diagnostics.ReportLevelType.Trace);
                    ProcoreLogger.Instance.Log("CreateOneStepUpload project_id", project_id, Pellenex.Diagnostics.ReportLevelType.Trace);
                }

                // The project id goes in the query string, and the folder comes from the parent_id
                // form field.
                var url = apiURL + "/files/?project_id=" + project_id;

                HttpResponseMessage response = await client.PostAsync(url, multipartFormData);
                string responseString = await response.Content.ReadAsStringAsync();
                // Duplicate detection is an exact, case-insensitive match on the whole body, so
                // any extra error or whitespace turns it into an ordinary failure.
                var duplicateFileResponse = "{\"errors\":{\"name\":[\"has already been taken\"]}}";
                if (!response.IsSuccessStatusCode && !string.IsNullOrEmpty(responseString) && responseString.Equals(duplicateFileResponse, StringComparison.OrdinalIgnoreCase))
                {
                    ProcoreLogger.Instance.Log("file already exists in procore, skipping filing", fileName, Pellenex.Diagnostics.ReportLevelType.Trace);
                    return true;
                }
                // This logging runs only after the duplicate check, so a name-taken response is
                // not logged here.
                if (logVerbosity > 5)
                {
                    ProcoreLogger.Instance.Log("CreateOneStepUpload response", responseString, Pellenex.Diagnostics.ReportLevelType.Trace);
                }

                if (!response.IsSuccessStatusCode)
                {
                    ProcoreLogger.Instance.Log("CreateOneStepUpload error status", response.StatusCode.ToString(), Pellenex.Diagnostics.ReportLevelType.Trace);
                    ProcoreLogger.Instance.Log("CreateOneStepUpload error response", responseString, Pellenex.Diagnostics.ReportLevelType.Trace);

                    return false;
                }

                // Parsed only after the status checks, so an error body that is not JSON gives false.
                JObject jObj = JObject.Parse(responseString);
            }
            // Reached only after a success status and a body that parsed as JSON.
            ProcoreLogger.Instance.Log("CreateOneStepUpload completed ok", fileName, Pellenex.Diagnostics.ReportLevelType.Trace);

            return true;
        }

        /// <summary>
        /// In the two-step flow, CreateDirectUpload stores the bytes and returns the slot uuid,
        /// then a JSON POST creates the file record that refers to it through direct_upload_key. A
        /// name-taken response returns true. Other error statuses throw HttpRequestException from
        /// EnsureSuccessStatusCode, unlike the one-step path, which returns false.
        /// </summary>
        public static async Task<bool> CreateUpload(string companyId, string project_id, string folder_id, string fileName, string sourceFilePath)
        {
            int logVerbosity = GetLogVerbosity();
            string accessToken = Utilities.GetProcoreToken();
            // Create an Upload //
            string responseString = await CreateDirectUpload(companyId, project_id, folder_id, fileName, sourceFilePath);
            // CreateDirectUpload returns the uuid text, so an empty string means the slot response
            // carried no uuid.
            if (string.IsNullOrEmpty(responseString))
            {
                ProcoreLogger.Instance.Log("File upload has not been successful", fileName, Pellenex.Diagnostics.ReportLevelType.Error);

                throw new Exception("File upload has not been successful");
            }
            ProcoreLogger.Instance.Log("File uploaded to storage", fileName, Pellenex.Diagnostics.ReportLevelType.Trace);

            // Create a File //
            using (var client = Utilities.CreateProcoreClient())
            {
                // description repeats the file name. is_tracked is a JSON boolean here, while the
                // one-step form sends the string 'true'.
                var jsonFileData = JsonConvert.SerializeObject(new
                {
                    file = new
                    {
                        parent_id = folder_id,
                        name = fileName,
                        is_tracked = true,
                        description = fileName,
                        direct_upload_key = responseString
                    }
                });

                var content = new StringContent(jsonFileData, Encoding.UTF8, "application/json");

                Utilities.ApplyProcoreAuthHeaders(client, accessToken, companyId);
                if (logVerbosity > 5)
                {
                    ProcoreLogger.Instance.Log("Procore CreateUpload jsonFileData", jsonFileData, Pellenex.Diagnostics.ReportLevelType.Trace);
                    ProcoreLogger.Instance.Log("Procore CreateUpload Procore-Company-Id", companyId, Pellenex.Diagnostics.ReportLevelType.Trace);
                    ProcoreLogger.Instance.Log("Procore CreateUpload apiURL", apiURL, Pellenex.Diagnostics.ReportLevelType.Trace);
                    ProcoreLogger.Instance.Log("Procore CreateUpload project_id", project_id, Pellenex.Diagnostics.ReportLevelType.Trace);
                }
                HttpResponseMessage response = await client.PostAsync(apiURL + "/files/?project_id=" + project_id, content);

                string responseString2 = await response.Content.ReadAsStringAsync();
                var duplicateFileResponse = "{\"errors\":{\"name\":[\"has already been taken\"]}}";
                if (!response.IsSuccessStatusCode && !string.IsNullOrEmpty(responseString2) && responseString2.Equals(duplicateFileResponse, StringComparison.OrdinalIgnoreCase))
                {
                    ProcoreLogger.Instance.Log("File already exists in procore, skipping filing", fileName, Pellenex.Diagnostics.ReportLevelType.Trace);
                    return true;

                }
                response.EnsureSuccessStatusCode();

                // A success body that is not JSON throws here, so completion is logged only for
                // responses that parse.
                JObject jObj = JObject.Parse(responseString2);
            }
            ProcoreLogger.Instance.Log("Procore file upload complete", fileName, Pellenex.Diagnostics.ReportLevelType.Trace);
            return true;
        }

        #region Log verbosity overwrite
        ///<summary> 
        /// SOFTWARE\ValvaRo\RCS\general 
        /// logging verbosity: procore 0, default
        /// </summary>
        public static int GetLogVerbosity()
        {
            // Stays 0 when the key or value is missing. TryParse also yields 0 for non-numeric
            // text, so 'high' gives 0, while 7 gives 7 and turns on the trace logging guarded by >
            // 5.
            int verbosity = 0;
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\\\ValvaRo\\\\RCS\\\\general"))
            {
                if (key != null)
                {
                    object value = key.GetValue("logging verbosity: procore");
                    if (value != null)
                    {
                        int.TryParse(value.ToString(), out verbosity);
                    }


                }
            }
            return verbosity;
        }
        #endregion

        /// <summary>
        /// SOFTWARE\ValvaRo\RCS\general 
        /// procore: use one step uploads: DWORD
        /// Default 0
        /// 0 = the non-default, safer, but slower method of filing two-step upload 
        /// 1 = fast filing but not well tested. 
        /// </summary>
        public static bool UseOneStepUploads()
        {
            // Defaults to false, the two-step flow, when the key or value is absent.
            bool oneStepUploads = false;
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\\\ValvaRo\\\\RCS\\\\general"))
            {
                if (key != null)
                {
                    object value = key.GetValue("procore: use one step uploads");
                    if (value != null)
                    {
                        // The cast unboxes the raw registry object, so the value must be a DWORD;
                        // a string value throws InvalidCastException. Any nonzero DWORD, such as
                        // 2, means true.
                        oneStepUploads = (int)value != 0;
                    }
                }
            }
            return oneStepUploads;
        }

        /// <summary>
        /// Asks the project uploads endpoint for an upload slot, then posts the file to the
        /// returned storage URL together with the returned form fields. Returns the slot's uuid,
        /// which callers pass on as direct_upload_key. Both HTTP steps call
        /// EnsureSuccessStatusCode, so a failed slot request or storage post throws and no uuid is
        /// returned.
        /// </summary>
        public static async Task<string> CreateDirectUpload(string companyId, string project_id, string folder_id, string fileName, string sourceFilePath)
        {
            string uuid = string.Empty;
            string accessToken = Utilities.GetProcoreToken();
            JObject jResp = null;

            using (var client = Utilities.CreateProcoreClient())
            {
                // The slot request carries only the file name.
                var content = new StringContent(JsonConvert.SerializeObject(new { response_filename = fileName }), Encoding.UTF8, "application/json");

                Utilities.ApplyProcoreAuthHeaders(client, accessToken, companyId);
                HttpResponseMessage response = await client.PostAsync(apiURL + "/projects/" + project_id + "/uploads", content);
                response.EnsureSuccessStatusCode();
                // url, uuid and fields are read from this body after the client is disposed; a
                // missing url or uuid makes ToString on a null token throw.
                jResp = JObject.Parse(await response.Content.ReadAsStringAsync());
            }

            // Upload File //
            MultipartFormDataContent multipartFormData = new MultipartFormDataContent();
            string url = jResp["url"].ToString();
            uuid = jResp["uuid"].ToString();
            //Retrieve fields of form
            var FieldsDict = jResp["fields"].ToObject<Dictionary<string, string>>();

            // Each field from the slot response is copied into the form unchanged, ahead of the
            // file part.
            foreach (var key in FieldsDict.Keys)
            {
                string val = FieldsDict[key];
                //Iterate and add the fields
                multipartFormData.Add(new StringContent(val), key);
            }

            StreamContent fileContent = new StreamContent(File.Open(sourceFilePath, FileMode.Open, FileAccess.Read));
            // The file part goes in last, under the part name 'file'.
            multipartFormData.Add(fileContent, "file");


            // A second client is used for the storage URL with no auth headers; only the API calls
            // carry the token. Disposing the multipart content closes the file.
            using (multipartFormData)
            using (var client = Utilities.CreateProcoreClient())
            {
                HttpResponseMessage response = await client.PostAsync(url, multipartFormData);
                response.EnsureSuccessStatusCode();
                string responseString = await response.Content.ReadAsStringAsync();
            }
            return uuid;
        }

        #region Update File
        /// <summary>
        /// Handles the path the same way as Upload, but always uses the two-step flow and patches
        /// an existing file id instead of creating a record; the one-step registry setting is not
        /// read here.
        /// </summary>
        public static bool UpdateFile(string procoreFolderPath, string sourceFilePath, string destinationFilename, string fileId)
        {
            // The save files button adds Procore: to the beginning of the filepath, we need to strip it
            Regex rx = new Regex("Procore:", RegexOptions.IgnoreCase);
            procoreFolderPath = rx.Replace(procoreFolderPath, String.Empty);

            ProcoreLogger.Instance.Log("Updating file in procore started", procoreFolderPath, Pellenex.Diagnostics.ReportLevelType.Trace);

            if (string.IsNullOrEmpty(procoreFolderPath))
            {
                ProcoreLogger.Instance.Log("Folder path is either null or empty", string.Empty, Pellenex.Diagnostics.ReportLevelType.Error);
                throw new ArgumentException("Folder path is either null or empty", string.Empty);
            }

            Utilities.GetFolderDetails(procoreFolderPath, out string companyId, out string projectId, out string folderId);

            return UpdateFile(companyId, projectId, folderId, destinationFilename, sourceFilePath, fileId).Result;
        }

        /// <summary>
        /// Uploads the new bytes through CreateDirectUpload, then sends a PATCH to /files/{fileId}
        /// with the new uuid, name, parent folder and description. There is no name-taken check
        /// here, so any error status throws from EnsureSuccessStatusCode.
        /// </summary>
        public static async Task<bool> UpdateFile(string companyId, string project_id, string folder_id, string fileName, string sourceFilePath, string fileId)
        {
            int logVerbosity = GetLogVerbosity();
            string accessToken = Utilities.GetProcoreToken();
            // Create an Upload //
            string responseString = await CreateDirectUpload(companyId, project_id, folder_id, fileName, sourceFilePath);
            if (string.IsNullOrEmpty(responseString))
            {
                ProcoreLogger.Instance.Log("File upload has not been successful", fileName, Pellenex.Diagnostics.ReportLevelType.Error);

                throw new Exception("File upload has not been successful");
            }
            ProcoreLogger.Instance.Log("File uploaded to storage", fileName, Pellenex.Diagnostics.ReportLevelType.Trace);
            using (var client = Utilities.CreateProcoreClient())
            {
                var jsonFileData = JsonConvert.SerializeObject(new
                {
                    file = new
                    {
                        parent_id = folder_id,
                        name = fileName,
                        is_tracked = true,
                        description = fileName,
                        direct_upload_key = responseString
                    }
                });
                Utilities.ApplyProcoreAuthHeaders(client, accessToken, companyId);
                if (logVerbosity > 5)
                {
                    ProcoreLogger.Instance.Log("Procore file update jsonFileData", jsonFileData, Pellenex.Diagnostics.ReportLevelType.Trace);
                    ProcoreLogger.Instance.Log("Procore file update Procore-Company-Id", companyId, Pellenex.Diagnostics.ReportLevelType.Trace);
                    ProcoreLogger.Instance.Log("Procore file update apiURL", apiURL, Pellenex.Diagnostics.ReportLevelType.Trace);
                    ProcoreLogger.Instance.Log("Procore file update project_id", project_id, Pellenex.Diagnostics.ReportLevelType.Trace);
                }

                // fileId goes in the path and project_id in the query string; the body has the
                // same shape as the one sent by the create call.
                var req = new HttpRequestMessage(new HttpMethod("PATCH"), apiURL + "/files/" + fileId + "?project_id=" + project_id)
                {
                    Content = new StringContent(jsonFileData, Encoding.UTF8, "application/json"),
                };
                HttpResponseMessage response = await client.SendAsync(req);
                response.EnsureSuccessStatusCode();
                string responseString2 = await response.Content.ReadAsStringAsync();
                // A success body that is not JSON throws before completion is logged.
                JObject jObj = JObject.Parse(responseString2);
            }
            ProcoreLogger.Instance.Log("Procore file update complete", fileName, Pellenex.Diagnostics.ReportLevelType.Trace);
            return true;
        }
        #endregion
    }

}
