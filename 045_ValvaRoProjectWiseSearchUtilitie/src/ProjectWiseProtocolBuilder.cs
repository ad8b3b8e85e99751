using System;
using System.IO;
using Cyredor.Search;
using Pellenex.ValvaRo.ProjectWise;
using ValvaRo.ProjectWise.SearchUtilities;
using Pellenex.ProjectWise;

namespace ValvaRo.ProjectWise.SearchUtilities
{
    /// <summary>
    /// A builder specifially focused on buildng the EWS version object from a given index object.
    /// </summary>
    public class ProjectWiseProtocolBuilder : Cyredor.Search.Mm.ProjectWiseProtocolBuilder, IBuilder, Pellenex.Diagnostics.IReporter
    {
        /// <summary>
        /// Initialises an instance of the ProjectWiseProtocolBuilder class.
        /// </summary>
        public ProjectWiseProtocolBuilder(Index indexData) : base(indexData)
        {

        }


        /// <summary>
        /// Builds a new meta data based on the specified scanned file.
        /// </summary>
        /// <param name="item">The scanned location to build the meta data from.</param>
        /// <returns>An instance of the Metadata object.</returns>
        public new Metadata Build(ScannedLocation item)
        {
            ProjectWiseAdapter adapter = null;

            ProjectWiseLogger.Instance.Log("About to  Build  ProjectWise email data. Location ", String.Format("{0}", item.NormalisedPath), Pellenex.Diagnostics.ReportLevelType.Debug);

            string fullName = item.FolderName;

            string name = Path.GetFileName(fullName.EndsWith("\\") ? fullName.TrimEnd(new[] { Path.DirectorySeparatorChar }) : fullName);


            string rootDirectory = Path.GetDirectoryName(fullName);

            string location = rootDirectory.Substring(rootDirectory.IndexOf("Documents")).Replace(@"Documents\", String.Empty);

            string filePath = string.Empty;

            try
            {
                // The adapter is disposed as soon as the download finishes, before the metadata is
                // built.
                adapter = new ProjectWiseAdapter();
                string path = item.NormalisedPath;
                // A single leading backslash is doubled; a path already starting with two is left
                // as it is.
                if (path.StartsWith("\\") && !path.StartsWith(@"\\"))
                {
                    path = "\\" + path;
                }
                filePath = adapter.DownloadDocument(path, (int)item.ParentFolderId, (int)item.DocumentId);
            }
            finally
            {
                if (adapter != null)
                {
                    adapter.Dispose();
                }
            }

            // This block is outside any try, so if FileInfo or Build throws, CleanUpFileItem is
            // skipped and the downloaded copy stays on disk.
            var fileInfo = new FileInfo(filePath);
            item.Size = fileInfo.Length;
            item.LastUpdated = fileInfo.LastWriteTimeUtc;

            var versionResult = base.Build(filePath, item);

            ProjectWiseLogger.Instance.Log("About to cleanup the email", String.Format("{0}", filePath), Pellenex.Diagnostics.ReportLevelType.Debug);

            // Deletes only when the file exists, so a missing download does not throw here.
            this.CleanUpFileItem(filePath);

            return versionResult;
        }


        private void CleanUpFileItem(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }


    }
}
