using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Pellenex.Diagnostics;

namespace ValvaRo.Huddle
{
    public class Uploader
    {
        public enum HuddleUploadResponse
        {
            Success,
            Failed,
            Throttled
        }

        /// <summary>
        /// Files the document into the folder whose API URI follows Utilities.uidprefix in the
        /// location guid, as a multipart POST (field "file") to that URI. A 429 answer gives
        /// Throttled, any other failure status Failed.
        /// </summary>
        public static HuddleUploadResponse Upload(string guid, string folderPath, string filePath, string fileName)
        {
            if (string.IsNullOrWhiteSpace(guid) || !guid.StartsWith(Utilities.uidprefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentOutOfRangeException(nameof(guid), guid, "Not a Huddle location");
            }

            if (!Utilities.Authenticate(out string token))
            {
                HuddleLogger.Instance.Log("Authentication not successful", string.Empty, ReportLevelType.Error);
                throw new Exception("Authentication not successful");
            }

            string folderUri = guid.Substring(Utilities.uidprefix.Length);

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            using (HttpClient client = new HttpClient())
            using (MultipartFormDataContent content = new MultipartFormDataContent())
            {
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + token);
                var file = new ByteArrayContent(File.ReadAllBytes(filePath));
                file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                content.Add(file, "file", fileName);

                var response = client.PostAsync(folderUri, content).Result;
                HuddleLogger.Instance.Log("Upload " + folderPath, response.StatusCode.ToString(), ReportLevelType.Trace);
                if (response.StatusCode == (HttpStatusCode)429)
                {
                    return HuddleUploadResponse.Throttled;
                }

                return response.IsSuccessStatusCode ? HuddleUploadResponse.Success : HuddleUploadResponse.Failed;
            }
        }
    }
}
