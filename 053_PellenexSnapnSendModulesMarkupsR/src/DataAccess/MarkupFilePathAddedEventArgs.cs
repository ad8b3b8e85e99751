/*
 * Carries the full path of a markup file newly recorded by the file path repository.
 */
using System;

namespace Pellenex.SnapnSend.Modules.MarkupsRepository.DataAccess
{
    public class MarkupFilePathAddedEventArgs : EventArgs
    {
        public MarkupFilePathAddedEventArgs(string newPath)
        {
            Path = newPath;
        }
        public string Path { get; private set; }
    }
}
