/*
 * Identifies a drop-down menu. Its explicit values stay fixed even if the members are reordered.
 */
namespace Pellenex.ValvaRo.Preferences.Model
{
    internal enum DropDownMenuType
    {
        MessagesOlderThan = 0,
        BestSuggestionsThreshold = 1
    }
}
