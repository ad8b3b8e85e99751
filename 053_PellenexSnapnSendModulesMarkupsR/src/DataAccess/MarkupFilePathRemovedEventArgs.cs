/*
 * Carries the rebuilt full path of a markup file dropped from the file path repository.
 */
using System;

namespace Pellenex.SnapnSend.Modules.MarkupsRepository.DataAccess
{
    public class MarkupFilePathRemovedEventArgs : EventArgs
    {
        public MarkupFilePathRemovedEventArgs(string oldPath)
        {
            Path = oldPath;
        }
        public string Path { get; private set; }
    }
}
