/*
 * Declares the operations a storage protocol offers over PathInformation locations: reading a mail
 * item, opening, linking, exploring, copying, moving, deleting, existence checks, file-name
 * lookup, and moving content between a remote item and a local file through GetDownloadItem and
 * UploadFile.
 */
using System.Collections.Generic;
using Outlook = Microsoft.Office.Interop.Outlook;
using ValvaRo.Search;

namespace ValvaRo.Protocols
{
    public interface IProtocolActions
    {
        Outlook.MailItem GetItem(PathInformation path);

        void LinkItems(IEnumerable<PathInformation> paths);

        void OpenItems(IEnumerable<PathInformation> paths);

        bool OpenItem(PathInformation path);

        void ExploreFolder(PathInformation path);

        /// <summary>
        /// useWinforms defaults to false; in ViewPointImplementation.Copy, false selects
        /// FileMovement.Copy_MFC and true selects Copy_Winforms.
        /// </summary>
        void Copy(IEnumerable<PathInformation> sources, bool useWinforms = false);

        void MoveTo(IEnumerable<PathInformation> sources, PathInformation destination);

        void CopyTo(IEnumerable<PathInformation> sources, PathInformation destination);

        void CopyTo(IEnumerable<PathInformation> sources, IEnumerable<PathInformation> destinations); 

        void Delete(IEnumerable<PathInformation> paths);

        bool FolderExists(PathInformation path);

        bool ItemExists(PathInformation path);

        string GetFileName(PathInformation path);

        string GetDownloadItem(PathInformation path);

        bool UploadFile(PathInformation destination, string tempItem, string fileName);
    }
}
