/*
 * Adapts the ProjectWise implementation to the protocol-actions contract: each override passes its
 * arguments unchanged to the matching static method of ProjectWiseImplementation, which does the
 * downloading, launching, linking, uploading and deleting. The class keeps no state, so one
 * instance can serve every caller.
 */
using System.Collections.Generic;
using ValvaRo.Search;

namespace ValvaRo.Protocols
{
    public class ProjectWiseProtocolActions : AbstractProtocolActions
    {
        #region IProtocolActions Members

        /// <summary>
        /// Uses the implementation's default throwOnError of false, so a failed download gives
        /// false rather than an exception.
        /// </summary>
        public override bool OpenItem(PathInformation path)
        {
            return ProjectWiseImplementation.OpenItem(path);
        }

        /// <summary>
        /// With throwOnError true, an exception from the ProjectWise download reaches the caller; a
        /// path that is not an item throws in either case.
        /// </summary>
        public bool OpenItem(PathInformation path, bool throwOnError)
        {
            return ProjectWiseImplementation.OpenItem(path, throwOnError);
        }

        public override void ExploreFolder(PathInformation path)
        {
            ProjectWiseImplementation.ExploreFolder(path);
        }

        public override void LinkItems(IEnumerable<PathInformation> paths)
        {
            ProjectWiseImplementation.LinkItems(paths);
        }
        public override void Copy(IEnumerable<PathInformation> sources, bool useWinforms)
        {
            ProjectWiseImplementation.Copy(sources, useWinforms);
        }
        public override string GetFileName(PathInformation path)
        {
            return ProjectWiseImplementation.GetFileName(path);
        }
        public override string GetDownloadItem(PathInformation path)
        {
            return ProjectWiseImplementation.GetDownloadItem(path);
        }
        public override bool UploadFile(PathInformation destination, string tempItem, string fileName)
        {
            return ProjectWiseImplementation.UploadFile(destination, tempItem, fileName);
        }
        public override void Delete(IEnumerable<PathInformation> paths)
        {
            ProjectWiseImplementation.Delete(paths);
        }
        public override bool ItemExists(PathInformation path)
        {
            return ProjectWiseImplementation.ItemExists(path);
        }
        #endregion

    }

}
