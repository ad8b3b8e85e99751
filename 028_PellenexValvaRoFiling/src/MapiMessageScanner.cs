namespace Pellenex.ValvaRo.Filing
{
    using System.Windows.Threading;

    // Represents processing context: one folder and multiple row types
    // Does not handle certain conditions such as move or delete of currently processed row
    public class MapiMessageScanner : MapiMessageProcessor
    {
        public MapiMessageScanner(Dispatcher outlookThread, string storeId, string folderId, string sourceFolderName, string entryId, int retryCount, string protocol, bool cachedCurrentFolder)
            : base(outlookThread, storeId, folderId, sourceFolderName, entryId, retryCount, protocol, cachedCurrentFolder)
        {
        }

        /// <summary>
        /// Does nothing, so Process only raises the begin event.
        /// </summary>
        protected override void ProcessMessage()
        {
        }
    }
}
