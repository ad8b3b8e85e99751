using System.Collections.Generic;
using Pellenex.ValvaRo.ProjectWise;

namespace ValvaRo.ProjectWise.SearchUtilities
{
    /// <summary>
    /// Adapter for the newer scanner and builder, which hold no adapter between calls: each call opens
    /// the ProjectWise wrapper and releases it before returning, so no session or document stays held.
    /// </summary>
    public class ProjectWiseAdapterEx : IProjectWiseAdapter
    {
        public IList<ProjectWiseItem> GetAllEmails(string projectWisePath)
        {
            using (var adapter = new ProjectWiseAdapter())
            {
                return adapter.GetAllEmails(projectWisePath);
            }
        }

        public string DownloadDocument(string documentFullPath, int projectId, int documentId)
        {
            using (var adapter = new ProjectWiseAdapter())
            {
                return adapter.DownloadDocument(documentFullPath, projectId, documentId);
            }
        }

        public string DownloadDocument(string folderPath, string fileName)
        {
            using (var adapter = new ProjectWiseAdapter())
            {
                return adapter.DownloadDocument(folderPath, fileName);
            }
        }

        public IList<ProjectWiseItem> GetNamedFolders(string folderName)
        {
            using (var adapter = new ProjectWiseAdapter())
            {
                return adapter.GetNamedFolders(folderName);
            }
        }
    }
}
