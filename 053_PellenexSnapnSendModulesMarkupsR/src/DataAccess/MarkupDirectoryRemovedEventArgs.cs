/*
 * Carries the full path of a directory whose key the file path repository has just removed.
 */
using System;

namespace Pellenex.SnapnSend.Modules.MarkupsRepository.DataAccess
{
    public class MarkupDirectoryRemovedEventArgs : EventArgs
    {
        public MarkupDirectoryRemovedEventArgs(string directoryName)
        {
            DirectoryName = directoryName;
        }
        public string DirectoryName { get; private set; }
    }
}
