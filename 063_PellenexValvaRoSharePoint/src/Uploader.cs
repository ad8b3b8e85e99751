namespace Pellenex.ValvaRo.SharePoint
{
    using System.Xml;

    using Pellenex.ValvaRo.SharePoint.Base;
    using Pellenex.ValvaRo.SharePoint.Base.WebServiceCopy;
    using Pellenex.ValvaRo.SharePoint.Base.WebServiceLists;
    using Pellenex.ValvaRo.SharePoint.Base.WebServiceSiteData;
    using System.Net;
    using System;
    using System.IO;
    using System.Web.Services.Protocols;
    using System.Collections.Generic;
    using Pellenex.ValvaRo.SharePoint.Properties;

    /// <summary>
    /// This class contains the methods to upload documents from local file system to SharePoint.
    /// </summary>
    public static class Uploader
    {
        /// <summary>
        /// Counter for the ID attribute of each Method in a Batch. It is static and shared by every
        /// call. It is reset to 1000 at the start of each batch, so the first Method gets 1001.
        /// </summary>
        static int methodID = 1000;

        /// <summary>
        /// Upload a single document to a SharePoint document library;
        /// </summary>
        /// <param name="sourceFilePath">The local file path.</param>
        /// <param name="targetFileName">The file name in the destination folder.</param>
        /// <param name="destinationLibraryPath">The URI to store the document in e.g. http://server/site</param>
        /// <param name="fieldsToUpload">A documents metadata to upload.</param>
        /// <returns>The target file name</returns>
        public static string UploadDocument(string sourceFilePath, string targetFileName, string destinationLibraryPath, Dictionary<string, string> fieldsToUpload)
        {
            // The string goes through SharePointPathUtility.TrimProtocol before parsing. If the
            // result is not an absolute URI, the Uri constructor throws UriFormatException.
            return UploadDocument(sourceFilePath, targetFileName, new Uri(SharePointPathUtility.TrimProtocol(destinationLibraryPath)), fieldsToUpload);
        }

        /// <summary>
        /// Upload a single document to a SharePoint document library;
        /// </summary>
        /// <param name="sourceFilePath">The local file path.</param>
        /// <param name="destinationLibraryPath">The URI to store the document in e.g. http://server/site</param>
        /// <param name="fieldsToUpload">A documents metadata to upload.</param>
        /// <returns>The target file name</returns>
        public static string UploadDocument(string sourceFilePath, string destinationLibraryPath, Dictionary<string, string> fieldsToUpload)
        {
            return UploadDocument(sourceFilePath, new Uri(SharePointPathUtility.TrimProtocol(destinationLibraryPath)), fieldsToUpload);
        }

        /// <summary>
        /// Upload a single document to a SharePoint document library;
        /// </summary>
        /// <param name="sourceFilePath">The local file path.</param>
        /// <param name="destinationLibraryUrl">URI to store the document in .i.e http://server/site/DocLibName</param>
        /// <param name="fieldsToUpload">A documents metadata to upload.</param>
        /// <returns>The target file name</returns>
        public static string UploadDocument(string sourceFilePath, Uri destinationLibraryUrl, Dictionary<string, string> fieldsToUpload)
        {
            // The target name defaults to the local file name, so C:\Mail\Offer.msg uploads as
            // Offer.msg.
            return UploadDocument(sourceFilePath, Path.GetFileName(sourceFilePath), destinationLibraryUrl, fieldsToUpload);
        }

        /// <summary>
        /// Upload a single document to a SharePoint document library;
        /// </summary>
        /// <param name="sourceFilePath">The local file path.</param>
        /// <param name="targetFileName">The file name in the destination folder.</param>
        /// <param name="destinationLibraryUrl">URI to store the document in .i.e http://server/site/DocLibName</param>
        /// <param name="fieldsToUpload">A documents metadata to upload.</param>
        /// <returns>The target file name</returns>
        public static string UploadDocument(string sourceFilePath, string targetFileName, Uri destinationLibraryUrl, Dictionary<string, string> fieldsToUpload)
        {
            // Order matters: validate inputs, copy the file in, check the copy result, then write
            // metadata. The metadata step looks up the item by its new URL, so it needs the copy
            // to have succeeded.
            SharePointLogger.Instance.Log("Uploading document", targetFileName + " to " + destinationLibraryUrl.OriginalString);

            FilePathUtility.ValidateFilePath(sourceFilePath);
            SharePointPathUtility.ValidateUrl(destinationLibraryUrl);

            Copy copyService = new Copy();
            copyService.Url = SharePointPathUtility.GetCopyWebServiceURL(destinationLibraryUrl);
            copyService.PreAuthenticate = true;
            // All SOAP calls in this class authenticate with the Windows logon of the current
            // process.
            copyService.Credentials = CredentialCache.DefaultNetworkCredentials;

            string parentSitePath = SharePointPathUtility.GetParentSitePath(destinationLibraryUrl);
            string libraryUrlSegment = SharePointPathUtility.GetDocumentLibraryUrlSegment(destinationLibraryUrl);
            string subFolder = SharePointPathUtility.GetSubFolderSigment(destinationLibraryUrl);
            if (!string.IsNullOrEmpty(subFolder))
            {
                // No '/' is inserted here, so the subfolder segment is appended exactly as
                // GetSubFolderSigment returns it.
                libraryUrlSegment = libraryUrlSegment + subFolder;
            }

            string fileName = GenerateDestinationFileName(targetFileName, parentSitePath, libraryUrlSegment);
            string[] destinationUrl = new string[] { fileName };

            // Metadata is not sent with the copy. A single empty FieldInformation is passed, and
            // columns are set afterwards through the Lists service.
            FieldInformation[] destinationFieldInfo = new FieldInformation[] { new FieldInformation() };
            // The whole source file is read into memory and sent in one request.
            byte[] sourceFileContents = File.ReadAllBytes(sourceFilePath);
            CopyResult[] sharepointResult = null;

            try
            {
                // The destination URL also fills the source URL argument, and the content itself
                // comes from sourceFileContents.
                copyService.CopyIntoItems(fileName, destinationUrl, destinationFieldInfo, sourceFileContents, out sharepointResult);
            }
            catch (SoapException ex)
            {
                SharePointLogger.Instance.Log("CopyIntoItems() failed.", string.Empty);
                ExceptionHelper.RethrowException(ex);
            }
            catch (WebException ex)
            {
                SharePointLogger.Instance.Log("CopyIntoItems() failed.", string.Empty);
                ExceptionHelper.RethrowException(destinationLibraryUrl, ex);
            }

            // Only one destination URL is sent, so only the first result is checked. A non-null
            // ErrorMessage stops the upload before any metadata is written.
            if (sharepointResult.Length >= 1)
            {
                string errorMessage = sharepointResult[0].ErrorMessage;
                if (errorMessage != null)
                {
                    throw new PellenexSharePointException(Resources.ERROR_UPLOADING_DOCUMENT + "\n" + errorMessage);
                }
            }

            // Upload field information for the file to SharePoint if required...
            UploadFieldInformation(destinationLibraryUrl, fileName, fieldsToUpload);
            // Returns the full server URL built by GenerateDestinationFileName, not only the file
            // name.
            return fileName;
        }

        /// <summary>
        /// Generates the destination file name.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="parentSitePath">The parent site path.</param>
        /// <param name="libraryUrlSegment">The library URL segment.</param>
        /// <returns>
        /// The name of the upload file
        /// </returns>
        static string GenerateDestinationFileName(string fileName, string parentSitePath, string libraryUrlSegment)
        {
            string fileNameToUse = Path.GetFileNameWithoutExtension(fileName);

            // '.' is replaced by ' ' so that a file name never starts with '.', which is invalid.
            fileNameToUse = fileNameToUse.Replace('.', ' ').Trim();
            return parentSitePath + "/" + libraryUrlSegment + "/" + fileNameToUse + Path.GetExtension(fileName);
        }

        /// <summary>
        /// Sets the columns of an uploaded item: resolve the list and item IDs from its URL, read
        /// the list schema, build the Batch, then send it. Returns the server's result XML.
        /// </summary>
        static string UploadFieldInformation(Uri destinationLibraryUrl, string fileName, Dictionary<string, string> fieldsToUpload)
        {
            SharePointLogger.Instance.Log("Uploading FieldInformation", fileName);

            string listID, itemID;
            GetListItemIDs(destinationLibraryUrl, fileName, out listID, out itemID);

            XmlNode listInformation = GetListInformation(destinationLibraryUrl, listID);
            XmlElement batchElement = CreateFieldInformationXML(itemID, listInformation, fieldsToUpload);
            return UploadFieldInformation(destinationLibraryUrl, listID, batchElement);
        }

        /// <summary>
        /// Gets the list item I ds.
        /// </summary>
        /// <param name="destinationLibraryUrl">The Doc Library URL.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="listID">The list ID.</param>
        /// <param name="itemID">The item ID.</param>
        static void GetListItemIDs(Uri destinationLibraryUrl, string fileName, out string listID, out string itemID)
        {
            SiteData siteService = new SiteData();
            siteService.PreAuthenticate = true;
            siteService.Url = SharePointPathUtility.GetSiteDataServiceURL(destinationLibraryUrl);
            siteService.Credentials = CredentialCache.DefaultNetworkCredentials;

            string webURL = string.Empty;
            string folder = string.Empty;
            // The out parameters are assigned up front because C# requires them assigned on every
            // return path, including the catch branches.
            listID = string.Empty;
            itemID = string.Empty;
            try
            {
                // The URL is unescaped first, so a segment like Mail%20Item is passed as Mail
                // Item.
                siteService.GetURLSegments(Uri.UnescapeDataString(fileName), out webURL, out folder, out listID, out itemID);
            }
            catch (SoapException ex)
            {
                SharePointLogger.Instance.Log("GetURLSegments() has failed.", string.Empty);
                ExceptionHelper.RethrowException(ex);
            }
            catch (WebException ex)
            {
                SharePointLogger.Instance.Log("GetURLSegments() has failed.", string.Empty);
                ExceptionHelper.RethrowException(destinationLibraryUrl, ex);
            }
        }

        /// <summary>
        /// Creates the field information XML.
        /// </summary>
        /// <param name="itemID">The file item ID.</param>
        /// <param name="listInformation">The list information.</param>
        /// <returns>xml element</returns>
        static XmlElement CreateFieldInformationXML(string itemID, XmlNode listInformation, Dictionary<string, string> fieldsToUpload)
        {
            // Build the CAML...
            methodID = 1000;

            // OnError=Continue lets the server process the remaining Methods when one fails, so
            // each column update succeeds or fails on its own.
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement returnElement = xmlDoc.CreateElement("Batch");
            returnElement.SetAttribute("OnError", "Continue");
            returnElement.SetAttribute("ListVersion", "1");
            returnElement.SetAttribute("ViewName", string.Empty);

            // Columns are matched by display name and updated only if the list has them. When a
            // column exists, fieldsToUpload must contain its key (Comment, Subject, From, To or
            // Cc) with a non-null value.
            string noteFieldInternalName = GetFieldInternalName(listInformation, "Notes");
            if (!string.IsNullOrWhiteSpace(noteFieldInternalName))
            {
                returnElement.AppendChild(GetMethodElement(itemID, noteFieldInternalName, fieldsToUpload["Comment"], xmlDoc));
            }

            string titleFieldInternalName = GetFieldInternalName(listInformation, "Title");
            if (!string.IsNullOrWhiteSpace(titleFieldInternalName))
            {
                // Subject fills both the Title and the Subject column.
                returnElement.AppendChild(GetMethodElement(itemID, titleFieldInternalName, fieldsToUpload["Subject"], xmlDoc));
            }

            string subjectFieldInternalName = GetFieldInternalName(listInformation, "Subject");
            if (!string.IsNullOrWhiteSpace(subjectFieldInternalName))
            {
                returnElement.AppendChild(GetMethodElement(itemID, subjectFieldInternalName, fieldsToUpload["Subject"], xmlDoc));
            }

            string fromFieldInternalName = GetFieldInternalName(listInformation, "From");
            if (!string.IsNullOrWhiteSpace(fromFieldInternalName))
            {
                returnElement.AppendChild(GetMethodElement(itemID, fromFieldInternalName, fieldsToUpload["From"], xmlDoc));
            }

            string toFieldInternalName = GetFieldInternalName(listInformation, "To");
            if (!string.IsNullOrWhiteSpace(toFieldInternalName))
            {
                returnElement.AppendChild(GetMethodElement(itemID, toFieldInternalName, fieldsToUpload["To"], xmlDoc));
            }

            string ccFieldInternalName = GetFieldInternalName(listInformation, "Cc");
            if (!string.IsNullOrWhiteSpace(ccFieldInternalName))
            {
                returnElement.AppendChild(GetMethodElement(itemID, ccFieldInternalName, fieldsToUpload["Cc"], xmlDoc));
            }

            return returnElement;
        }

        /// <summary>
        /// Gets the field internal name.
        /// </summary>
        /// <param name="listInformation">The list information.</param>
        /// <param name="fieldDisplayName">Display name of the field.</param>
        /// <returns>internal name</returns>
        static string GetFieldInternalName(XmlNode listInformation, string fieldDisplayName)
        {
            string fieldInternalName = string.Empty;

            // XPath 1.0 does not match namespaced elements without a prefix, so 'sp' is bound to
            // the namespace of the GetList response.
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(listInformation.OwnerDocument.NameTable);
            namespaceManager.AddNamespace("sp", "http://schemas.microsoft.com/sharepoint/soap/");

            const string fieldsToUpdateSelector = "sp:Fields/sp:Field";

            XmlNodeList fieldList = listInformation.SelectNodes(fieldsToUpdateSelector, namespaceManager);
            for (int currentField = 0; currentField < fieldList.Count; currentField++)
            {
                // The match is case-insensitive and the first one wins. Every Field must carry
                // DisplayName and Name attributes. No match returns an empty string, which callers
                // treat as an absent column.
                if (string.Compare(fieldList[currentField].Attributes["DisplayName"].Value, fieldDisplayName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    fieldInternalName = fieldList[currentField].Attributes["Name"].Value;
                    break;
                }
            }

            return fieldInternalName;
        }

        /// <summary>
        /// Gets the method element.
        /// </summary>
        /// <param name="itemID">The file item ID.</param>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="fieldValue">The field value.</param>
        /// <param name="xmlDoc">The XML doc.</param>
        /// <returns>xml element</returns>
        static XmlElement GetMethodElement(string itemID, string fieldName, string fieldValue, XmlDocument xmlDoc)
        {
            // Incremented before use, giving 1001, 1002, and so on within one batch.
            methodID++;

            // truncate string over 250 characters - http://msdn.microsoft.com/en-us/library/aa980748.aspx
            if (fieldValue.Length > 250)
            {
                // For example, a 300-character value keeps its first 249 characters plus '...',
                // 252 characters in all.
                fieldValue = fieldValue.Substring(0, 249) + "...";
            }

            XmlElement idFieldElement = xmlDoc.CreateElement("Field");
            idFieldElement.SetAttribute("Name", "ID");
            // Each Method carries two Field children: ID selects the item and the second sets one
            // column.
            idFieldElement.InnerText = itemID;

            XmlElement valueFieldElement = xmlDoc.CreateElement("Field");
            valueFieldElement.SetAttribute("Name", fieldName);
            // InnerText escapes XML characters, so a value containing '<' or '&' is sent as text,
            // not markup.
            valueFieldElement.InnerText = fieldValue;

            XmlElement methodElement = xmlDoc.CreateElement("Method");
            methodElement.SetAttribute("ID", methodID.ToString());
            methodElement.SetAttribute("Cmd", "Update");
            methodElement.AppendChild(idFieldElement);
            methodElement.AppendChild(valueFieldElement);

            return methodElement;
        }

        /// <summary>
        /// Uploads the field information.
        /// </summary>
        /// <param name="destinationLibraryUrl">The doc library URL.</param>
        /// <param name="listID">The list ID.</param>
        /// <param name="batchElement">The batch element.</param>
        /// <returns>result xml</returns>
        static string UploadFieldInformation(Uri destinationLibraryUrl, string listID, XmlElement batchElement)
        {
            string resultXml = string.Empty;

            Lists listService = new Lists();
            listService.PreAuthenticate = true;
            listService.Url = SharePointPathUtility.GetListsWebServiceURL(destinationLibraryUrl);
            listService.Credentials = CredentialCache.DefaultNetworkCredentials;

            try
            {
                // Per-Method failures under OnError=Continue come back inside this XML rather than
                // as exceptions, so the logged result is where they appear.
                resultXml = listService.UpdateListItems(listID, batchElement).InnerXml.ToString();
                SharePointLogger.Instance.Log("UpdateListItems()- Result", resultXml);
            }
            catch (SoapException ex)
            {
                SharePointLogger.Instance.Log("UpdateListItems() has failed.", string.Empty);
                ExceptionHelper.RethrowException(ex);
            }
            catch (WebException ex)
            {
                SharePointLogger.Instance.Log("UpdateListItems() has failed.", string.Empty);
                ExceptionHelper.RethrowException(destinationLibraryUrl, ex);
            }

            return resultXml;
        }

        /// <summary>
        /// Gets the list information.
        /// </summary>
        /// <param name="destinationLibraryUrl">The doc library URL.</param>
        /// <param name="listID">The list ID.</param>
        /// <returns>xml information</returns>
        static XmlNode GetListInformation(Uri destinationLibraryUrl, string listID)
        {
            XmlNode result = null;

            Lists listService = new Lists();
            listService.PreAuthenticate = true;
            listService.Url = SharePointPathUtility.GetListsWebServiceURL(destinationLibraryUrl);
            listService.Credentials = CredentialCache.DefaultNetworkCredentials;

            try
            {
                // The returned schema includes the Fields element that GetFieldInternalName
                // searches.
                result = listService.GetList(listID);
            }
            catch (SoapException ex)
            {
                SharePointLogger.Instance.Log("listService.GetList() has failed.", string.Empty);
                ExceptionHelper.RethrowException(ex);
            }
            catch (WebException ex)
            {
                SharePointLogger.Instance.Log("listService.GetList() has failed.", string.Empty);
                ExceptionHelper.RethrowException(destinationLibraryUrl, ex);
            }

            return result;
        }
    }

}
