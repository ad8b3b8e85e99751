using System.IO;
using System;

namespace ValvaRo.ProjectWise.SearchUtilities
{
    /// <summary>
    /// An object representing a found file, used in the Find enumerator.
    /// </summary>
    public class FindInfo
    {
        /// <summary>
        /// The fields stay at their defaults when a constructor does not set them, so documentId is
        /// Guid.Empty and the two ids are 0 unless given.
        /// </summary>
        private string root;
        private string name;
        private string fullName;
        private DateTime lastWriteTimeUtc;
        private long length;
        private Guid documentId;
        private Int32 scannedItemId;
        private Int32 parentFolderId;

        /// <summary>
        /// Initalises an instance of the FindInfo class.
        /// </summary>
        /// <param name="directory">The path to the directory.</param>
        public FindInfo(string directory, string fullName, DateTime lastWriteTimeUtc, long length)
        {
            this.root = directory;
            this.fullName = fullName;
            this.lastWriteTimeUtc = lastWriteTimeUtc;
            // Name is taken from fullName, not from directory, so Root and Name can come from
            // different paths.
            this.name = Path.GetFileName(fullName);
            this.length = length;
        }


        /// <summary>
        /// Initalises an instance of the FindInfo class.
        /// </summary>
        /// <param name="directory">The path to the directory.</param>
        /// <param name="documentId">the ProjectWise document Guid</param>

        public FindInfo(string directory, string fullName, DateTime lastWriteTimeUtc, long length, System.Guid documentId)
        {
            // This overload leaves scannedItemId and parentFolderId at 0.
            this.root = directory;
            this.fullName = fullName;
            this.lastWriteTimeUtc = lastWriteTimeUtc;
            this.name = Path.GetFileName(fullName);
            this.length = length;
            this.documentId = documentId;
        }


        /// <summary>
        /// Initalises an instance of the FindInfo class.
        /// </summary>
        /// <param name="directory">The path to the directory.</param>
        public FindInfo(string directory, string fullName, DateTime lastWriteTimeUtc, long length, int scannedItemId, Int32 parentFolderId)
        {
            // Used by the scanners; documentId is left as Guid.Empty here.
            this.root = directory;
            this.fullName = fullName;
            this.lastWriteTimeUtc = lastWriteTimeUtc;
            this.name = Path.GetFileName(fullName);
            this.length = length;
            this.scannedItemId = scannedItemId;
            this.parentFolderId = parentFolderId;
        }

        /// <summary>
        /// Gets the root directory.
        /// </summary>
        public string Root
        {
            get { return this.root; }
        }

        /// <summary>
        /// Gets the file name.
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Gets the full name.
        /// </summary>
        public string FullName
        {
            get { return this.fullName; }
        }

        /// <summary>
        /// Gets the LastWriteTimeUtc.
        /// </summary>
        public DateTime LastWriteTimeUtc
        {
            get { return this.lastWriteTimeUtc; }
        }

        /// <summary>
        /// Gets the Length.
        /// </summary>
        public long Length
        {
            get { return this.length; }
        }


        /// <summary>
        /// Gets or Set the document Id.
        /// </summary>
        public Guid DocumentId
        {
            get { return this.documentId; }
            set { this.documentId = value; }
        }


        /// <summary>
        /// Gets or set the document Id
        /// </summary>
        public Int32 ScannedDocumentId
        {
            // Holds the scanned item id passed to the constructor, which is an Int32 rather than
            // the Guid kept in DocumentId.
            get { return this.scannedItemId; }
            set { this.scannedItemId = value; }
        }


        /// <summary>
        /// Gets or set the folder id of the file
        /// </summary>
        public Int32 ParentFolderId
        {
            get { return this.parentFolderId; }
            set { this.parentFolderId = value; }
        }
    }


}
