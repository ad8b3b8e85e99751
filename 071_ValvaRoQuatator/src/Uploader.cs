/*
 * Uploads a local file into a Quatator folder as a new document through a chain of authenticated
 * HTTP calls. Upload blocks on UploadTask, which resolves the folder id and its template and
 * intent ids through Utilities, fetches a creation object, edits it, and PUTs it back to get a new
 * document id. It then checks that document out and checks the file bytes in. If metadata fields
 * are given, GetKeyValues turns each keyword id from 1 to 8 into values that are posted one at a
 * time. Every step up to check-in throws on failure, while keyword failures are only logged.
 */
using Common.Registry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pellenex.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ValvaRo.Quatator
{
    public static class Uploader
    {
        #region Public Static Methods

        /// <summary>
        /// Blocks on the asynchronous upload; when the AggregateException has an inner exception,
        /// that inner exception is rethrown so callers see the real cause (for example an
        /// ArgumentException) instead of the wrapper.
        /// </summary>
        public static bool Upload(string quatatorFolderPath, string sourceFilePath, string destinationFilename, Dictionary<string, string> fieldsToUpload = null)
        {
            try
            {
                return UploadTask(quatatorFolderPath, sourceFilePath, destinationFilename, fieldsToUpload).Result;
            }
            catch(AggregateException e)
            {
                QuatatorLogger.Instance.Log("Exception in uploading file", e, ReportLevelType.error);

                if (e.InnerException != null)
                {
                    throw e.InnerException;
                }

                throw;
            }
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Steps must run in this order because each depends on the previous one: folder id, then
        /// template and intent ids, then creation details, then document id, then checkout,
        /// check-in and keywords. It returns true on completion and reports failure by throwing
        /// rather than returning false.
        /// </summary>
        private static async Task<bool> UploadTask(string quatatorFolderPath, string sourceFilePath, string destinationFilename, Dictionary<string, string> fieldsToUpload)
        {
            string serverPath = Utilities.serverPath;

            QuatatorLogger.Instance.Log("Upload to Quatator started",quatatorFolderPath, ReportLevelType.verbose);

            // Strips a case-insensitive "Quatator:" prefix before the empty check, so a path of
            // only "Quatator:" is rejected as empty.
            Regex rex = new Regex("Quatator:", RegexOptions.IgnoreCase);
            // Replace removes every match anywhere in the path, not only a leading one, and a null
            // path throws ArgumentNullException here.
            quatatorFolderPath = rex.Replace(quatatorFolderPath, string.Empty);

            if (string.IsNullOrEmpty(quatatorFolderPath))
            {
                QuatatorLogger.Instance.Log("Folder path is either null or empty", quatatorFolderPath, ReportLevelType.error);
                throw new ArgumentException("Folder path is either null or empty", quatatorFolderPath);
            }

            if (string.IsNullOrEmpty(sourceFilePath))
            {
                QuatatorLogger.Instance.Log("Source file path is either null or empty", sourceFilePath, ReportLevelType.error);
                throw new ArgumentException("Source file path is either null or empty", sourceFilePath);
            }

            if (string.IsNullOrEmpty(destinationFilename))
            {
                QuatatorLogger.Instance.Log("Destination Filename is either null or empty", destinationFilename, ReportLevelType.error);
                throw new ArgumentException("Destination Filename is either null or empty", destinationFilename);
            }

            string accessToken = string.Empty;
            // Whether to continue is decided only by the token being non-empty; the validity
            // status returned by the call is not checked.
            UserProfile.AuthenticateFromStore(out accessToken);

            if (string.IsNullOrEmpty(accessToken))
            {
                QuatatorLogger.Instance.Log("Unable to find authentication details", string.Empty, ReportLevelType.error);
                throw new Exception("Unable to find authentication details");
            }

            // Get Folder id.
            string folderId = await Utilities.GetFolderIdFromPath(quatatorFolderPath, accessToken);

            // Get intentid and templateid
            string templateId = string.Empty;
            string intentId = string.Empty;
            
            // Item1 of the pair is the template id and Item2 is the intent id; a null pair leaves
            // both empty, which triggers the exception below.
            var intentTemplateIdPair = await Utilities.GetIntentTemplateIdFromFolderId(folderId);
            
            if (intentTemplateIdPair != null)
            {
                templateId = intentTemplateIdPair.Item1;
                intentId   = intentTemplateIdPair.Item2;
            }

            if (string.IsNullOrEmpty(intentId) || string.IsNullOrEmpty(templateId))
            {
                QuatatorLogger.Instance.Log("Could not retrieve intentid and templateId of the folder", folderId, ReportLevelType.error);
                throw new Exception("Could not retrieve intentid and templateId of the folder");
            }

            // Set API params
            var apiParameters = new FormUrlEncodedContent(new[] 
            {
                new KeyValuePair<string, string>("FolderId",    folderId),
                new KeyValuePair<string, string>("IntentId",    intentId),
                new KeyValuePair<string, string>("TemplateId",  templateId),
            });

            // Send creation details POST request
            string jsonCreateObject = string.Empty;

            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", ("Bearer " + accessToken));

                string postUrl = string.Format("{0}/cabinet.public/instances/1/documents/creationdetails", serverPath);

                // The form body carries the folder, intent and template ids, and the JSON in the
                // response is the server's template for the new document's properties.
                HttpResponseMessage createdetailsResponse = await httpClient.PostAsync(postUrl, apiParameters);
                
                if (!Utilities.VerifyResponse(createdetailsResponse))
                {
                    QuatatorLogger.Instance.Log("Unable to retrieve the document creation details", string.Empty, ReportLevelType.error);
                    throw new Exception("Unable to retrieve the document creation details: " + createdetailsResponse.StatusCode.ToString());
                }

                jsonCreateObject = await createdetailsResponse.Content.ReadAsStringAsync();
            }

            QuatatorLogger.Instance.Log("Retrieved creation object", string.Empty, ReportLevelType.verbose);

            // Modify json creation object
            JObject createObj = JObject.Parse(jsonCreateObject);
            // Deserializing into a string dictionary needs every top-level property to be a
            // scalar; a nested object or array in the response makes this call throw.
            var jsonProperties = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonCreateObject);

            // When the default naming pattern is enabled, the server-proposed Filename is kept and
            // only SourceFilename receives destinationFilename.
            if (!UserSettings.UseQuatatorDefaultNamingPattern)
            {
                jsonProperties["Filename"] = destinationFilename;
            }
            
            jsonProperties["MinorSequence"] = "-1";
            jsonProperties["PublishedFilename"] = "";

            // Both branches end with SourceFilename set to destinationFilename, whether or not the
            // server returned that key.
            if (jsonProperties.ContainsKey("SourceFilename"))
            {
                jsonProperties["SourceFilename"] = destinationFilename;
            }
            else
            {
                jsonProperties.Add("SourceFilename", destinationFilename);
            }

            // Send document creation PUT request
            string jsonCreateResponse = string.Empty;

            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", ("Bearer " + accessToken));

                // The edited properties are sent back as a flat form-encoded body, not as JSON.
                FormUrlEncodedContent createParams = new FormUrlEncodedContent(jsonProperties);
                string putDocumentUrl = string.Format("{0}/cabinet.public/instances/1/documents", serverPath);

                HttpResponseMessage getCreateResponse = await httpClient.PutAsync(putDocumentUrl, createParams);

                if (!Utilities.VerifyResponse(getCreateResponse))
                {
                    QuatatorLogger.Instance.Log("Unable to create the document", string.Empty, ReportLevelType.error);
                    throw new Exception("Unable to create the document" + getCreateResponse.StatusCode.ToString());
                }

                jsonCreateResponse = await getCreateResponse.Content.ReadAsStringAsync();
            }

            JObject createResponse = JObject.Parse(jsonCreateResponse);
            // A response without DocId makes the indexer return null, so ToString throws
            // NullReferenceException before any checkout is attempted.
            string newDocumentId = createResponse["DocId"].ToString();

            QuatatorLogger.Instance.Log("Created document", newDocumentId, ReportLevelType.verbose);

            // Upload doc
            using (HttpClient httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", ("Bearer " + accessToken));

                // Checkout must succeed before check-in; the same client carries both requests,
                // with checkout sending an empty body.
                string postUrl = string.Format("{0}/Cabinet.Public/instances/1/documents/{1}/checkout", serverPath, newDocumentId);

                HttpResponseMessage checkoutResponse = await httpClient.PostAsync(postUrl, new StringContent(string.Empty));

                if (!Utilities.VerifyResponse(checkoutResponse))
                {
                    QuatatorLogger.Instance.Log("Unable to checkout the document", newDocumentId, ReportLevelType.error);
                    throw new Exception("Unable to checkout the document: " + checkoutResponse.StatusCode.ToString());
                }

                // The whole source file is read into memory, and a missing or unreadable file
                // throws here after the document has already been created and checked out.
                var byteArrayContent = new ByteArrayContent(System.IO.File.ReadAllBytes(sourceFilePath));
                string checkinpostUrl = string.Format("{0}/Cabinet.Public/instances/1/documents/{1}/checkin", serverPath, newDocumentId);

                HttpResponseMessage response = await httpClient.PostAsync(checkinpostUrl, byteArrayContent);

                if (!Utilities.VerifyResponse(response))
                {
                    QuatatorLogger.Instance.Log("Unable to checkin the document", newDocumentId, ReportLevelType.error);
                    throw new Exception("Unable to checkin the document: " + response.StatusCode.ToString());
                }
            }

            QuatatorLogger.Instance.Log("Document is uploaded", newDocumentId, ReportLevelType.verbose);

            // Upload metadata
            if (fieldsToUpload != null)
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", ("Bearer " + accessToken));

                    // Keyword ids 1 to 8 match the cases in GetKeyValues; an id that yields null
                    // is skipped.
                    for (int keyId = 1; keyId <= 8; keyId++)
                    {
                        var keyValues = GetKeyValues(keyId, fieldsToUpload);

                        if (keyValues == null)
                        {
                            continue;
                        }

                        foreach (var keyValue in keyValues)
                        {
                            if (!string.IsNullOrEmpty(keyValue))
                            {
                                // One form field with an empty name is encoded as "=value", so
                                // each keyword value is posted on its own.
                                FormUrlEncodedContent value4 = new FormUrlEncodedContent(new[] 
                                {
                                    new KeyValuePair<string, string>("", keyValue)
                                });

                                string addMetadataUrl = string.Format("{0}/Cabinet.Public/Instances/1/documents/{1}/keywords/{2}", serverPath, newDocumentId, keyId);
                                HttpResponseMessage response = await httpClient.PostAsync(addMetadataUrl, value4);

                                // A failed keyword post is logged and the loop moves on, so the
                                // method still returns true with some keywords missing.
                                if (!Utilities.VerifyResponse(response))
                                {    
                                    QuatatorLogger.Instance.Log("Unable to add keyword: " + keyId.ToString(), string.Empty, ReportLevelType.error);
                                }
                            }
                        }
                    }
                }
                QuatatorLogger.Instance.Log("Keywords metadata is uploaded", newDocumentId, ReportLevelType.verbose);
            }

            return true;
        }

        /// <summary>
        /// Maps a keyword id to values taken from fieldsToUpload and truncates each one to that
        /// field's limit. The dictionary indexer throws KeyNotFoundException if a needed key is
        /// absent, and an id outside 1 to 8 returns null. A null source value becomes a null entry,
        /// which the caller skips.
        /// </summary>
        private static List<string> GetKeyValues(int keyId, Dictionary<string, string> fieldsToUpload)
        {
            List<string> keyValues = null;

            switch (keyId)
            {
            case 1:
                // The SMTP sender address is preferred, and the display sender is used only when
                // it is null or empty; a 60-character address is cut to its first 50 characters.
                if (!string.IsNullOrEmpty(fieldsToUpload["EmFromSMTPAddress"]))
                {
                    keyValues = new List<string> { fieldsToUpload["EmFromSMTPAddress"]?.Substring(0, Math.Min(fieldsToUpload["EmFromSMTPAddress"].Length, 50)) };
                }
                else
                {
                    keyValues = new List<string> { fieldsToUpload["EmFrom"]?.Substring(0, Math.Min(fieldsToUpload["EmFrom"].Length, 50)) };
                }
                break;
            case 2:
                // Recipients are split on single spaces, so "a@x b@y" gives two values; doubled
                // spaces produce empty entries that the caller skips.
                keyValues = fieldsToUpload["EmToSMTPAddress"]?.Split(' ')?.Select(s => s?.Substring(0, Math.Min(s.Length, 50)))?.ToList();
                break;
            case 3:
                keyValues = fieldsToUpload["EmCCSMTPAddress"]?.Split(' ')?.Select(s => s?.Substring(0, Math.Min(s.Length, 50)))?.ToList();
                break;
            case 4:
                keyValues = fieldsToUpload["EmBCCSMTPAddress"]?.Split(' ')?.Select(s => s?.Substring(0, Math.Min(s.Length, 50)))?.ToList();
                break;
            case 5:
                DateTime result;
                string txtValue = string.Empty;
                // An unparseable or missing date leaves txtValue empty, so no keyword 5 is posted;
                // a parsed date is converted to local time and formatted with the current culture.
                if (DateTime.TryParse(fieldsToUpload["EmDateSent"], out result))
                {
                    txtValue = result.ToLocalTime().ToString();
                }
                keyValues = new List<string> { txtValue?.Substring(0, Math.Min(txtValue.Length, 50)) };
                break;
            case 6:
                keyValues = new List<string> { fieldsToUpload["EmCanonicalSubject"]?.Substring(0, Math.Min(fieldsToUpload["EmCanonicalSubject"].Length, 255)) };
                break;
            case 7:
                keyValues = new List<string> { fieldsToUpload["EmImportance"]?.Substring(0, Math.Min(fieldsToUpload["EmImportance"].Length, 10)) };
                break;
            case 8:
                // Attachment names are split on double quotes, so "\"a.pdf\"" yields "", "a.pdf"
                // and "", and only "a.pdf" is posted; each piece is limited to 255 characters.
                keyValues = fieldsToUpload["EmAttachmentNames"]?.Split('"')?.Select(s => s?.Substring(0, Math.Min(s.Length, 255)))?.ToList();
                break;
            }
            return keyValues;
        }

        #endregion
    }
}
