/*
 * Holds what the scanner knows about one found item: its root folder, full path, file name, UTC
 * modification time, size and document id. Every value is fixed at construction except DocumentId,
 * which has a setter. The shorter constructor leaves the id as Guid.Empty.
 */
using System;
using System.IO;

namespace ValvaRo.Viewpoint.SearchUtilities
{
    public class FindInfo
    {
        private string root;
        private string name;
        private string fullName;
        private DateTime lastWriteTimeUtc;
        private long length;
        private Guid documentGuid;
        public FindInfo(string directory, string fullName,
            DateTime lastWriteTimeUtc, long length)
        {
            root = directory;
            this.fullName = fullName;
            this.lastWriteTimeUtc = lastWriteTimeUtc;
            // Name is the last path segment, e.g. "Docs\a.msg" gives "a.msg".
            name = Path.GetFileName(fullName);
            this.length = length;
        }

        public FindInfo(string directory, string fullName,
            DateTime lastWriteTimeUtc, long length, Guid documentGuid)
        {
            root = directory;
            this.fullName = fullName;
            this.lastWriteTimeUtc = lastWriteTimeUtc;
            name = Path.GetFileName(fullName);
            this.length = length;
            this.documentGuid = documentGuid;
        }

        public string Root
        {
            get { return root; }
        }

        public string Name
        {
            get { return name; }
        }

        public string FullName
        {
            get { return fullName; }
        }

        public DateTime LastWriteTimeUtc
        {
            get { return lastWriteTimeUtc; }
        }
        public long Length
        {
            get { return length; }
        }

        public Guid DocumentId
        {
            get { return documentGuid; }
            set { documentGuid = value; }
        }
    }
}
