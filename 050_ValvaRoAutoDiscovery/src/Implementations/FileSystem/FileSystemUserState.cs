/*
 * A snapshot passed as progress state: it holds the start time and error counters copied from
 * Statistics, plus the location just found, if any.
 */
using System;

namespace ValvaRo.AutoDiscovery.Implementations.FileSystem
{
    internal class FileSystemUserState
    {
        public DateTime StartTime { get; set; }

        public int LocationsDiscovered { get; set; }
        public int ForbiddenErrors { get; set; }
        public int UnknownErrors { get; set; }
        public int InvalidDirectories { get; set; }
        public int InaccessibleDirectories { get; set; }

        public PreviewLocation PreviewLocation { get; set; }

        public FileSystemUserState()
        {
        }

        public FileSystemUserState(PreviewLocation location)
        {
            PreviewLocation = location;
        }
    }
}
