using System.ComponentModel;

namespace Pellenex.ValvaRo.FilingUI.Enums
{
    /// <summary>
    /// This enum is used for the column name filter operation
    /// </summary>
    public enum ColumnNameFilter
    {
        /// <summary>
        /// The Description texts are what users see, so renaming a member leaves its displayed
        /// label unchanged.
        /// </summary>
        [Description("All columns")]
        All = 0,
        [Description("Collection")]
        Collection = 1,
        [Description("Description")]
        Description = 2,
        [Description("Path")]
        Path = 3
    }
}
