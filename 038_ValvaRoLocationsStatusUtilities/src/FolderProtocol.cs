/*
 * Abstract base for a location's protocol. It holds the folder string, descriptions and entry id,
 * and has two factories that choose a subclass. Build(folder) chooses by a case-insensitive prefix
 * of the folder. Build(protocol, folder) chooses by an exact, case-sensitive protocol name. Both
 * fall back to a default subclass when nothing matches. The base reports ReadWrite availability
 * and treats a non-empty Folder as both browsable and executable; subclasses may override this.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace ValvaRo.LocationsStatus.Utilities
{
    public abstract class FolderProtocol
    {
        private string entryID;
        internal FolderProtocol(string folder)
        {
            this.Folder = folder;            
        }               

        public string Folder
        {
            get;  set;
        }

        public virtual string[] Descriptions
        {
            get;  set;
        }

        public string EntryId
        {
            get { return entryID; }
            set { entryID = value; }
        }
        
        public virtual LocationStatus IsAvailable
        {
            get
            {
                return LocationStatus.ReadWrite;                
            }
        }

        public static FolderProtocol Build(string folder)
        {
            // Prefixes are tested in order and case is ignored, e.g. "outlook:Inbox" gives
            // OutlookFolderProtocol. A path with no known prefix, such as "C:\Jobs", gives
            // FileFolderProtocol. A null folder throws at StartsWith.
            if (folder.StartsWith("Outlook:", StringComparison.OrdinalIgnoreCase))
            {
                return new OutlookFolderProtocol(folder);
            }
            if (folder.StartsWith("SharePoint:", StringComparison.OrdinalIgnoreCase))
            {
                return new SharePointFolderProtocol(folder,false);
            }
            if (folder.StartsWith("Synergy:", StringComparison.OrdinalIgnoreCase))
            {
                return new SynergyFolderProtocol(folder);
            }
            return new FileFolderProtocol(folder);
        }

        public static FolderProtocol Build(string protocol, string folder)
        {
            FolderProtocol folderProtocol = null;
            if (protocol.Equals("File"))
            {
                folderProtocol = new FileFolderProtocol(folder);
            }
            else if(protocol.Equals("SharePoint"))
            {
                folderProtocol = new SharePointFolderProtocol(folder, false);
            }
            else if(protocol.Equals("OneDrive"))
            {
                // OneDrive uses the SharePoint class; only the true flag differs.
                folderProtocol = new SharePointFolderProtocol(folder, true);
            }
            else if(protocol.Equals("Synergy"))
            {
                folderProtocol = new SynergyFolderProtocol(folder);
            }
            else
            {
                 // Any unmatched name lands here, including "file" in lowercase, because Equals is
                 // case-sensitive. A null protocol throws at the first Equals.
                 folderProtocol = new OutlookFolderProtocol(folder);
            }
            return folderProtocol;
        }

        public virtual bool BrowseFolder(object parameter)
        {
            return !string.IsNullOrEmpty(this.Folder);
        }

        public virtual bool CanExecute(object parameter)
        {
            return !string.IsNullOrEmpty(this.Folder);
        }
    }
}
