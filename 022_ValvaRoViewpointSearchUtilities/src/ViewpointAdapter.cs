/*
 * Implements IViewpointAdapter over SdkQueryList queries and SdkDocument downloads and deletes.
 * Each public method first resolves a folder string with Utilities.GetTokenAndContainerGuid. It
 * stores the token and container GUID in instance fields that every call overwrites, then runs a
 * non-recursive, latest-revision query scoped to that container. GetAllEmails uses the folder
 * given to the constructor; the other methods use the path passed to them. Name queries place the
 * name between double quotes in the query text.
 */
using System;
using System.Collections.Generic;
using FourProjectsAPI;
using FourProjectsAPI.QueryListService;
using ValvaRo.Viewpoint.SearchUtilities;
using Newtonsoft.Json;
using System.Linq;
using System.Resources;
using Pellenex.Diagnostics;

namespace ValvaRo.Viewpoint.SearchUtilities
{
    public class ViewpointAdapter :IViewpointAdapter
    {

        /// <summary>
        /// Overwritten at the start of each public method; no method depends on values left by an
        /// earlier call.
        /// </summary>
        private string containerGuid = string.Empty;
        private string folder = string.Empty;
        private string token = string.Empty;
        
        public ViewpointAdapter(string folderName)
        {
            folder = folderName;
        }

        public bool DeleteEmail(string folderPath, string fileName)
        {
            Utilities.GetTokenAndContainerGuid(folderPath, out token, out containerGuid);
            var containerGuidValue = new Guid(containerGuid);
            // Matches the exact name within the container only, because RecursiveSearch is false.
            var queryResult = SdkQueryList.Search(new QueryListRequestInfo() { SearchString = String.Format("select Id from document where NAME=\"{0}\"", fileName), SearchContext = containerGuidValue, RecursiveSearch = false, LatestRevisionOnly = true }, token);
            if (queryResult.Success)
            {
                // The JSON response is read as rows of cells, and the first cell of the first row
                // binds to ScannedDocumentId through its "Value" name. With no rows,
                // FirstOrDefault gives null and the chained First throws.
                var item = JsonConvert.DeserializeObject<List<List<ViewpointItem>>>(SdkQueryList.ResponseToJSON((QueryListResponseInfo)queryResult.ResultObject));
                var sdkDoc = item.FirstOrDefault().First().ScannedDocumentId;
                var onSpotDoc = new FourProjectsAPI.SdkDocument(sdkDoc, token);
                var deleteMessage = "Deleted by user using ValvaRo";
                // Deletes with a fixed reason text. A successful query returns true; a failed one
                // throws.
                onSpotDoc.Delete(deleteMessage);
                return true;
            }
            else
            {
                throw new Exception("Unable to locate the item raised for deletion");
            }
        }

        public IList<ViewpointItem> GetAllEmails(DateTime lastScannedTime)
        {
            Utilities.GetTokenAndContainerGuid(folder, out token, out containerGuid);
            // Any backslash characters are stripped before the string is parsed as a GUID.
            containerGuid = containerGuid.Replace("\\", String.Empty);
            var containerGuidValue = new Guid(containerGuid);
            // The value is formatted as given, with invariant culture and a literal T and Z, and
            // is not converted to UTC; 1950-01-01 becomes "1950-01-01T00:00:00Z".
            var lastScanDate = lastScannedTime.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);

            var emailDocuments = new List<ViewpointItem>();
            var queryResult = SdkQueryList.Search(new QueryListRequestInfo() { SearchString = string.Format("select name, id, Size, FullPath, DateModified from document where ModifiedOnOrAfter=\"{0}\"", lastScanDate), SearchContext = containerGuidValue, RecursiveSearch = false, LatestRevisionOnly = true }, token);
            if (queryResult.Success)
            {
                var docs = SdkQueryList.ResponseToDictionary((QueryListResponseInfo)queryResult.ResultObject);
                foreach (var doc in docs)
                {
                    var name = doc["Name"];
                    // The extension test is a substring match anywhere in the name, so "a.msg.txt"
                    // also passes.
                    if (name.IndexOf(".msg", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        name.IndexOf(".eml", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // A failed TryParse leaves Guid.Empty or size 0 and the row is kept.
                        // Convert.ToDateTime below throws on an unparsable date, which ends the
                        // whole listing.
                        Guid.TryParse(doc["ID"], out var id);
                        var viewPointItem = new ViewpointItem();
                        Int32.TryParse(doc["Size"], out var size);

                        viewPointItem.ViewPointItemFullPath = doc["FullPath"].ToString();
                        viewPointItem.ItemSize = size;
                        viewPointItem.LastModifiedTime = Convert.ToDateTime(doc["DateModified"].ToString()).ToUniversalTime();
                        viewPointItem.ScannedDocumentId = id;
                        emailDocuments.Add(viewPointItem);
                    }
                }
            }

            return emailDocuments;
        }

        /// <summary>
        /// Takes viewPoint folder path along with email name and downloads the email
        /// </summary>
        /// <param name="folderPath">folder path should be in one of the below format
        /// a parameter list separated by "&" that holds "containerGuid=..."
        /// Or a folder structure"/MarketingDocumentation/SubFolder".
        /// </param>
        /// <param name="itemName">Name of the email</param>
        /// <param name="destinationPath">email download path</param>
        /// <returns></returns>
        public bool GetEmail(string folderPath, string itemName, string destinationPath)
        {
            Utilities.GetTokenAndContainerGuid(folderPath, out token, out containerGuid);

            var containerGuidValue = new Guid(containerGuid);

            // Takes the first '/'-separated segment that contains .msg or .eml after position 0,
            // then trims it, e.g. "Inbox/ Note.msg " gives "Note.msg". If no segment qualifies,
            // First throws.
            var searchString =
                string.Format(
                    "select Id from document where NAME=\"{0}\"",
                    itemName.Split('/').Where(item => item.IndexOf(".msg", StringComparison.OrdinalIgnoreCase) > 0 || item.IndexOf(".eml", StringComparison.OrdinalIgnoreCase) > 0).First().TrimStart().TrimEnd());
            var queryResult = SdkQueryList.Search(new QueryListRequestInfo() { SearchString = searchString, SearchContext = containerGuidValue, RecursiveSearch = false, LatestRevisionOnly = true }, token);
            if(queryResult.Success)
            {
                // Uses the same row and cell binding as DeleteEmail, then downloads the current
                // revision of the matched document to destinationPath.
                var item = JsonConvert.DeserializeObject<List<List<ViewpointItem>>>(SdkQueryList.ResponseToJSON((QueryListResponseInfo)queryResult.ResultObject));
                var sdkDoc = item.FirstOrDefault().First().ScannedDocumentId;
                var onSpotDoc = new FourProjectsAPI.SdkDocument(sdkDoc, token);
                var docFile = onSpotDoc.GetFile(onSpotDoc.CurrentRevisionID, destinationPath);
                return docFile.Success;
            }

            // A failed query returns false here. A failed download also returns false, through
            // docFile.Success.
            return false;
        }

        public ViewpointItem GetViewPointItem(string folderPath, string itemName)
        {
            var viewPointItem = new ViewpointItem();
            Utilities.GetTokenAndContainerGuid(folderPath, out token, out containerGuid);

            var containerGuidValue = new Guid(containerGuid);
            
            // Unlike in GetEmail, the name is used exactly as given, with no path splitting or
            // trimming.
            var searchEmailItemName = itemName;
            var searchString = string.Format("select name, id, Size, FullPath, DateModified from document where NAME=\"{0}\"", searchEmailItemName);
            var response = SdkQueryList.Search(new QueryListRequestInfo() { SearchString = searchString, SearchContext = containerGuidValue, RecursiveSearch = false, LatestRevisionOnly = true }, token);
            if(response.Success)
            {
                var sdkItem = SdkQueryList.ResponseToDictionary((QueryListResponseInfo)response.ResultObject);
                // Only the first matching row is used, and ViewPointItemName and
                // ViewPointFolderName stay unset.
                if (sdkItem.Count > 0)
                {
                    var item = sdkItem.FirstOrDefault();
                    var name = item["Name"];
                    Guid.TryParse(item["ID"], out var id);
                    Int32.TryParse(item["Size"], out var size);
                    viewPointItem.ViewPointItemFullPath = item["FullPath"].ToString();
                    viewPointItem.ItemSize = size;
                    viewPointItem.LastModifiedTime = Convert.ToDateTime(item["DateModified"].ToString()).ToUniversalTime();
                    viewPointItem.ScannedDocumentId = id;
                    return viewPointItem;
                }
            }

            // null, not an empty item, signals a failed query or no match.
            return null;
        }

        public bool GetDocumentById(string folderPath, Guid documentId, string downloadPath)
        {
            // Resolves the folder only to get a token, since the document is fetched by documentId
            // alone. A path that fails to resolve still throws here.
            Utilities.GetTokenAndContainerGuid(folderPath, out token, out containerGuid);
            var doc = new FourProjectsAPI.SdkDocument(documentId, token);
            var docFile = doc.GetFile(doc.CurrentRevisionID, downloadPath);
            return docFile.Success;
        }
    }
}
