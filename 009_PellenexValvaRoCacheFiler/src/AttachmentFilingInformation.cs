/*
 * Holds the read-only details for filing one attachment: its index, its name, where it is filed
 * and the pattern for its filed name, all set once through the constructor.
 */
namespace Pellenex.ValvaRo.CacheFiler
{
    public class AttachmentFilingInformation
    {
        public AttachmentFilingInformation(int index
            , string filingLocation
            , string name
            , string filingNamePattern)
        {
            this.Index = index;
            this.FilingLocation = filingLocation;
            this.Name = name;
            this.FilingNamePattern = filingNamePattern;
        }

    #region Properties

        public int Index { get; private set; }
        public string FilingLocation { get; private set; }
        public string Name { get; private set; }
        public string FilingNamePattern { get; private set; }
        
    #endregion
    }
}
