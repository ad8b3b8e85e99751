namespace Pellenex.ValvaRo.FilingUI.Model
{
    /// <summary>
    /// This enum is used to specify the location type.
    /// </summary>
    public enum OutlookLocationType
    {
        /// <summary>
        /// Unknown is the last value, not zero, so a default-initialised value reads as EntryId
        /// rather than Unknown.
        /// </summary>
        EntryId = 0,
        Path = 1,
        Unknown = 2
    }
}
