using Pellenex.ValvaRo.Collections.Utilities.Locations;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    /// <summary>
    /// One choice of the add-location dialog's usage list: the usage and the text shown for it.
    /// </summary>
    public class FilingLocationOptions
    {
        public FilingLocationOptions(FilingLocationUsageType usageType, string text)
        {
            this.UsageType = usageType;
            this.Text = text;
        }

        public FilingLocationUsageType UsageType { get; private set; }

        public string Text { get; private set; }
    }
}
