/*
 * Holds the shared storage target; CollectionUploader uses DocLibId as the drive and FolderId as
 * an optional parent.
 */
namespace ValvaRo.AutoDiscovery
{
    public class SharedConfigSettings
    {
        public string Protocol { get; set; } = "";
        public string DocLibId { get; set; } = "";
        public string FolderId { get; set; } = "";
        public string Directory { get; set; } = "";
    }

}
