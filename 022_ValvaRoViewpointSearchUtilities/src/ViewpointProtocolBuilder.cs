/*
 * Produces index metadata for one scanned document. It downloads the current revision to a
 * temporary file and passes that file to the inherited ViewPointProtocolBuilder.Build. The folder
 * is resolved first to get a token, and the document is fetched by the item's ScanItemId. The
 * temporary file is deleted after a failed download or after metadata is built.
 */
using Cyredor.Search;
using Cyredor.Search.Mm;
using ValvaRo.Search;
using System.Collections.Generic;
using System;
using System.IO;
using System.Resources;
using Newtonsoft.Json;
using FourProjectsAPI;
using Pellenex.Diagnostics;

namespace ValvaRo.Viewpoint.SearchUtilities
{
    public class ViewpointProtocolBuilder : ViewPointProtocolBuilder, IBuilder
    {
        public ViewpointProtocolBuilder(Index indexData)
            : base(indexData)
        {

        }

        /// <summary>
        /// Declared with new, so it hides the base Build instead of overriding it; calls bound to
        /// the base type reach the base method.
        /// </summary>
        public new Metadata Build(ScannedLocation item)
        {
            ViewpointLogger.Instance.Log("About to  Build  viewpoint email data. Location ", string.Format("{0}", item.NormalisedPath), ReportLevelType.Info);
            var ids = new List<string>();
            string containerGuid = string.Empty;
            string token = string.Empty;

            Utilities.GetTokenAndContainerGuid(item.FolderName, out token, out containerGuid);

            ViewpointAdapter viewpointAdapter = new ViewpointAdapter(item.FolderName);
            ViewpointManager viewpointManger = new ViewpointManager(viewpointAdapter);
            var path = viewpointManger.GetTempDownloadPath();
            if (containerGuid != string.Empty)
            {
                if (containerGuid.IndexOf("\\") != -1)
                {
                    containerGuid = containerGuid.Replace("\\", String.Empty);
                }
            }

            // Parsing throws when the folder did not resolve to a GUID, before any download is
            // tried.
            var containerGuidValue = new Guid(containerGuid);

            var doc = new FourProjectsAPI.SdkDocument(new Guid(item.ScanItemId.ToString()), token);
            var docFile = doc.GetFile(doc.CurrentRevisionID, path);
            
            string sourcePath = path;

            if (!docFile.Success)
            {
                // The temporary file is removed before the IOException, so a failed download
                // leaves no file behind.
                CleanUpFileItem(sourcePath);
                throw new IOException(string.Format("Document could not be downloaded. Location {0}", item.NormalisedPath));
            }

            var metadata = base.Build(sourcePath, item);

            CleanUpFileItem(sourcePath);

            return metadata;
        }

        private void CleanUpFileItem(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
    }
}
