using System.Collections.Generic;

namespace Pellenex.ValvaRo.ProjectWise
{
    /// <summary>
    /// Project Wise Adapter, that are used to define how to obtain or manipulate data from Project
    /// </summary>
    public interface IProjectWiseAdapter
    {
        /// <summary>
        /// To retrive a list of Project Wise Item emails objects, which will follow pre-defined behaviours and filters
        /// </summary>
        /// <param name="projectWisePath">Source Path where the email contents are stored</param>
        /// <returns>A list of Project Wise Items</returns>
        IList<ProjectWiseItem> GetAllEmails(string projectWisePath);

        /// <summary>
        /// To download a document from the given project wise path
        /// to the local path by setting IsFailure if not downloaded otherwise, generate the local url
        /// </summary>
        /// <param name="documentFullPath">Input path to query the document id</param>
        /// <param name="projectId">Project id as identifier</param>
        /// <param name="documentId">Document id as identifier</param>
        /// <returns>Local file url</returns>
        string DownloadDocument(string documentFullPath, int projectId, int documentId);

        /// <summary>
        /// To download a document from the given project wise path
        /// to the local path by setting IsFailure if not downloaded otherwise, generate the local url
        /// </summary>
        /// <param name="folderPath">Input path to query the folder</param>
        /// <param name="fileName">File name of the item</param>
        /// <returns>Local file url</returns>
        string DownloadDocument(string folderPath, string fileName);

        /// <summary>
        /// TO check the project wise location is valid and return all the email items
        /// within the folder and its sub folders
        /// </summary>
        /// <param name="folderName">A folder name to query</param>
        /// <returns>A list of project wise items, that contains folder name(s)</returns>
        IList<ProjectWiseItem> GetNamedFolders(string folderName);
    }
}
