/*
 * Caller-facing contract matching the adapter, except that GetEmail chooses its own download
 * location and returns that path; GetTempDownloadPath exposes the same choice of temporary path.
 */
using System;
using System.Collections.Generic;

namespace ValvaRo.Viewpoint.SearchUtilities
{
    public interface IViewpointManager
    {
        string GetTempDownloadPath();

        IList<ViewpointItem> GetAllEmails(DateTime lastScannedTime);

        bool DeleteEmail(string folderPath, string fileName);

        string GetEmail(string folderPath, string itemName);

        ViewpointItem GetViewPointItem(string folderPath, string itemName);

        bool GetDocumentById(string folderPath, Guid documentId, string downloadPath);
    }
}
