/*
 * Plain data holder for one PST folder to file. It holds the protocol, source PST and folder
 * names, store and folder ids, message entry ids and destination folder.
 */
using System.Collections.Generic;

namespace ValvaRo.BatchPstFiling
{
    public class FolderData
    {
        public string Protocol { get; set; }
        public string PstFileName { get; set; }
        public string PstFolderName { get; set; }
        public string StoreId { get; set; }
        public string FolderId { get; set; }
        public List<string> MessageEntryIds { get; set; }
        public string DestinationFolder { get; set; }
    }
}
