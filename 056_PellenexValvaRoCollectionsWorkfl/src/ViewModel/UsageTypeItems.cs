/*
 * Builds the fixed list of usage type gallery entries in the order SearchAndFile, File, Search,
 * None, ready to bind to a ribbon gallery. None comes last and takes no visible height.
 */
using System.Collections.ObjectModel;
using Pellenex.ValvaRo.Collections.Utilities.Locations;

namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    public class UsageTypeItems : ObservableCollection<UsageTypeItem>
    {
        public UsageTypeItems()
        {
            this.Add(new UsageTypeItem(FilingLocationUsageType.SearchAndFile));
            this.Add(new UsageTypeItem(FilingLocationUsageType.File));
            this.Add(new UsageTypeItem(FilingLocationUsageType.Search));
            this.Add(new UsageTypeItem(FilingLocationUsageType.None));
        }
    }
}
