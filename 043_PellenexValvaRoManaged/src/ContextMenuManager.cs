/*
 * Adds a "File All in Folder..." button to Outlook's folder context menu and, when it is clicked,
 * reopens the right-clicked folder and passes it to the batch filer. The display handler keeps
 * only the folder's store and entry IDs. The click handler uses them to look the folder up again
 * through the current session.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Pellenex.ValvaRo.Managed;
using Pellenex.ValvaRo.Workflow;

namespace Pellenex.ValvaRo.Managed
{
    internal class ContextMenuManager
    {
        private CommandBarButton fileFolderButton;

        private string storeId;

        private string entryId;

        /// <summary>
        /// Adds "File All in Folder..." to the context menu of each folder Outlook shows it for.
        /// </summary>
        public ContextMenuManager(Microsoft.Office.Interop.Outlook.Application application)
        {
            application.FolderContextMenuDisplay += this.Application_FolderContextMenuDisplay;
        }

        private void Application_FolderContextMenuDisplay(CommandBar commandBar, MAPIFolder folder)
        {
            // Each menu display overwrites these IDs, so a click acts on the folder whose menu was
            // shown most recently.
            this.storeId = folder.StoreID;
            this.entryId = folder.EntryID;
            // The final true adds the button as a temporary control on the command bar.
            this.fileFolderButton = (CommandBarButton)commandBar.Controls.Add(MsoControlType.msoControlButton, System.Type.Missing, System.Type.Missing, System.Type.Missing, true);
            this.fileFolderButton.Caption = "File All in Folder...";
            this.fileFolderButton.Click += this.CopyFolderButton_Click;
        }

        private void CopyFolderButton_Click(CommandBarButton control, ref bool cancelDefault)
        {
            Folder folder;
            try
            {
                var application = Connect.Application.Session;
                try
                {
                    // GetFolderFromID takes the entry ID first and the store ID second.
                    folder = (Folder) application.GetFolderFromID(this.entryId, this.storeId);
                    EventsProcessor.ShowBatchFiler(folder);
                }
                finally
                {
                    // The session and the clicked control are released in finally blocks, so their
                    // COM references drop even if the lookup or the filer throws.
                    Marshal.ReleaseComObject(application);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(control);
            }
        }
    }
}
