using System.Collections.Generic;

namespace ValvaRo.Synergy
{
    /// <summary>
    /// The mail found in one folder scan. fullScanDone is true only when every page of the folder was read.
    /// </summary>
    public class SynergyScan
    {
        public SynergyScan()
        {
            this.ScannedItems = new List<SynergyItem>();
        }

        public List<SynergyItem> ScannedItems { get; private set; }

        public bool? fullScanDone { get; set; }
    }
}
