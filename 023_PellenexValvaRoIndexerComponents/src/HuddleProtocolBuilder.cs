namespace Pellenex.ValvaRo.Indexer.Components
{
    using System;
    using System.IO;
    using Cyredor.Search;
    using Cyredor.Search.Mm;
    using global::ValvaRo.Huddle;
    /// <summary>
    /// An implementation of an <see cref="IBuilder"/> for processing Huddle Emails from a Huddle Folder.
    /// </summary>
    public class HuddleProtocolBuilder : SynergyProtocolBuilder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HuddleProtocolBuilder"/> class.
        /// </summary>
        /// <param name="indexData">Location of index storage.</param>
        public HuddleProtocolBuilder(Index indexData)
            : base(indexData)
        {
        }

        /// <summary>
        /// Build.
        /// </summary>
        /// <param name="item">Location to build.</param>
        /// <returns>Item metadata.</returns>
        public new Metadata Build(ScannedLocation item)
        {
            // path stays empty until the download succeeds, so the finally block only deletes a
            // file that was created.
            string path = string.Empty;
            try
            {
                HuddleLogger.Instance.Log("About to  Build  Huddle email data. Location ", string.Format("{0}", item.NormalisedPath));
                string filename = item.ItemName;
                // The trailing backslash is trimmed before the folder is passed to HuddleManager.
                string location = item.FolderName.TrimEnd('\\');
                string documentId = item.DocumentId.ToString();
                string downloadUrl = item.Url;
                var huddleManager = new HuddleManager(location);
                // The email is downloaded to a temporary file and built from there; the file is
                // deleted even when the build throws.
                path = huddleManager.GetEmail(downloadUrl, documentId, filename);
                HuddleLogger.Instance.Profile();
                var huddleEmailMetadata = base.Build(path, item);
                HuddleLogger.Instance.Profile();
                return huddleEmailMetadata;
            }
            finally
            {
                if (!string.IsNullOrEmpty(path))
                {
                    File.Delete(path);
                }
            }
        }
    }
}
