namespace Pellenex.ValvaRo.SharePoint
{
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using Pellenex.ValvaRo.SharePoint.Base;
    using global::ValvaRo.SharePoint.REST;
    using System;
    using System.Security;
    using System.Runtime.InteropServices;
    using System.Web.Services.Protocols;

    /// <summary>
    /// Used to download documents from SharePoint
    /// </summary>
    public static class Downloader
    {
        /// <summary>
        /// Pointer to secure string
        /// </summary>
        /// <param name="p">p</param>
        /// <returns>object type secure string</returns>
        public static System.Security.SecureString PtrToSecureString(IntPtr p)
        {
            // Reads UTF-16 code units from p until a zero unit is found. p must point to a
            // NUL-terminated buffer, and the terminator itself is not appended. An empty buffer
            // yields an empty, read-only SecureString.
            SecureString sStr = new SecureString();
            int offset = 0;
            while (true)
            {
                // offset counts characters, so the byte offset is twice it. For example, the third
                // character is read from byte 4.
                var tempChar = (char)Marshal.ReadInt16(p, offset++ * 2);
                if (tempChar == '\0')
                {
                    break;
                }
                sStr.AppendChar(tempChar);
            }

            // Made read-only so that callers holding the result cannot append to or change it.
            sStr.MakeReadOnly();
            return sStr;
        }

        /// <summary>
        /// Downloads a document as a stream object from SharePoint
        /// </summary>
        /// <param name="restUrl">The rest url.</param>
        /// <returns>The stream</returns>
        public static Stream DownloadDocumentAsStream(string restUrl)
        {
            ICredentials userCredentials = CredentialCache.DefaultNetworkCredentials;
            Uri destinationLibraryUrl = new Uri(restUrl);

            string host = destinationLibraryUrl.Host;

            if (host.IndexOf(".sharepoint.com") >= 0)
            {
                host = host.Replace(".sharepoint.com", string.Empty);
            }


            var userCred = UserProfile.GetExistingUserCredentialsByFilter(host);
            var userPassword = PtrToSecureString(userCred.CredentialBlob);

            Uri builder = new Uri(restUrl);

            return null;

        }

        /// <summary>
        /// Download a document into the destination folder.
        /// </summary>
        /// <param name="restUrl">The rest url.</param>
        /// <param name="filePath">Directory ending with '/'.</param>
        /// <param name="userCredentials">The user credentials.</param>
        public static void DownloadDocument(string restUrl, string filePath, ICredentials userCredentials)
        {
            Uri destinationLibraryUrl = new Uri(restUrl);
            // filePath is opened as the target file itself, and FileMode.Create replaces any file
            // already there.
            using (SharepointHttpClient client = new SharepointHttpClient(destinationLibraryUrl, userCredentials))
            {
                // .Result blocks until the request finishes, and a failed request surfaces as an
                // AggregateException wrapping the cause.
                var stream = client.ExecuteBinaryStream(destinationLibraryUrl.AbsoluteUri, HttpMethod.Get, null, string.Empty).Result;

                using (FileStream requestedFileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter streamWriter = new StreamWriter(requestedFileStream))
                    {
                        // The whole document is buffered in memory, so the returned stream must
                        // report its Length.
                        byte[] bytes = new byte[stream.Length];
                        stream.Read(bytes, 0, bytes.Length);

                        requestedFileStream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Download a document into the destination folder.
        /// </summary>
        /// <param name="restUrl">The rest url.</param>
        /// <param name="filePath">Directory ending with '/'.</param>
        /// <param name="authCookieAsString">The authentication cookie as string.</param>
        public static void DownloadDocument(string restUrl, string filePath, string authCookieAsString)
        {
            try
            {
                DownloadDocumentLocal(restUrl, filePath, authCookieAsString);
            }
            catch (Exception)
            {
                // A failure is retried once, and only when the URL contains '#', with '%' and '#'
                // percent-escaped. A second failure propagates. Without '#', throw; rethrows the
                // original exception with its stack.
                if (restUrl.Contains("#"))
                {
                    // Attempted fix for trailing '%' in document name
                    restUrl = restUrl.Replace("%", "%25");
                    // '%' is escaped first so that the '%' in the new %23 is not turned into
                    // %2523. Example: a#b%c.docx becomes a%23b%25c.docx.
                    restUrl = restUrl.Replace("#", "%23");
                    DownloadDocumentLocal(restUrl, filePath, authCookieAsString);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Same steps as the credential overload, but the client authenticates with the session
        /// cookie string.
        /// </summary>
        static void DownloadDocumentLocal(string restUrl, string filePath, string authCookieAsString)
        {
            Uri destinationLibraryUrl = new Uri(restUrl);
            using (SharepointHttpClient client = new SharepointHttpClient(destinationLibraryUrl, authCookieAsString))
            {
                var stream = client.ExecuteBinaryStream(destinationLibraryUrl.AbsoluteUri, HttpMethod.Get, null, string.Empty).Result;

                using (FileStream requestedFileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter streamWriter = new StreamWriter(requestedFileStream))
                    {
                        byte[] bytes = new byte[stream.Length];
                        stream.Read(bytes, 0, bytes.Length);

                        requestedFileStream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Downloads a document as a stream object from SharePoint
        /// </summary>
        /// <param name="restUrl">The rest url.</param>
        /// <param name="userCredentials">The user credentials.</param>
        /// <returns>The stream</returns>
        public static Stream DownloadDocumentAsStream(string restUrl, ICredentials userCredentials)
        {
            Uri destinationLibraryUrl = new Uri(restUrl);
            Stream result;
            using (SharepointHttpClient client = new SharepointHttpClient(destinationLibraryUrl, userCredentials))
            {
                // The caller owns the returned stream and is responsible for disposing it.
                result = client.ExecuteBinaryStream(destinationLibraryUrl.AbsoluteUri, HttpMethod.Get, null, string.Empty).Result;
            }

            return result;
        }

        /// <summary>
        /// Downloads a document as a stream object from SharePoint
        /// </summary>
        /// <param name="restUrl">The rest url.</param>
        /// <param name="authTokenAsString">The authentication cookie as string.</param>
        /// <returns>
        /// The stream
        /// </returns>
        public static Stream DownloadDocumentAsStream(string restUrl, string authTokenAsString)
        {
            Uri destinationLibraryUrl = new Uri(restUrl);
            Stream result;
            using (SharepointHttpClient client = new SharepointHttpClient(destinationLibraryUrl, authTokenAsString))
            {
                result = client.ExecuteBinaryStream(destinationLibraryUrl.AbsoluteUri, HttpMethod.Get, null, string.Empty).Result;
            }

            return result;
        }

        /// <summary>
        /// Download a Document from SharePoint
        /// </summary>
        /// <param name="documentLibraryUrl">URL of SharePoint Doc Library</param>
        /// <param name="sourceFileUrl">URL of document to download</param>
        /// <param name="destinationFolder">Path of destination folder</param>
        public static void DownloadDocument(Uri documentLibraryUrl, Uri sourceFileUrl, string destinationFolder)
        {
            // The folder is checked before any request, so an invalid path fails without
            // contacting the server. This overload uses the SOAP Copy service with the Windows
            // logon instead of REST.
            FilePathUtility.ValidateDirectoryPath(destinationFolder);
            byte[] bytes = GetItemContent(documentLibraryUrl, sourceFileUrl);
            CreateFileFromByteArray(sourceFileUrl, destinationFolder, bytes);
        }

        /// <summary>
        /// Get the Contents of an item
        /// </summary>
        /// <param name="documentLibraryUrl">URL of SharePoint Doc Library</param>
        /// <param name="sourceFileUrl">URL of document to download</param>
        public static byte[] GetItemContent(Uri documentLibraryUrl, Uri sourceFileUrl)
        {
            SharePointPathUtility.ValidateUrl(documentLibraryUrl);

            Base.WebServiceCopy.Copy copyService = new Base.WebServiceCopy.Copy();
            copyService.Url = SharePointPathUtility.GetCopyWebServiceURL(documentLibraryUrl);
            // PreAuthenticate lets requests after the first authenticated one send the auth header
            // without waiting for a 401 challenge.
            copyService.PreAuthenticate = true;
            copyService.Credentials = CredentialCache.DefaultNetworkCredentials;

            Base.WebServiceCopy.FieldInformation[] destinationFieldInfo = new Base.WebServiceCopy.FieldInformation[] { new Base.WebServiceCopy.FieldInformation() };
            // This buffer is only a placeholder. GetItem assigns fileContents through its out
            // parameter, so this size never limits the download.
            byte[] fileContents = new byte[4096];

            try
            {
                // OriginalString passes the URL as the caller wrote it, without the escaping that
                // Uri applies.
                copyService.GetItem(sourceFileUrl.OriginalString, out destinationFieldInfo, out fileContents);
            }
            catch (SoapException ex)
            {
                ExceptionHelper.RethrowException(ex);
            }
            catch (WebException ex)
            {
                ExceptionHelper.RethrowException(documentLibraryUrl, ex);
            }
            return fileContents;
        }

        /// <summary>
        /// Create a file from a byte array
        /// </summary>
        /// <param name="sourceFileUrl">URL of document to download</param>
        /// <param name="destinationFolder">Path of destination folder</param>
        /// <param name="fileContents">byte array of file in</param>
        static void CreateFileFromByteArray(Uri sourceFileUrl, string destinationFolder, byte[] fileContents)
        {
            // Check the destination path - add '\' if required
            string delimiter = @"\";
            // A '\' is added only when the folder ends with neither separator. C:\Out becomes
            // C:\Out\Report.docx, while C:\Out/ is joined as is.
            if (destinationFolder.EndsWith(@"\", StringComparison.CurrentCulture) ||
                destinationFolder.EndsWith(@"/", StringComparison.CurrentCulture))
            {
                delimiter = string.Empty;
            }

            // Write the file contents to the file system
            FileStream localFileStream = new FileStream(destinationFolder + delimiter + Path.GetFileName(sourceFileUrl.OriginalString), FileMode.Create, FileAccess.ReadWrite);
            // The file name above is the last segment of the source URL, so .../Shared
            // Documents/Report.docx gives Report.docx. FileMode.Create overwrites an existing
            // file.
            localFileStream.Write(fileContents, 0, fileContents.Length);
            localFileStream.Close();
        }
    }
}
