/*
 * Carries the full path of a directory the file path repository has just started tracking.
 */
using System;

namespace Pellenex.SnapnSend.Modules.MarkupsRepository.DataAccess
{
    public class MarkupDirectoryAddedEventArgs : EventArgs
    {
        public MarkupDirectoryAddedEventArgs(string directoryName)
        {
            DirectoryName = directoryName;
        }
        public string DirectoryName { get; private set; }
    }
}
