using System;
using Cyredor.Search;
using ValvaRo.Search;
using Pellenex.ValvaRo.SharePoint;
using Pellenex.ValvaRo.SharePoint.Base;
using ValvaRo.SharePoint.REST;
using ValvaRo.Authentication;

namespace ValvaRo.SharePoint.SearchUtilities
{
    /// <summary>
    /// Builds search metadata for mail items stored in SharePoint.
    /// </summary>
    public class SharePointProtocolBuilder : Cyredor.Search.Mm.SharePointProtocolBuilder, IBuilder
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="SharePointProtocolBuilder"/> class.
        /// </summary>
        /// <param name="indexData">The index data.</param>
        public SharePointProtocolBuilder(Index indexData)
            : base(indexData)
        {
            
        }

        /// <summary>
        /// Create metdata based on the file referenced in the item.
        /// </summary>
        /// <param name="item">The file to build metadata for.</param>
        public new Metadata Build(ScannedLocation item)
        {
            string restUrl = string.Empty;
            // Starts empty so the cleanup in finally has nothing to delete if an exception occurs
            // before a temporary path is chosen.
            string tempFilePath = string.Empty;

            try
            {
                SharePointLogger.Instance.Log("About to  Build  SharePoint email data. Location ", string.Format("{0}", item.NormalisedPath));

                SharePointManager manager = new SharePointManager();

                restUrl = manager.BuildDownloadItemUrl(item);
                Uri docUri = new Uri(restUrl);

                //Get the Item first and save to temporary location
                if (item.ItemName.EndsWith(".eml", StringComparison.OrdinalIgnoreCase))
                {
                    // Only names ending in .eml (any case) keep that extension; every other item
                    // is saved as .msg, so the base builder reads the file by that extension.
                    tempFilePath = manager.GetTempDownloadPath(".eml", "SPIdx");
                }
                else
                {
                    tempFilePath = manager.GetTempDownloadPath(".msg", "SPIdx");
                }

                // The folder name uses '*' as its separator, which is stripped so the remainder
                // parses as a site URI for credential lookup.
                Uri spmmPath = new Uri(item.FolderName.Replace("*",string.Empty));
                var userCredentials = manager.FetchUserCredentials(spmmPath);

                // Get the email item from the server and save to a temp location.
                if (AuthenticationUtility.IsCredManagerEnabled && manager.IsOnlineSite(spmmPath))
                {
                    // Online sites with the credential manager enabled are fetched with a bearer
                    // token; all other sites use SharePoint credentials derived from the same user
                    // credentials.
                    Downloader.DownloadDocument(restUrl, tempFilePath, userCredentials.AuthTokenAsString);
                }
                else
                {
                    Downloader.DownloadDocument(restUrl, tempFilePath, manager.FetchSharePointCredentials(userCredentials));
                }

                //The base class will read the mail file in the downloaded location and extract the metadata. Then create and populate the search index
                Metadata result = base.Build(tempFilePath, item); 
                
                SharePointLogger.Instance.Log("Email built", string.Empty);

                return result;
            }
            catch (Exception e)
            {
                SharePointLogger.Instance.Log("Exception while building metadata data. Rest Url " + restUrl, e, Pellenex.Diagnostics.ReportLevelType.Warning);
                // Rethrown after logging so the caller still sees the failure; the temporary file
                // is deleted by finally before it propagates.
                throw e;
            }
            finally
            {
                // Always runs, so the temporary file is removed whether the download, the metadata
                // build or neither failed; an empty path is skipped because File.Exists returns
                // false for it.
                CleanUpFileItem(tempFilePath);
            }
        }

        /// <summary>
        /// Clean up downloaded temporary file.
        /// </summary>
        private void CleanUpFileItem(string filePath)
        {
            if (System.IO.File.Exists(filePath))
                System.IO.File.Delete(filePath);
        }
    }
}
