/*
 * Provides a ribbon gallery entry that shows a filing location usage type as text and keeps the
 * enum value, so a selected entry can be mapped back.
 */
using System.Windows.Controls.Ribbon;
using Pellenex.ValvaRo.Collections.Utilities.Locations;

namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    public class UsageTypeItem : RibbonGalleryItem
    {
        /// <summary>
        /// Maps the usage type to its display text; SearchAndFile is shown as "File and Search". A
        /// value that matches none of the branches keeps the empty text and the default height.
        /// </summary>
        public UsageTypeItem(FilingLocationUsageType usageType)
        {
            string name = string.Empty;

            if (usageType == FilingLocationUsageType.SearchAndFile)
            {
                name = "File and Search";
            }
            else if (usageType == FilingLocationUsageType.File)
            {
                name = "File";
            }
            else if (usageType == FilingLocationUsageType.Search)
            {
                name = "Search";
            }
            else if (usageType == FilingLocationUsageType.None)
            {
                name = string.Empty;

                // Zero height keeps the None entry in the gallery without taking up visible space.
                this.Height = 0.0;
            }

            this.Content = name;
            this.UsageType = usageType;
        }

        public FilingLocationUsageType UsageType { get; set; }
    }
}
