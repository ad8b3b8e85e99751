/*
 * Property bags serialized as the rename tool's JSON settings file; the property names as written
 * become the JSON keys, with Cleaner nested inside Data.
 */
namespace MessageRenameHelper
{
    public class Data
    {
        public bool debug { get; set; }
        public string delimiter { get; set; }
        public bool reuseOutlookSession { get; set; }
        public bool jsonOutput { get; set; }
        public Cleaner Cleaner { get; set; }
    }

    public class Cleaner
    {
        public string root { get; set; }
        public string deleteFolder { get; set; }
        public int suffixLimit { get; set; }
        public string extensions { get; set; }
    }
}
