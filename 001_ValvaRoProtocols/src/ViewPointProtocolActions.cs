/*
 * Connects the ViewPoint backend to AbstractProtocolActions by forwarding seven overrides,
 * unchanged, to the matching static ViewPointImplementation methods. Other operations keep
 * whatever the base class provides.
 */
using System.Collections.Generic;
using ValvaRo.Search;

namespace ValvaRo.Protocols
{
    public class ViewPointProtocolActions : AbstractProtocolActions
    {
        public ViewPointProtocolActions() { }

        public override bool OpenItem(PathInformation path)
        {
            return ViewPointImplementation.OpenItem(path);
        }

        public override void Copy(IEnumerable<PathInformation> sources, bool useWinforms)
        {
            ViewPointImplementation.Copy(sources, useWinforms);
        }

        public override bool ItemExists(PathInformation path)
        {
            return ViewPointImplementation.ItemExists(path);
        }

        public override void Delete(IEnumerable<PathInformation> paths)
        {
            // The bool from ViewPointImplementation.Delete is discarded here, so failed deletes
            // are not reported through this method.
            ViewPointImplementation.Delete(paths);
        }

        public override string GetFileName(PathInformation path)
        {
            return ViewPointImplementation.GetFileName(path);
        }

        public override string GetDownloadItem(PathInformation path)
        {
            // Callers get an empty string after a service fault, not an exception.
            return ViewPointImplementation.GetDownloadItem(path);
        }

        public override bool UploadFile(PathInformation destination, string tempItem, string fileName)
        {
            return ViewPointImplementation.UploadFile(destination, tempItem, fileName);
        }
    }
}
