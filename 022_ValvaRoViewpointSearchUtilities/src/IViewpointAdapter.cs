/*
 * Contract for low-level store access: list e-mail documents changed since a time, look up or
 * download one by name or id into a given path, and delete one by name.
 */
using System;
using System.Collections.Generic;

namespace ValvaRo.Viewpoint.SearchUtilities
{
    public interface IViewpointAdapter
    {
      IList<ViewpointItem> GetAllEmails(DateTime lastScannedTime);

      bool GetEmail(string folderPath, string itemName, string destinationPath);

      bool DeleteEmail(string folderPath, string fileName);

      ViewpointItem GetViewPointItem(string folderPath, string itemName);

      bool GetDocumentById(string folderPath, Guid documentId, string downloadPath);

    }
}
