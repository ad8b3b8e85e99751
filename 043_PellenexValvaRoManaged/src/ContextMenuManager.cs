using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Pellenex.ValvaRo.Managed;
using Pellenex.ValvaRo.Workflow;

namespace Pellenex.ValvaRo.Managed
{
    /// <summary>
    /// Handles the folder context-menu command, reopening the folder from its stored store and
    /// entry IDs when clicked.
    /// </summary>
    internal class ContextMenuManager
    {
        private CommandBarButton fileFolderButton;

        private string storeId;

        private string entryId;

        private void CopyFolderButton_Click(CommandBarButton control, ref bool cancelDefault)
        {
            Folder folder;
            try
            {
                // The session COM object is released in the inner finally even if the folder
                // lookup or filer throws.
                var application = Connect.Application.Session;
                try
                {
                    folder = (Folder) application.GetFolderFromID(this.entryId, this.storeId);
                    EventsProcessor.ShowBatchFiler(folder);
                }
                finally
                {
                    Marshal.ReleaseComObject(application);
                }
            }
            finally
            {
                // Releasing the button runtime-callable wrapper here means this control reference
                // must not be used after the click.
                Marshal.ReleaseComObject(control);
            }
        }
    }
}
