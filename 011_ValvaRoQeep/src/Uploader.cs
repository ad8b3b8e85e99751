/*
 * Sends one file to a project on the service as a single multipart/form-data POST that carries a
 * bearer token. The public Upload checks its arguments and gets a token. It then passes the
 * private overload a URL and a delegate that reads the whole file into memory. The overload writes
 * the entire body before it returns the request, and the public method then reads the response to
 * decide success.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Common.Registry;
using Pellenex.Diagnostics;

namespace ValvaRo.Qeep
{
    public class Uploader
    {
        public static bool Upload(string filePath, long projectId, string fileName)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            bool isSuccess = false;

            // A failed login is logged and thrown here, not reported as a false result.
            if (!Utilities.Authenticate(out string token))
            {
                QeepLogger.Instance.Log("Authentication not successful", string.Empty, ReportLevelType.Minor);
                throw new Exception("Authentication not successful");
            }

            var request = Upload(new Uri($"{UserSettings.QeepUrl}/uploadfile/{projectId}"), () => File.ReadAllBytes(filePath), fileName, token);

            // The overload set an infinite timeout while the body was being written; this limit of
            // 300000 ms, five minutes, then applies to GetResponse.
            request.Timeout = 300000;

            using (var response = (HttpWebResponse)request.GetResponse())
            {
                // GetResponse throws a WebException for error statuses, so false comes back only
                // for non-error codes other than 200, such as 201.
                isSuccess = response.StatusCode == HttpStatusCode.OK;
            }

            return isSuccess;
        }

        private static HttpWebRequest Upload(Uri serviceUri, Func<byte[]> fileDataGetter, string fileName, string token)
        {
            if (serviceUri == null)
            {
                throw new ArgumentNullException(nameof(serviceUri));
            }

            if (fileDataGetter == null)
            {
                throw new ArgumentNullException("fileData");
            }

            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            var request = (HttpWebRequest)HttpWebRequest.Create(serviceUri);
            Stream rs;
            byte[] bytes;
            string boundary, data;

            byte[] fileData = fileDataGetter.Invoke();

            request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + token);
            request.Timeout = -1;
            request.Method = "POST";

            // The boundary is the current tick count in hex, so it differs between calls. The
            // Content-Type header carries it bare, body lines put "--" in front of it, and the
            // final line also adds "--" after it.
            boundary = "---------------------------" +
                DateTime.Now.Ticks.ToString("x", System.Globalization.NumberFormatInfo.InvariantInfo);

            request.ContentType = "multipart/form-data; boundary=" + boundary;
            boundary = "--" + boundary;

            using (rs = request.GetRequestStream())
            {
                bytes = Encoding.ASCII.GetBytes(boundary + Environment.NewLine);

                rs.Write(bytes, 0, bytes.Length);

                // UTF-8 is used here so that file names with non-ASCII characters are encoded as
                // UTF-8 bytes. The part is sent under the form field name "file".
                bytes = Encoding.UTF8.GetBytes(String.Format(
                    "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"{2}",
                    "file", fileName, Environment.NewLine));

                rs.Write(bytes, 0, bytes.Length);

                bytes =  Encoding.ASCII.GetBytes(
                    string.Format("Content-Type: {0}{1}{1}",
                    "application/octet-stream",
                    Environment.NewLine));

                rs.Write(bytes, 0, bytes.Length);

                rs.Write(fileData, 0, fileData.Length);

                bytes = Encoding.ASCII.GetBytes(Environment.NewLine);

                rs.Write(bytes, 0, bytes.Length);

                bytes  = Encoding.ASCII.GetBytes(boundary + "--");

                rs.Write(bytes, 0, bytes.Length);

                bytes = Encoding.ASCII.GetBytes(
                    Environment.NewLine);

                rs.Write(bytes, 0, bytes.Length);
            }

            return request;
        }

    }
}
