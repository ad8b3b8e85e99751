/*
 * Thin layer over an IViewpointAdapter, and most calls pass straight through. GetEmail first gets
 * a temporary .msg path, has the adapter download into it, and returns that path, or throws when
 * the adapter reports failure.
 */
using Cyredor.DmLib.Clr;
using System;
using System.Collections.Generic;

namespace ValvaRo.Viewpoint.SearchUtilities
{
    public class ViewpointManager : IViewpointManager
    {
        private IViewpointAdapter viewPointAdapter;
        public ViewpointManager(IViewpointAdapter viewPointAdapter)
        {
            this.viewPointAdapter = viewPointAdapter;
        }

        public bool DeleteEmail(string folderPath, string fileName)
        {
            return viewPointAdapter.DeleteEmail(folderPath, fileName);
        }

        public IList<ViewpointItem> GetAllEmails(DateTime lastScannedTime)
        {
            return viewPointAdapter.GetAllEmails(lastScannedTime);
        }

        public string GetEmail(string folderPath, string itemName)
        {
            // Each call gets a fresh temporary path. Nothing here deletes the file, so the caller
            // owns it.
            var path = GetTempDownloadPath();
            if (viewPointAdapter.GetEmail(folderPath, itemName, path))
            {
                return path;
            }
            throw new Exception("Unable to download email");
        }

        public ViewpointItem GetViewPointItem(string folderPath, string itemName)
        {
            return viewPointAdapter.GetViewPointItem(folderPath, itemName);
        }

        public bool GetDocumentById(string folderPath, Guid documentId, string downloadPath)
        {
            return viewPointAdapter.GetDocumentById(folderPath, documentId, downloadPath);
        }

        public string GetTempDownloadPath()
        {
            // Builds the name from the "VPIdx" prefix and .msg extension through MMUtils.
            // ViewpointProtocolBuilder downloads into this path and deletes the file afterwards.
            return MMUtils.GetTemporaryFile("VPIdx", ".msg", 2,
                "ValvaRo");
        }
    }
}
