/*
 * Static entry points that open a batch filer for an Outlook folder or a PST file path. Each one
 * opens a filer only when Connect reports the add-in active, and otherwise shows the startup
 * problem message.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Pellenex.ValvaRo.Managed;
using Pellenex.ValvaRo.Workflow;

namespace Pellenex.ValvaRo.Managed
{
    internal class EventsProcessor
    {
        /// <summary>
        /// A private constructor keeps this static-only class from being instantiated.
        /// </summary>
        private EventsProcessor()
        {
        }

        internal static void ShowBatchFiler(Folder folder)
        {
            if (Connect.IsActive())
            {
                Pellenex.ValvaRo.Workflow.BatchFiler.Show(folder);
                return;
            }
            UIHelper.ShowStartupProblemMessage();
        }

        internal static void ShowPstFiler(string filePath)
        {
            if (Connect.IsActive())
            {
                // This is a separate BatchFiler class, and it takes a PST file path rather than a
                // folder.
                global::ValvaRo.BatchPstFiling.BatchFiler.Show(filePath);
                return;
            }
            UIHelper.ShowStartupProblemMessage();
        }
    }
}
