using System;
using System.IO;
using Cyredor.Search;
using Pellenex.ValvaRo.ProjectWise;
using ValvaRo.ProjectWise.SearchUtilities;
using Pellenex.ProjectWise;

namespace ValvaRo.ProjectWise.SearchUtilities
{
    /// <summary>
    /// This version of the builder avoids locking the ProjectWise Document.
    /// </summary>
    public class ProjectWiseProtocolBuilderEx : Cyredor.Search.Mm.ProjectWiseProtocolBuilder, IBuilder, Pellenex.Diagnostics.IReporter
    {
        /// <summary>
        /// Initialises an instance of the ProjectWiseProtocolBuilderEx class.
        /// </summary>
        public ProjectWiseProtocolBuilderEx(Index indexData) : base(indexData) { }


        /// <summary>
        /// Builds a new meta data based on the specified scanned file.
        /// </summary>
        /// <param name="item">The scanned location to build the meta data from.</param>
        /// <returns>An instance of the Metadata object.</returns>
        public new Metadata Build(ScannedLocation item)
        {

            Metadata versionResult = null;
            ProjectWiseLogger.Instance.Log("About to  Build  ProjectWise email data. Location ", String.Format("{0}", item.NormalisedPath), Pellenex.Diagnostics.ReportLevelType.Debug);

            string fullName = item.FolderName;

            // A trailing separator is trimmed first, otherwise GetFileName would return an empty
            // string for a folder path.
            string name = System.IO.Path.GetFileName(fullName.EndsWith("\\") ? fullName.TrimEnd(new char[] { System.IO.Path.DirectorySeparatorChar }) : fullName);

            string rootDirectory = System.IO.Path.GetDirectoryName(fullName);
            // IndexOf returns -1 when the path has no "Documents" segment, and Substring(-1) then
            // throws ArgumentOutOfRangeException.
            string location = rootDirectory.Substring(rootDirectory.IndexOf("Documents")).Replace(@"Documents\", String.Empty);

            string filePath = string.Empty;

            IProjectWiseAdapter adapter = new ProjectWiseAdapterEx();
            string path = item.NormalisedPath;
            // A single leading backslash is doubled so the path reads as a UNC-style path; a path
            // already starting with two is left alone.
            if (path.StartsWith("\\") && !path.StartsWith(@"\\"))
            {
                path = "\\" + path;
            }
            // The download happens outside the try, so a failed download never reaches
            // File.Delete.
            filePath = adapter.DownloadDocument(path, (int)item.ParentFolderId, (int)item.DocumentId);

            try
            {
                var fileInfo = new System.IO.FileInfo(filePath);
                item.Size = fileInfo.Length;
                // LastUpdated takes the local copy's last write time, the item's modification time.
                item.LastUpdated = fileInfo.LastWriteTimeUtc;

                versionResult = base.Build(filePath, item);

                ProjectWiseLogger.Instance.Log("About to cleanup the email", String.Format("{0}", filePath), Pellenex.Diagnostics.ReportLevelType.Debug);
            }
            finally
            {
                // Runs even when Build throws, so the temporary copy never outlives the call once
                // downloaded.
                File.Delete(filePath);
            }
            return versionResult;
        }
    }
}
